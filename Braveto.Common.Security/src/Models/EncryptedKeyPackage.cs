#pragma warning disable

namespace Braveto.Common.Security.Models;

/// <summary>
/// Represents an encrypted key package. This will contain a session key encrypted with a target public key.
/// </summary>
/// <param name="Value">Package bytes.</param>
public readonly record struct EncryptedKeyPackage(byte[] Value);
