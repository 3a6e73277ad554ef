/*
 * Runs a round trip through the asymmetric security provider: a fresh key pair encrypts a fixed
 * UTF-8 text, the result is decrypted, and a message reports whether the text came back unchanged.
 * Arguments are ignored.
 */
using System.Text;
using Braveto.Common.Security.Contracts;
using Braveto.Common.Security.Models;
using Tessera.Contracts;

namespace Tessera.Commands;

internal class SelfTestHandler : ICommandHandler
{
    private const string PLAINTEXT = "Tessera self-test: the quick brown fox jumps over the lazy dog.";
    private readonly IAsymmetricSecurityProvider security;

    public SelfTestHandler(IAsymmetricSecurityProvider security)
    {
        this.security = security;
    }

    public Task<string[]?> HandleCommandAsync(string[] args)
    {
        var (publicKey, privateKey) = security.GenerateKeyPair();
        byte[] plaintext = Encoding.UTF8.GetBytes(PLAINTEXT);

        var encrypted = security.Encrypt(plaintext, publicKey);

        byte[] decrypted = security.Decrypt(new ExtendedEncryptedMessage(encrypted.Value), privateKey);

        // There is no catch here, so a decryption that throws escapes to the caller instead of
        // producing the FAILED message.
        return Task.FromResult<string[]?>(Encoding.UTF8.GetString(decrypted) == PLAINTEXT
            ? ["Self-test PASSED."]
            : ["Self-test FAILED: decrypted text did not match original."]);
    }
}
