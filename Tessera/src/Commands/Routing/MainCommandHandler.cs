/*
 * Builds the top-level command table, mapping four verbs to sub-routers built from the injected
 * stores, security provider, input reader, file system, passphrase cache and console; the get-only
 * Handlers property fixes the table after construction.
 */
using Braveto.Common.Security.Contracts;
using Tessera.Commands.Password;
using Tessera.Contracts;
using Tessera.Services;

namespace Tessera.Commands.Routing;

/// <summary>
/// Top-level router for identity, contact, message and password commands.
/// </summary>
internal class MainCommandHandler : DictBasedCommandHandler
{
    public MainCommandHandler(
        IIdentityStore identityStore,
        IContactStore contactStore,
        string identityStorePath,
        string contactStorePath,
        IAsymmetricSecurityProvider security,
        TextReader input,
        IFileSystem fs,
        IPassphraseCache passphraseCache,
        IConsole console)
    {
        // All four sub-routers are built eagerly and share the same identity store, contact store
        // and security instances, while the two path strings reach only the password router.
        Handlers = new()
        {
            ["identity"] = new IdentityCommandHandler(identityStore, security),
            ["contact"] = new ContactCommandHandler(contactStore),
            ["message"] = new MessageCommandHandler(identityStore, contactStore, security, input),
            ["password"] = new PasswordCommandHandler(identityStorePath, contactStorePath, fs, passphraseCache, console)
        };
    }



    protected override Dictionary<string, ICommandHandler> Handlers { get; }
}
