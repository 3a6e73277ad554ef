/*
 * Pairs a contact's identity and public key with a private key.
 */
using Braveto.Common.Security.Models;

namespace Tessera.Models;

public record OwnIdentity(ContactInfo Contact, PrivateKey PrivateKey);
