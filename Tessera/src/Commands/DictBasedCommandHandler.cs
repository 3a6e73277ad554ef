/*
 * Routes a command to a subcommand handler chosen by its first argument and passes the remaining
 * arguments on to it. Empty or unknown input throws, and the message lists the valid keys.
 */
using Tessera.Contracts;

namespace Tessera.Commands;

internal abstract class DictBasedCommandHandler : ICommandHandler
{
    protected abstract Dictionary<string, ICommandHandler> Handlers { get; }

    public virtual async Task<string[]?> HandleCommandAsync(string[] args)
    {
        if (args.Length == 0)
        {
            throw new InvalidOperationException($"Expected one of: {string.Join(", ", Handlers.Keys)}");
        }

        // Lowercasing makes matching case-insensitive only if every key in Handlers is lowercase;
        // for example, "ADD" becomes "add".
        var subcommand = args[0].ToLowerInvariant();
        if (!Handlers.TryGetValue(subcommand, out var handler))
        {
            throw new InvalidOperationException($"Unknown command '{args[0]}'. Expected one of: {string.Join(", ", Handlers.Keys)}");
        }

        return await handler.HandleCommandAsync(args[1..]).ConfigureAwait(false);
    }
}
