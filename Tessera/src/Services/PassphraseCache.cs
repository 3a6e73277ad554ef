using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Tessera.Contracts;
using Tessera.Models;

namespace Tessera.Services;

/// <summary>
/// Provides passphrase caching.
/// </summary>
internal class PassphraseCache : IPassphraseCache
{
    private readonly IFileSystem fs;
    private readonly string cacheFilePath;
    private readonly string timestampFilePath;

    /// <summary>
    /// Cache lifetime is measured from the last save, and every successful run saves again, so
    /// regular use keeps extending it.
    /// </summary>
    private static readonly TimeSpan CACHE_EXPIRY = TimeSpan.FromMinutes(10);

    public PassphraseCache(IFileSystem fs)
    {
        this.fs = fs;

        string tempPath = fs.GetTempPath();
        cacheFilePath = fs.Combine(tempPath, "cache.tess");
        timestampFilePath = fs.Combine(tempPath, "timestamp.tess");
    }

    /// <summary>
    /// The passphrase is protected with DPAPI in CurrentUser scope, so only the same Windows user
    /// can unprotect the cache file.
    /// </summary>
    public async Task SaveAsync(SecureBytes passphraseBytes)
    {
        // NB: passphraseBytes is guaranteed non-null at the call site (RunCommandAsync) -- no defensive null check needed here.
        byte[] encryptedBytes = passphraseBytes.UseValue(value => ProtectedData.Protect(value, optionalEntropy: null, DataProtectionScope.CurrentUser));
        await fs.WriteAllBytesAsync(cacheFilePath, encryptedBytes).ConfigureAwait(false);

        // The timestamp uses round-trip "O" format in UTC so LoadAsync can parse it exactly and
        // compare it against UtcNow.
        await fs.WriteAllTextAsync(timestampFilePath, DateTime.UtcNow.ToString("O")).ConfigureAwait(false);
    }

    public async Task<SecureBytes?> LoadAsync()
    {
        // Both files must exist; if only one is present, the cache counts as empty and is not
        // cleaned up.
        if (!fs.Exists(cacheFilePath) || !fs.Exists(timestampFilePath))
            return null;

        string timestampText = await fs.ReadAllTextAsync(timestampFilePath).ConfigureAwait(false);
        // A malformed timestamp makes Parse throw; the cache is not deleted in that case.
        DateTime cacheTimestamp = DateTime.Parse(timestampText, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.RoundtripKind);

        // NB: trust the cache for 10 minutes
        if (DateTime.UtcNow - cacheTimestamp < CACHE_EXPIRY)
        {
            byte[] encryptedBytes = await fs.ReadAllBytesAsync(cacheFilePath).ConfigureAwait(false);
            byte[] dpapiBytes = ProtectedData.Unprotect(encryptedBytes, optionalEntropy: null, DataProtectionScope.CurrentUser);
            
            // Zero the encrypted intermediate immediately — dpapiBytes (the DPAPI output) is wrapped and zeroed on Dispose by the caller; encryptedBytes is no longer needed.
            CryptographicOperations.ZeroMemory(encryptedBytes);
            
            // The caller owns the returned SecureBytes and must dispose it.
            return new SecureBytes(dpapiBytes);
        }
        else // NB: expire it otherwise
        {
            // An expired cache is removed on first read, so a stale passphrase never stays on disk
            // past its next lookup.
            await fs.DeleteAsync(cacheFilePath).ConfigureAwait(false);
            await fs.DeleteAsync(timestampFilePath).ConfigureAwait(false);
        }

        return null;
    }

    public async Task InvalidateAsync()
    {
        if (fs.Exists(cacheFilePath))
            await fs.DeleteAsync(cacheFilePath).ConfigureAwait(false);
        if (fs.Exists(timestampFilePath))
            await fs.DeleteAsync(timestampFilePath).ConfigureAwait(false);
    }
}
