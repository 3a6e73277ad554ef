using Tessera.Models;

namespace Tessera.Contracts;

/// <summary>
/// Factory for creating <see cref="ISecureStore"/> instances.
/// </summary>
internal interface ISecureStoreFactory
{
    /// <summary>
    /// Creates a new <see cref="ISecureStore"/> instance.
    /// </summary>
    /// <param name="path">The file path for the store.</param>
    /// <param name="passwordBytes">The password as bytes.</param>
    /// <returns>A new <see cref="ISecureStore"/> instance.</returns>
    ISecureStore Create(string path, SecureBytes passwordBytes);
}

/// <summary>
/// Indirection over a single password-protected blob file that round-trips an
/// arbitrary byte payload. Hides the store file's JSON layout from
/// the identity and contact stores so they only deal with plaintext bytes.
/// </summary>
internal interface ISecureStore
{
    /// <summary>
    /// Loads and decrypts the store contents.
    /// </summary>
    /// <returns>The decrypted bytes, or <see langword="null" /> if the file is missing.</returns>
    Task<byte[]?> LoadAsync();

    /// <summary>
    /// Encrypts and saves the supplied plaintext to the store.
    /// </summary>
    /// <param name="plaintext">The plaintext bytes to encrypt and save.</param>
    Task SaveAsync(byte[] plaintext);
}
