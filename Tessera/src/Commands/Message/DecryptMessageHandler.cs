/*
 * Turns a Base64 text into the plain message and, when a contact is named, a line judging its
 * signature. The input is Base64-decoded by SignedContent.FromBase64, decrypted with the
 * identity's private key, and then split by SignedContent.Unpack into message bytes and an
 * optional signature. Both names are looked up before any input is read, so an unknown name fails
 * without consuming input.
 */
using System.Security.Cryptography;
using System.Text;
using Braveto.Common.Security.Contracts;
using Braveto.Common.Security.Models;
using Tessera.Contracts;

namespace Tessera.Commands.Message;

/// <summary>
/// Decrypts the input with an own identity's private key and, given a contact, checks the
/// signature against the contact's public key.
/// </summary>
internal class DecryptMessageHandler : ICommandHandler
{
    private readonly IIdentityStore identities;
    private readonly IContactStore contacts;
    private readonly IAsymmetricSecurityProvider security;
    private readonly TextReader input;

    public DecryptMessageHandler(IIdentityStore identities, IContactStore contacts, IAsymmetricSecurityProvider security, TextReader input)
    {
        this.identities = identities;
        this.contacts = contacts;
        this.security = security;
        this.input = input;
    }

    public Task<string[]?> HandleCommandAsync(string[] args)
    {
        CommandArguments.Require(args, 1, "message decrypt <identity> [<contact>]");

        var identity = identities.Find(args[0]) ?? throw new InvalidOperationException($"Identity '{args[0]}' not found.");
        // The contact is optional; a second argument that names no contact is an error, not a
        // silent skip of the check.
        var contact = args.Length > 1
            ? contacts.Find(args[1]) ?? throw new InvalidOperationException($"Contact '{args[1]}' not found.")
            : null;

        // The whole input is read as one text, so a message pasted over several lines is still
        // decoded as one.
        byte[] encrypted = SignedContent.FromBase64(input.ReadToEnd());
        byte[] content;
        try
        {
            content = security.Decrypt(new ExtendedEncryptedMessage(encrypted), identity.PrivateKey);
        }
        catch (Exception exception) when (exception is CryptographicException or ArgumentException)
        {
            throw new InvalidOperationException($"The message could not be decrypted: it is not meant for '{args[0]}' or was altered.");
        }

        // Bytes that decrypt but lack the length-prefixed layout are refused here as not being a
        // Tessera message.
        var (message, signature) = SignedContent.Unpack(content);
        string text = Encoding.UTF8.GetString(message);
        // Without a contact, a signature that is present is neither checked nor reported.
        if (contact == null)
            return Task.FromResult<string[]?>([text]);

        // Text comes first and the verdict second, the reverse of VerifyMessageHandler's order.
        return Task.FromResult<string[]?>([text, SignedContent.CheckSignature(security, message, signature, contact)]);
    }
}
