/*
 * Pairs an identity with its public key to describe a contact.
 */
using Braveto.Common.Security.Models;

namespace Tessera.Models;

public record ContactInfo(Identity Identity, PublicKey PublicKey);
