/*
 * Reads the whole input as UTF-8, signs it with the identity's private key, and prints message and
 * signature packed by SignedContent.Pack. The output is not encrypted, so anyone can decode the
 * message; VerifyMessageHandler reads it back.
 */
using System.Text;
using Braveto.Common.Security.Contracts;
using Tessera.Contracts;

namespace Tessera.Commands.Message;

/// <summary>
/// Prints the input and its signature by an own identity as one Base64 text.
/// </summary>
internal class SignMessageHandler : ICommandHandler
{
    private readonly IIdentityStore identities;
    private readonly IAsymmetricSecurityProvider security;
    private readonly TextReader input;

    public SignMessageHandler(IIdentityStore identities, IAsymmetricSecurityProvider security, TextReader input)
    {
        this.identities = identities;
        this.security = security;
        this.input = input;
    }

    public Task<string[]?> HandleCommandAsync(string[] args)
    {
        CommandArguments.Require(args, 1, "message sign <identity>");

        var identity = identities.Find(args[0]) ?? throw new InvalidOperationException($"Identity '{args[0]}' not found.");

        byte[] message = Encoding.UTF8.GetBytes(input.ReadToEnd());
        var signature = security.SignMessage(message, identity.PrivateKey);

        // The same packed layout as inside encrypted messages, so VerifyMessageHandler can reuse
        // Unpack.
        return Task.FromResult<string[]?>([Convert.ToBase64String(SignedContent.Pack(message, signature))]);
    }
}
