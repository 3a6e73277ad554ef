/*
 * Reads the whole input as UTF-8, signs those bytes when an identity is named, packs message and
 * optional signature with SignedContent.Pack, and encrypts the package to the contact's public
 * key. The result is printed as a single Base64 line that DecryptMessageHandler accepts.
 */
using System.Text;
using Braveto.Common.Security.Contracts;
using Braveto.Common.Security.Models;
using Tessera.Contracts;

namespace Tessera.Commands.Message;

/// <summary>
/// Encrypts the input to a contact's public key, optionally signed first with an own identity.
/// </summary>
internal class EncryptMessageHandler : ICommandHandler
{
    private readonly IContactStore contacts;
    private readonly IIdentityStore identities;
    private readonly IAsymmetricSecurityProvider security;
    private readonly TextReader input;

    public EncryptMessageHandler(IContactStore contacts, IIdentityStore identities, IAsymmetricSecurityProvider security, TextReader input)
    {
        this.contacts = contacts;
        this.identities = identities;
        this.security = security;
        this.input = input;
    }

    public Task<string[]?> HandleCommandAsync(string[] args)
    {
        CommandArguments.Require(args, 1, "message encrypt <contact> [<identity>]");

        var contact = contacts.Find(args[0]) ?? throw new InvalidOperationException($"Contact '{args[0]}' not found.");
        var identity = args.Length > 1
            ? identities.Find(args[1]) ?? throw new InvalidOperationException($"Identity '{args[1]}' not found.")
            : null;

        byte[] message = Encoding.UTF8.GetBytes(input.ReadToEnd());
        // The signature covers the raw message bytes, not the packed form, so the decrypting side
        // verifies it over the same bytes after Unpack.
        Signature? signature = identity == null ? null : security.SignMessage(message, identity.PrivateKey);
        // Unsigned content still gets the 4-byte length field, set to 0.
        var encrypted = security.Encrypt(SignedContent.Pack(message, signature), contact.PublicKey);

        return Task.FromResult<string[]?>([Convert.ToBase64String(encrypted.Value)]);
    }
}
