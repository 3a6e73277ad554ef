#pragma warning disable

namespace Braveto.Common.Security.Models;

/// <summary>
/// Represents a message that is encrypted with a public key. The package contains a session key and an encrypted message, both encrypted
/// with corresponding public/private key pair.
/// </summary>
/// <param name="Value">Payload bytes.</param>
public readonly record struct ExtendedEncryptedMessage(byte[] Value);
