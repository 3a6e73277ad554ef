using Tessera.Models;

namespace Tessera.Contracts;

/// <summary>
/// Abstraction over the identity store file for testability.
/// </summary>
public interface IIdentityStore
{
    /// <summary>
    /// Gets all own identities.
    /// </summary>
    IReadOnlyList<OwnIdentity> Identities { get; }

    /// <summary>
    /// Adds an identity and saves.
    /// </summary>
    void Add(OwnIdentity identity);

    /// <summary>
    /// Removes an identity and saves.
    /// </summary>
    bool Remove(Identity identity);

    /// <summary>
    /// Finds an identity.
    /// </summary>
    OwnIdentity Find(Identity identity);

    /// <summary>
    /// Persists the identity store asynchronously.
    /// </summary>
    Task SaveAsync();
}
