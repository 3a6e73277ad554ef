/*
 * Reads the output of message sign from the input, unpacks it without any decryption, and checks
 * the signature with the contact's public key. It prints the verdict line first and the message
 * text second.
 */
using System.Text;
using Braveto.Common.Security.Contracts;
using Tessera.Contracts;

namespace Tessera.Commands.Message;

/// <summary>
/// Checks a text from message sign against a contact's public key and shows the message.
/// </summary>
internal class VerifyMessageHandler : ICommandHandler
{
    private readonly IContactStore contacts;
    private readonly IAsymmetricSecurityProvider security;
    private readonly TextReader input;

    public VerifyMessageHandler(IContactStore contacts, IAsymmetricSecurityProvider security, TextReader input)
    {
        this.contacts = contacts;
        this.security = security;
        this.input = input;
    }

    public Task<string[]?> HandleCommandAsync(string[] args)
    {
        CommandArguments.Require(args, 1, "message verify <contact>");

        // The contact is looked up before input is read, so an unknown name fails without
        // consuming input.
        var contact = contacts.Find(args[0]) ?? throw new InvalidOperationException($"Contact '{args[0]}' not found.");

        var (message, signature) = SignedContent.Unpack(SignedContent.FromBase64(input.ReadToEnd()));
        // The message is shown even when the signature is missing or invalid, so the verdict line
        // must be read with it.
        return Task.FromResult<string[]?>([SignedContent.CheckSignature(security, message, signature, contact), Encoding.UTF8.GetString(message)]);
    }
}
