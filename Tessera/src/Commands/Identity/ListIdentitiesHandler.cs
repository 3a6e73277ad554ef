using Tessera.Commands.Contact;
using Tessera.Contracts;

namespace Tessera.Commands.Identity;

/// <summary>
/// Lists own identities in the same form as contacts, so a listed key can be given to contact add.
/// </summary>
internal class ListIdentitiesHandler : ICommandHandler
{
    private readonly IIdentityStore store;

    public ListIdentitiesHandler(IIdentityStore store)
    {
        this.store = store;
    }

    public Task<string[]?> HandleCommandAsync(string[] args) =>
        Task.FromResult<string[]?>(ListContactsHandler.Format(store.Identities.Select(x => x.Contact), args));
}
