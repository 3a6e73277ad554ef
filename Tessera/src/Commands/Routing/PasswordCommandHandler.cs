/*
 * Exposes a single change subcommand. Its handler gets both store paths, the file system, the
 * passphrase cache, a password reader built on the console, and a store factory built on the same
 * file system.
 */
using Tessera.Commands.Password;
using Tessera.Contracts;
using Tessera.Services;

namespace Tessera.Commands.Routing;

internal class PasswordCommandHandler : DictBasedCommandHandler
{
    public PasswordCommandHandler(
        string identityStorePath, string contactStorePath, IFileSystem fs,
        IPassphraseCache passphraseCache, IConsole console)
    {
        var reader = new SecurePasswordReader(console);
        var factory = new SecureStoreFactory(fs);
        Handlers = new()
        {
            ["change"] = new ChangePasswordHandler(identityStorePath, contactStorePath, fs, reader, factory, passphraseCache)
        };
    }

    protected override Dictionary<string, ICommandHandler> Handlers { get; }
}
