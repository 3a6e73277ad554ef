/*
 * Keeps one encrypted blob in a JSON file holding a salt, an iteration count and a payload, with
 * the salt and payload in Base64. The key is derived from the passphrase by PBKDF2 with SHA-256,
 * and the payload is AES-GCM output. SaveAsync makes a fresh salt and nonce on every call and
 * writes through a temporary file. LoadAsync derives the key again from the stored salt and
 * iteration count.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tessera.Contracts;
using Tessera.Models;

namespace Tessera.Services;

internal class SecureStore : ISecureStore
{
    /// <summary>
    /// Serialized with camel-case names, so the JSON keys are salt, iterations and payload.
    /// </summary>
    private record StoreFile(string Salt, int Iterations, string Payload);

    private readonly string filename;
    private readonly SecureBytes passphraseBytes;
    private readonly IFileSystem fs;

    public SecureStore(string filename, SecureBytes passphraseBytes, IFileSystem fs)
    {
        this.filename = filename;
        this.passphraseBytes = passphraseBytes;
        this.fs = fs;
    }

    private static readonly JsonSerializerOptions JSON_OPTIONS = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    /// <summary>
    /// Used only when saving. Loading uses the count stored in the file, so files written with a
    /// different count still open.
    /// </summary>
    private const int ITERATIONS = 600_000;
    private const int KEY_SIZE = 32;
    private const int SALT_SIZE = 32;
    private const int NONCE_SIZE = 12;
    private const int TAG_SIZE = 16;

    public async Task<byte[]?> LoadAsync()
    {
        var text = await fs.ReadAllTextAsync(filename).ConfigureAwait(false);
        StoreFile file;
        try
        {
            // A JSON literal null deserializes to null and is rejected here. Malformed JSON is
            // rethrown below as InvalidOperationException.
            file = JsonSerializer.Deserialize<StoreFile>(text, JSON_OPTIONS)
                ?? throw new InvalidOperationException("Store file is invalid.");
        }
        catch (JsonException ex)
        {
            throw new InvalidOperationException("Store file is not in the expected format.", ex);
        }

        // Invalid Base64 here throws FormatException. Nothing catches it, so it escapes unwrapped.
        var salt = Convert.FromBase64String(file.Salt);
        byte[] key = DeriveKey(passphraseBytes, salt, file.Iterations);
        try
        {

            var raw = Convert.FromBase64String(file.Payload);
            // Payload layout is nonce (12 bytes), tag (16 bytes), then ciphertext, and must match
            // SaveAsync.
            byte[] nonce = raw[..NONCE_SIZE];
            // If the payload is shorter than 28 bytes, these ranges throw
            // ArgumentOutOfRangeException rather than the wrapped store error.
            byte[] tag = raw[NONCE_SIZE..(NONCE_SIZE + TAG_SIZE)];
            byte[] ciphertext = raw[(NONCE_SIZE + TAG_SIZE)..];
            byte[] plaintext = new byte[ciphertext.Length];
            using var aes = new AesGcm(key, TAG_SIZE);

            // A wrong passphrase yields a different key, so the tag check fails with a
            // CryptographicException. The catch below reports that as a wrong passphrase or a
            // corrupted store.
            aes.Decrypt(nonce, ciphertext, tag, plaintext);
            return plaintext;
        }
        catch (CryptographicException)
        {
            throw new InvalidOperationException("Wrong passphrase or corrupted store.");
        }
        finally
        {
            // Runs on success and failure alike, so the derived key is wiped before the method
            // returns or throws.
            CryptographicOperations.ZeroMemory(key);
        }
    }
    public async Task SaveAsync(byte[] plaintext)
    {
        byte[] salt = RandomNumberGenerator.GetBytes(SALT_SIZE);

        byte[] key = DeriveKey(passphraseBytes, salt, ITERATIONS);
        try
        {

            byte[] nonce = RandomNumberGenerator.GetBytes(NONCE_SIZE);
            byte[] ciphertext = new byte[plaintext.Length];
            byte[] tag = new byte[TAG_SIZE];

            using var aesGcm = new AesGcm(key, TAG_SIZE);
            aesGcm.Encrypt(nonce, plaintext, ciphertext, tag);
            // For example, 100 bytes of plaintext give a 128-byte payload (12 + 16 + 100), laid
            // out as the slices in LoadAsync expect.
            byte[] payload = new byte[NONCE_SIZE + TAG_SIZE + ciphertext.Length];
            nonce.CopyTo(payload, 0);
            tag.CopyTo(payload, NONCE_SIZE);
            ciphertext.CopyTo(payload, NONCE_SIZE + TAG_SIZE);

            var file = new StoreFile(Convert.ToBase64String(salt), ITERATIONS, Convert.ToBase64String(payload));
            // The JSON is written to a .tmp sibling and then moved over the target, so a failed
            // write does not truncate the existing store file.
            string tempFilename = filename + ".tmp";
            await fs.WriteAllTextAsync(tempFilename, JsonSerializer.Serialize(file, JSON_OPTIONS)).ConfigureAwait(false);
            await fs.MoveAsync(tempFilename, filename, overwrite: true).ConfigureAwait(false);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }
    }

    private static byte[] DeriveKey(SecureBytes passphraseBytes, byte[] salt, int iterations)
    {
        // The passphrase is read inside UseValue, so a disposed SecureBytes makes both LoadAsync
        // and SaveAsync throw.
        return passphraseBytes.UseValue(value => Rfc2898DeriveBytes.Pbkdf2(
            value,
            salt,
            iterations,
            HashAlgorithmName.SHA256,
            outputLength: KEY_SIZE));


    }

}
