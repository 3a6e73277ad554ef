/*
 * Implements hybrid public-key encryption and ECDSA signing over NIST P-256. Encrypt makes a
 * random session key and wraps it for the recipient with EncryptSessionKey, which uses ephemeral
 * ECDH plus AES-256-GCM. It then encrypts the payload under that session key with EncryptMessage
 * and joins both parts behind a four-byte length prefix; Decrypt undoes the steps in reverse
 * order. One key pair serves both key agreement and signing, since the same PKCS#8 and SPKI bytes
 * import into ECDsa as well as ECDiffieHellman.
 */
using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using Braveto.Common.Security.Contracts;
using Braveto.Common.Security.Models;

namespace Braveto.Common.Security.Services;

[SuppressMessage("Security", "CA5358:Review cipher mode usage with cryptography experts")]
[SuppressMessage("Security", "CA5379:Ensure key derivation function algorithm is sufficiently strong")]
public class AsymmetricSecurityProvider : IAsymmetricSecurityProvider
{
    // Constants for AES-256-GCM
    private const int NONCE_SIZE_BYTES = 12; // 96 bits
    /// <summary>
    /// Both sizes are fixed into every layout this class writes and reads, so changing either
    /// breaks decryption of existing data.
    /// </summary>
    private const int TAG_SIZE_BYTES = 16; // 128 bits

    public (PublicKey Public, PrivateKey Private) GenerateKeyPair()
    {
        using var ecdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        var privateKey = new PrivateKey(ecdh.ExportPkcs8PrivateKey());
        var publicKey = new PublicKey(ecdh.ExportSubjectPublicKeyInfo());

        return (publicKey, privateKey);
    }

    public SessionKey GenerateSessionKey() => SessionKey.Generate();

    public EncryptedKeyPackage EncryptSessionKey(SessionKey sessionKey, PublicKey publicKey)
    {
        // A fresh ephemeral key on each call means every package carries its own public key and
        // gets a different AES key, even for the same recipient.
        using var ecdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        using var peerEcdh = ECDiffieHellman.Create();

        // The imported key sets peerEcdh's curve, which must be P-256 to agree with the ephemeral
        // key.
        peerEcdh.ImportSubjectPublicKeyInfo(publicKey.Value, out _);

        // DeriveKeyFromHash returns the SHA-256 digest of the shared secret, which is 32 bytes, so
        // the 32-byte slice used next is the whole digest and gives AES-256.
        var derivedKey = ecdh.DeriveKeyFromHash(peerEcdh.PublicKey, HashAlgorithmName.SHA256);

        // Use AES-GCM for encryption
        using var aesGcm = new AesGcm(derivedKey.AsSpan(0, 32), TAG_SIZE_BYTES);

        // Generate nonce
        var encryptedKeyData = new byte[NONCE_SIZE_BYTES + SessionKey.SIZE_BYTES + TAG_SIZE_BYTES];
        var nonceSpan = encryptedKeyData.AsSpan(0, NONCE_SIZE_BYTES);
        RandomNumberGenerator.Fill(nonceSpan);

        var ciphertextSpan = encryptedKeyData.AsSpan(NONCE_SIZE_BYTES, SessionKey.SIZE_BYTES);
        var tagSpan = encryptedKeyData.AsSpan(NONCE_SIZE_BYTES + SessionKey.SIZE_BYTES, TAG_SIZE_BYTES);

        // Encrypt with AES-GCM
        aesGcm.Encrypt(nonceSpan, sessionKey.Value, ciphertextSpan, tagSpan);

        // Combine public key and encrypted session key
        var publicKeyBytes = ecdh.ExportSubjectPublicKeyInfo();
        // The package is the ephemeral SPKI, then nonce (12 bytes), encrypted session key (32
        // bytes) and tag (16 bytes). With a 91-byte P-256 SPKI that totals 151 bytes.
        var combinedArray = new byte[publicKeyBytes.Length + encryptedKeyData.Length];

        publicKeyBytes.CopyTo(combinedArray, 0);
        encryptedKeyData.CopyTo(combinedArray, publicKeyBytes.Length);

        return new EncryptedKeyPackage(combinedArray);
    }

    public SessionKey DecryptSessionKey(EncryptedKeyPackage encryptedKeyPackage, PrivateKey privateKey)
    {
        using var ecdh = ECDiffieHellman.Create();
        ecdh.ImportPkcs8PrivateKey(privateKey.Value, out _);

        // The split point is not stored in the package. It is taken as the SPKI length of a
        // freshly generated P-256 key, which matches because EncryptSessionKey always emits a
        // P-256 ephemeral key.
        var publicKeySize = GetPublicKeySizeBytes();
        var publicKeyBytes = encryptedKeyPackage.Value[..publicKeySize].ToArray();
        var encryptedKeyData = encryptedKeyPackage.Value[publicKeySize..].ToArray();

        using var peerEcdh = ECDiffieHellman.Create();
        peerEcdh.ImportSubjectPublicKeyInfo(publicKeyBytes, out _);
        var derivedKey = ecdh.DeriveKeyFromHash(peerEcdh.PublicKey, HashAlgorithmName.SHA256);

        // Extract nonce, ciphertext, and tag
        var nonceSpan = encryptedKeyData.AsSpan(0, NONCE_SIZE_BYTES);
        // Fixed offsets expect 60 bytes after the SPKI: extra trailing bytes are ignored, and
        // fewer make AsSpan throw.
        var ciphertextSpan = encryptedKeyData.AsSpan(NONCE_SIZE_BYTES, SessionKey.SIZE_BYTES);
        var tagSpan = encryptedKeyData.AsSpan(NONCE_SIZE_BYTES + SessionKey.SIZE_BYTES, TAG_SIZE_BYTES);

        // Decrypt with AES-GCM
        var plainTextBytes = new byte[SessionKey.SIZE_BYTES];
        using var aesGcm = new AesGcm(derivedKey.AsSpan(0, 32), TAG_SIZE_BYTES);
        // A wrong private key or any altered byte fails the tag check, and Decrypt throws a
        // CryptographicException.
        aesGcm.Decrypt(nonceSpan, ciphertextSpan, tagSpan, plainTextBytes);

        return new SessionKey(plainTextBytes);
    }

    public EncryptedMessage EncryptMessage(byte[] message, SessionKey sessionKey)
    {
        using var aesGcm = new AesGcm(sessionKey.Value, TAG_SIZE_BYTES);

        // Generate nonce
        var encryptedMessage = new byte[NONCE_SIZE_BYTES + message.Length + TAG_SIZE_BYTES];
        // The output is nonce (12 bytes) + ciphertext (same length as the message) + tag (16
        // bytes). A 10-byte message gives 38 bytes; an empty message gives 28.
        var nonceSpan = encryptedMessage.AsSpan(0, NONCE_SIZE_BYTES);
        RandomNumberGenerator.Fill(nonceSpan);

        var ciphertextSpan = encryptedMessage.AsSpan(NONCE_SIZE_BYTES, message.Length);
        var tagSpan = encryptedMessage.AsSpan(NONCE_SIZE_BYTES + message.Length, TAG_SIZE_BYTES);

        // Encrypt with AES-GCM
        aesGcm.Encrypt(nonceSpan, message, ciphertextSpan, tagSpan);

        return new EncryptedMessage(encryptedMessage);
    }

    public byte[] DecryptMessage(EncryptedMessage encryptedMessage, SessionKey sessionKey)
    {
        var encryptedData = encryptedMessage.Value;

        // Extract nonce, ciphertext, and tag
        var nonceSpan = encryptedData.AsSpan(0, NONCE_SIZE_BYTES);
        // The ciphertext length comes from the total, so a 38-byte input yields 10. Inputs under
        // 28 bytes give a negative length, and AsSpan throws.
        var ciphertextSpan = encryptedData.AsSpan(NONCE_SIZE_BYTES, encryptedData.Length - NONCE_SIZE_BYTES - TAG_SIZE_BYTES);
        var tagSpan = encryptedData.AsSpan(encryptedData.Length - TAG_SIZE_BYTES, TAG_SIZE_BYTES);

        var plainTextBytes = new byte[ciphertextSpan.Length];

        using var aesGcm = new AesGcm(sessionKey.Value, TAG_SIZE_BYTES);
        aesGcm.Decrypt(nonceSpan, ciphertextSpan, tagSpan, plainTextBytes);

        return plainTextBytes;
    }

    public ExtendedEncryptedMessage Encrypt(byte[] message, PublicKey publicKey)
    {
        var sessionKey = GenerateSessionKey();
        var encryptedKeyPackage = EncryptSessionKey(sessionKey, publicKey);
        var encryptedMessage = EncryptMessage(message, sessionKey);

        // Combine encrypted session key and encrypted message
        var combined = new byte[4 + encryptedKeyPackage.Value.Length + encryptedMessage.Value.Length];

        // First 4 bytes contain the length of the encrypted session key
        BinaryPrimitives.WriteInt32BigEndian(combined, encryptedKeyPackage.Value.Length);

        // Copy encrypted session key and encrypted message
        encryptedKeyPackage.Value.CopyTo(combined, 4);
        // Final layout is a 4-byte big-endian key-package length, the key package, then the
        // encrypted message. With a 151-byte package and a 10-byte message that is 4 + 151 + 38 =
        // 193 bytes, with prefix 00 00 00 97.
        encryptedMessage.Value.CopyTo(combined, 4 + encryptedKeyPackage.Value.Length);

        return new ExtendedEncryptedMessage(combined);
    }

    public byte[] Decrypt(ExtendedEncryptedMessage encryptedPackage, PrivateKey privateKey)
    {
        // Extract the length of the encrypted session key
        var encryptedKeyLength = BinaryPrimitives.ReadInt32BigEndian(encryptedPackage.Value);

        // The prefix is used unchecked: fewer than 4 bytes make the read throw, and a negative or
        // oversized length makes AsSpan throw.
        var offset = 4;
        var encryptedSessionKeyBytes = encryptedPackage.Value.AsSpan(offset, encryptedKeyLength).ToArray();
        offset += encryptedKeyLength;
        // Every byte after the key package is treated as the message, so nothing may be appended
        // after it.
        var encryptedMessageBytes = encryptedPackage.Value.AsSpan(offset).ToArray();

        // Decrypt session key
        var encryptedSessionKey = new EncryptedKeyPackage(encryptedSessionKeyBytes);
        var sessionKey = DecryptSessionKey(encryptedSessionKey, privateKey);

        // Decrypt message
        var encryptedMessage = new EncryptedMessage(encryptedMessageBytes);
        var decryptedMessage = DecryptMessage(encryptedMessage, sessionKey);

        return decryptedMessage;
    }

    public Signature SignMessage(byte[] message, PrivateKey privateKey)
    {
        using var ecDsa = ECDsa.Create();
        ecDsa.ImportPkcs8PrivateKey(privateKey.Value, out _);
        // Hashes with SHA-256 and signs; .NET returns the IEEE P1363 form (r then s), 64 bytes for
        // P-256.
        var signature = ecDsa.SignData(message, HashAlgorithmName.SHA256);

        return new Signature(signature);
    }

    public bool VerifySignature(byte[] message, Signature signature, PublicKey publicKey)
    {
        using var ecDsa = ECDsa.Create();
        ecDsa.ImportSubjectPublicKeyInfo(publicKey.Value, out _);

        return ecDsa.VerifyData(message, signature.Value, HashAlgorithmName.SHA256);
    }

    private static int GetPublicKeySizeBytes()
    {
        // Generates a throwaway P-256 key on each call and measures its SPKI export, the same
        // encoding EncryptSessionKey prepends.
        using var ecdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        var publicKeyBytes = ecdh.ExportSubjectPublicKeyInfo();
        return publicKeyBytes.Length;
    }
}
