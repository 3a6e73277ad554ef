namespace Tessera.Contracts;

/// <summary>
/// Abstraction over the file-backed passphrase cache for testability.
/// </summary>
public interface IPassphraseCache
{
    /// <summary>
    /// Writes the passphrase to the cache.
    /// </summary>
    /// <param name="passphraseBytes">The raw passphrase bytes to cache.</param>
    Task SaveAsync(Models.SecureBytes passphraseBytes);

    /// <summary>
    /// Reads and returns the cached passphrase.
    /// </summary>
    /// <returns>
    /// The cached passphrase as <see cref="Models.SecureBytes"/>,
    /// or <see langword="null"/> when the cache is empty or unavailable.
    /// </returns>
    Task<Models.SecureBytes?> LoadAsync();

    /// <summary>
    /// Deletes the cached passphrase.
    /// </summary>
    Task InvalidateAsync();
}
