/*
 * Removes an own identity, with the private key it holds, by name; a missing argument fails with
 * the usage line.
 */
using Tessera.Contracts;

namespace Tessera.Commands.Identity;

internal class DeleteIdentityHandler : ICommandHandler
{
    private readonly IIdentityStore store;

    public DeleteIdentityHandler(IIdentityStore store)
    {
        this.store = store;
    }

    public Task<string[]?> HandleCommandAsync(string[] args)
    {
        CommandArguments.Require(args, 1, "identity delete <username>");

        // A false result from Remove means no identity had that name, and it is raised as an
        // error.
        if (!store.Remove(args[0]))
            throw new InvalidOperationException($"Identity '{args[0]}' not found.");

        return Task.FromResult<string[]?>([$"Identity '{args[0]}' deleted."]);
    }
}
