/*
 * Maps the create, list and delete subcommands to identity handlers over one shared identity
 * store. Only create also receives the asymmetric security provider, and the base class does the
 * dispatch.
 */
using Braveto.Common.Security.Contracts;
using Tessera.Commands.Identity;
using Tessera.Contracts;

namespace Tessera.Commands.Routing;

internal class IdentityCommandHandler : DictBasedCommandHandler
{
    public IdentityCommandHandler(IIdentityStore store, IAsymmetricSecurityProvider security)
    {
        Handlers = new()
        {
            ["create"] = new CreateIdentityHandler(store, security),
            ["list"] = new ListIdentitiesHandler(store),
            ["delete"] = new DeleteIdentityHandler(store),
        };
    }

    protected override Dictionary<string, ICommandHandler> Handlers { get; }
}
