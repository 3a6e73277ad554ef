/*
 * Provides password-based AES encryption, SHA-256 hashing and HMAC signing over byte arrays. The
 * string overloads feed UTF-8 text or Base64 into the byte methods and return Base64. Encrypt and
 * Sign draw a random salt, stretch the password through GetKey and prepend that salt to their
 * output; Decrypt and Verify split it off again and derive the same key. Only matching overloads
 * interoperate, such as Encrypt with Decrypt and Encrypt64 with Decrypt64.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Braveto.Common.Security.Contracts;

namespace Braveto.Common.Security.Services;

[SuppressMessage("Security", "CA5358:Review cipher mode usage with cryptography experts")]
[SuppressMessage("Security", "CA5879:Review TLS negotiation of protocol version for weaknesses")]
[SuppressMessage("Security", "CA5379:Ensure key derivation function algorithm is sufficiently strong")]
[SuppressMessage("Security", "CA5350:Do not use weak cryptographic algorithms")]
public class SecurityProvider : ISecurityProvider
{
    private const int SALT_SIZE = 128;
    /// <summary>
    /// These 128-bit sizes give AES-128 keys and 16-byte salts and IVs. IV_BYTE_SIZE and
    /// BLOCK_BYTE_SIZE must stay equal, because Encrypt writes one and SplitEncrypted reads the
    /// other.
    /// </summary>
    private const int KEY_SIZE = 128;
    private const int IV_SIZE = 128;
    private const int BLOCK_BYTE_SIZE = 16;
    private const int SALT_BYTE_SIZE = SALT_SIZE / 8;
    private const int KEY_BYTE_SIZE = KEY_SIZE / 8;
    private const int IV_BYTE_SIZE = IV_SIZE / 8;
    private const int ITERATION_COUNT = 1000;

    public byte[] GenerateRandomBytes(int count) => RandomNumberGenerator.GetBytes(count);

    public byte[] Encrypt(byte[] password, byte[] plainText)
    {
        // The asserts vanish in release builds; there, an empty plaintext still encrypts to one
        // padding block, 48 bytes in all.
        Debug.Assert(password.Length != 0);
        Debug.Assert(plainText.Length != 0);

        var passwordSalt = GenerateRandomBytes(SALT_BYTE_SIZE);
        var initVector = GenerateRandomBytes(IV_BYTE_SIZE);
        var key = GetKey(password, passwordSalt);

        using var aes = CreateAes();
        aes.Key = key;
        aes.IV = initVector;

        byte[] encrypted;

        using (var memoryStream = new MemoryStream())
        {
            using var cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(plainText, 0, plainText.Length);
            cryptoStream.FlushFinalBlock();

            encrypted = memoryStream.ToArray();
        }

        // The output is salt (16 bytes), IV (16 bytes), then CBC ciphertext padded to a 16-byte
        // multiple. A 5-byte plaintext gives 16 + 16 + 16 = 48 bytes; a 16-byte plaintext gives
        // 64.
        return Concat(passwordSalt, initVector, encrypted);
    }

    public string Encrypt(string password, string plainText) => ToBase64(Encrypt(GetBytes(password), GetBytes(plainText)));

    public string Encrypt64(string password, string plainText) => ToBase64(Encrypt(FromBase64(password), FromBase64(plainText)));

    public byte[] Decrypt(byte[] password, byte[] buffer)
    {
        // Empty input returns an empty array rather than reaching the key derivation.
        if (password.Length == 0 || buffer.Length == 0)
        {
            return [];
        }

        var (passwordSalt, initVector, cipherText) = SplitEncrypted(buffer);

        var key = GetKey(password, passwordSalt);

        using var aes = CreateAes();
        aes.Key = key;
        aes.IV = initVector;

        using var ms = new MemoryStream();
        using var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(cipherText, 0, cipherText.Length);
        // A wrong password usually fails the PKCS7 padding check here and throws a
        // CryptographicException.
        cs.FlushFinalBlock();

        return ms.ToArray();
    }

    /// <summary>
    /// Pairs with Encrypt(string, string), which is why the plaintext is decoded back from UTF-8.
    /// </summary>
    public string Decrypt(string password, string buffer) => GetString(Decrypt(GetBytes(password), FromBase64(buffer)));

    public string Decrypt64(string password, string buffer) => ToBase64(Decrypt(FromBase64(password), FromBase64(buffer)));

    public byte[] Hash(byte[] payload)
    {
        Debug.Assert(payload.Length != 0);

        // The digest is always 32 bytes, which the string overloads turn into 44 Base64
        // characters.
        return SHA256.HashData(payload);
    }

    public string Hash(string payload) => ToBase64(Hash(GetBytes(payload)));

    public string Hash64(string payload) => ToBase64(Hash(FromBase64(payload)));

    public byte[] Sign(byte[] key, byte[] message)
    {
        Debug.Assert(key.Length != 0);
        Debug.Assert(message.Length != 0);

        // A fresh salt on each call makes two signatures of the same message differ; Verify reads
        // the salt back from the first 16 bytes.
        var passwordSalt = GenerateRandomBytes(SALT_BYTE_SIZE);
        var hmacKey = GetKey(key, passwordSalt);

        using var hmac = new HMACSHA256(hmacKey);
        // The signature is salt (16 bytes) followed by the HMAC-SHA256 tag (32 bytes): 48 bytes,
        // or 64 Base64 characters.
        return Concat(passwordSalt, hmac.ComputeHash(message));
    }

    public string Sign(string key, string message) => ToBase64(Sign(GetBytes(key), GetBytes(message)));

    public string Sign64(string key, string message) => ToBase64(Sign(FromBase64(key), FromBase64(message)));

    public bool Verify(byte[] key, byte[] message, byte[] signature)
    {
        Debug.Assert(key.Length != 0);
        Debug.Assert(message.Length != 0);
        Debug.Assert(signature.Length != 0);

        var (passwordSalt, messageHash) = SplitSignature(signature);
        var dataKey = GetKey(key, passwordSalt);

        using var hmac = new HMACSHA256(dataKey);
        var comparison = hmac.ComputeHash(message);

        // Evaluate in constant time
        var result = 0;

        // Every byte up to the shorter length is compared with no early exit, so run time does not
        // reveal where a difference lies.
        for (var i = 0; i < Math.Min(messageHash.Length, comparison.Length); i++)
        {
            result |= messageHash[i] ^ comparison[i];
        }

        // Lengths are checked only after the loop. A 16-byte signature leaves messageHash empty,
        // the loop does nothing, and the result is false because 0 differs from 32.
        return result == 0 && messageHash.Length == comparison.Length;
    }

    public bool Verify(string key, string message, string signature) => Verify(GetBytes(key), GetBytes(message), FromBase64(signature));

    public bool Verify64(string key, string message, string signature) => Verify(FromBase64(key), FromBase64(message), FromBase64(signature));

    private static byte[] GetBytes(string s) => Encoding.UTF8.GetBytes(s);

    private static string GetString(byte[] b) => Encoding.UTF8.GetString(b);

    private static byte[] FromBase64(string s) => Convert.FromBase64String(s);

    private static string ToBase64(byte[] b) => Convert.ToBase64String(b);

    /// <summary>
    /// AesCng is backed by Windows CNG; on other platforms, creating it throws
    /// PlatformNotSupportedException.
    /// </summary>
    private static AesCng CreateAes() => new()
    {
        Mode = CipherMode.CBC,
        Padding = PaddingMode.PKCS7,
        KeySize = KEY_SIZE
    };

    private static byte[] GetKey(byte[] password, byte[] passwordSalt)
    {
        // The same password and salt always give the same 16-byte key, which is how Decrypt and
        // Verify reproduce the key used by Encrypt and Sign.
        using var rfc2898 = new Rfc2898DeriveBytes(password, passwordSalt, ITERATION_COUNT, HashAlgorithmName.SHA512);
        return rfc2898.GetBytes(KEY_BYTE_SIZE);
    }

    private static byte[] Concat(params byte[][] arrays)
    {
        var result = new byte[arrays.Sum(a => a.Length)];

        // i is the write offset into result and grows by each array's length; o walks the arrays
        // in argument order.
        for (int i = 0, o = 0; o < arrays.GetLength(0); o++)
        {
            arrays[o].CopyTo(result, i);
            i += arrays[o].Length;
        }

        return result;
    }

    // Returns passwordSalt, initVector, blob
    private static (byte[] passwordSalt, byte[] initVector, byte[] blob) SplitEncrypted(byte[] buffer)
    {
        var passwordSalt = buffer.Take(SALT_BYTE_SIZE).ToArray();
        var initVector = buffer.Skip(SALT_BYTE_SIZE).Take(BLOCK_BYTE_SIZE).ToArray();
        // Everything past the first 32 bytes is ciphertext. Take and Skip return short or empty
        // arrays rather than throwing, so a buffer that is too small yields a short IV, which the
        // AES IV setter then rejects.
        var blob = buffer.Skip(SALT_BYTE_SIZE + BLOCK_BYTE_SIZE).ToArray();

        return (passwordSalt, initVector, blob);
    }

    // Returns passwordSalt, messageHash
    private static (byte[] passwordSalt, byte[] messageHash) SplitSignature(byte[] buffer)
    {
        var passwordSalt = buffer.Take(SALT_BYTE_SIZE).ToArray();
        var messageHash = buffer.Skip(SALT_BYTE_SIZE).ToArray();

        return (passwordSalt, messageHash);
    }
}
