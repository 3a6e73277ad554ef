/*
 * Checks SecurityProvider, the password-based provider: encryption round-trips in its byte, string
 * and Base64 forms, a wrong password does not give back the plain text, Hash is stable, and
 * Sign/Verify ties a signature to one key and one message.
 */
using System.Security.Cryptography;
using System.Text;
using Braveto.Common.Security.Services;

namespace Security.Tests;

public class SecurityProviderTests
{
    private readonly SecurityProvider security = new();

    [Fact]
    public void EncryptDecrypt_RoundTripsInByteStringAndBase64Forms()
    {
        byte[] password = Encoding.UTF8.GetBytes("Pa55word!");
        byte[] plainText = Encoding.UTF8.GetBytes("hello library");
        // Byte form: password and plain text as raw bytes.
        Assert.Equal(plainText, security.Decrypt(password, security.Encrypt(password, plainText)));

        // String form: same password and text as plain strings.
        Assert.Equal("hello library", security.Decrypt("Pa55word!", security.Encrypt("Pa55word!", "hello library")));

        string password64 = Convert.ToBase64String(password);
        string plainText64 = Convert.ToBase64String(plainText);
        // Base64 form: password and plain text go in and come out as Base64 strings.
        Assert.Equal(plainText64, security.Decrypt64(password64, security.Encrypt64(password64, plainText64)));
    }

    [Fact]
    public void Decrypt_WithWrongPassword_DoesNotGiveThePlainTextBack()
    {
        string encrypted = security.Encrypt("Pa55word!", "hello library");

        string? decrypted = null;
        Exception? exception = Record.Exception(() => decrypted = security.Decrypt("Other!pass1", encrypted));

        // CBC padding catches a wrong key nearly always; the rare valid padding still gives garbage.
        Assert.True(exception is CryptographicException || decrypted != "hello library");
    }

    [Fact]
    public void Hash_IsEqualForSameInput_AndDiffersForOther()
    {
        Assert.Equal(security.Hash("hello"), security.Hash("hello"));
        // Inputs that differ in one character must give different hashes.
        Assert.NotEqual(security.Hash("hello"), security.Hash("hellp"));
    }

    [Fact]
    public void Verify_AcceptsOwnSignature_RefusesOtherMessageOrKey()
    {
        string signature = security.Sign("key-1", "hello");

        Assert.True(security.Verify("key-1", "hello", signature));
        // Verification fails when the message changes under the same key.
        Assert.False(security.Verify("key-1", "hellp", signature));
        // Verification also fails when the same message is checked under a different key.
        Assert.False(security.Verify("key-2", "hello", signature));
    }
}
