using Braveto.Common.Security.Models;
using Tessera.Contracts;
using Tessera.Models;

namespace Tessera.Commands.Contact;

/// <summary>
/// Adds a contact from a Base64 public key, as identity list --with-keys prints it; PublicKey
/// refuses an invalid key and the store refuses a name in use.
/// </summary>
internal class AddContactHandler : ICommandHandler
{
    private readonly IContactStore store;

    public AddContactHandler(IContactStore store)
    {
        this.store = store;
    }

    public Task<string[]?> HandleCommandAsync(string[] args)
    {
        CommandArguments.Require(args, 2, "contact add <username> <public_key>");

        var publicKey = new PublicKey(Convert.FromBase64String(args[1]));
        store.Add(new ContactInfo(args[0], publicKey));

        return Task.FromResult<string[]?>([$"Contact '{args[0]}' added."]);
    }
}
