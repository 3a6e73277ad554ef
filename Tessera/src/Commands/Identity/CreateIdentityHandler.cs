using Braveto.Common.Security.Contracts;
using Tessera.Contracts;
using Tessera.Models;

namespace Tessera.Commands.Identity;

/// <summary>
/// Generates a key pair and stores it as a new own identity; the store refuses a name in use.
/// </summary>
internal class CreateIdentityHandler : ICommandHandler
{
    private readonly IIdentityStore store;
    private readonly IAsymmetricSecurityProvider security;

    public CreateIdentityHandler(IIdentityStore store, IAsymmetricSecurityProvider security)
    {
        this.store = store;
        this.security = security;
    }

    public Task<string[]?> HandleCommandAsync(string[] args)
    {
        CommandArguments.Require(args, 1, "identity create <username>");

        var (publicKey, privateKey) = security.GenerateKeyPair();
        store.Add(new OwnIdentity(new ContactInfo(args[0], publicKey), privateKey));

        return Task.FromResult<string[]?>([$"Identity '{args[0]}' created."]);
    }
}
