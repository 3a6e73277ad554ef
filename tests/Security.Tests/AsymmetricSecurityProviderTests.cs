/*
 * Checks AsymmetricSecurityProvider in memory: that session keys and messages round-trip with the
 * matching private key, that another private key is refused, that a signature fails on different
 * data, and that PublicKey refuses a malformed key.
 */
using System.Security.Cryptography;
using System.Text;
using Braveto.Common.Security.Models;
using Braveto.Common.Security.Services;

namespace Security.Tests;

public class AsymmetricSecurityProviderTests
{
    private readonly AsymmetricSecurityProvider security = new();

    [Fact]
    public void SessionKeyPackage_RoundTrips_AndIsRefusedByAnotherPrivateKey()
    {
        var (publicKey, privateKey) = security.GenerateKeyPair();
        // A second pair supplies a private key that does not match the public key the data was
        // encrypted to.
        var (_, otherPrivateKey) = security.GenerateKeyPair();
        SessionKey sessionKey = security.GenerateSessionKey();

        EncryptedKeyPackage package = security.EncryptSessionKey(sessionKey, publicKey);

        Assert.Equal(sessionKey.Value, security.DecryptSessionKey(package, privateKey).Value);
        // ThrowsAny accepts CryptographicException or any subclass of it.
        Assert.ThrowsAny<CryptographicException>(() => security.DecryptSessionKey(package, otherPrivateKey));
    }

    [Fact]
    public void Message_RoundTrips_AndIsRefusedByAnotherPrivateKey()
    {
        var (publicKey, privateKey) = security.GenerateKeyPair();
        var (_, otherPrivateKey) = security.GenerateKeyPair();
        byte[] message = Encoding.UTF8.GetBytes("hello library");

        ExtendedEncryptedMessage encrypted = security.Encrypt(message, publicKey);

        // The decrypted bytes must equal the original UTF-8 message.
        Assert.Equal(message, security.Decrypt(encrypted, privateKey));
        Assert.ThrowsAny<CryptographicException>(() => security.Decrypt(encrypted, otherPrivateKey));
    }

    [Fact]
    public void VerifySignature_AcceptsSignedData_RefusesOtherData()
    {
        var (publicKey, privateKey) = security.GenerateKeyPair();
        Signature signature = security.SignMessage([1, 2, 3], privateKey);

        Assert.True(security.VerifySignature([1, 2, 3], signature, publicKey));
        // Changing only the last byte is enough to make verification fail.
        Assert.False(security.VerifySignature([1, 2, 4], signature, publicKey));
    }

    [Fact]
    public void PublicKey_RefusesInvalidKey()
    {
        // The array is not a valid key, and the constructor refuses it at once instead of failing
        // later when the key is used.
        Assert.Throws<ArgumentException>(() => new PublicKey(new byte[91]));
    }
}
