namespace Tessera.Contracts;

/// <summary>
/// Abstraction over the daemon-backed passphrase cache for testability.
/// </summary>
public interface IPassphraseCache
{
    /// <summary>
    /// Sends a <c>Cache</c> request to the daemon. Silently ignores failures.
    /// </summary>
    /// <param name="passphraseBytes">The raw passphrase bytes to cache.</param>
    Task SaveAsync(Models.SecureBytes passphraseBytes);

    /// <summary>
    /// Sends a <c>Get</c> request to the daemon and returns the cached passphrase.
    /// </summary>
    /// <returns>
    /// The cached passphrase as <see cref="Models.SecureBytes"/>,
    /// or <see langword="null"/> when the cache is empty or unavailable.
    /// </returns>
    Task<Models.SecureBytes?> LoadAsync();

    /// <summary>
    /// Sends an <c>Invalidate</c> request to the daemon.
    /// </summary>
    Task InvalidateAsync();
}
