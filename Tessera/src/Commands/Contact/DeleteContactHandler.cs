/*
 * Removes a contact by name and confirms it in one output line; a missing argument fails with the
 * usage line.
 */
using Tessera.Contracts;

namespace Tessera.Commands.Contact;

internal class DeleteContactHandler : ICommandHandler
{
    private readonly IContactStore store;

    public DeleteContactHandler(IContactStore store)
    {
        this.store = store;
    }

    public Task<string[]?> HandleCommandAsync(string[] args)
    {
        CommandArguments.Require(args, 1, "contact delete <username>");

        // Remove returns false when no contact matches, and that is raised as an error instead of
        // passing as a silent success.
        if (!store.Remove(args[0]))
            throw new InvalidOperationException($"Contact '{args[0]}' not found.");

        return Task.FromResult<string[]?>([$"Contact '{args[0]}' deleted."]);
    }
}
