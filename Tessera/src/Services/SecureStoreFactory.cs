/*
 * Creates a secure store for a given path and passphrase, handing each one the single file system
 * supplied to the factory.
 */
using Tessera.Contracts;
using Tessera.Models;

namespace Tessera.Services;

internal class SecureStoreFactory : ISecureStoreFactory
{
    /// <inheritdoc/>
    public ISecureStore Create(string path, SecureBytes passwordBytes)
    {
        return new SecureStore(path, passwordBytes, fs);
    }

    private readonly IFileSystem fs;

    public SecureStoreFactory(IFileSystem fs)
    {
        this.fs = fs;
    }
}
