/*
 * Maps the add, list and delete subcommands to contact handlers that share one contact store. The
 * base class does the dispatch.
 */
using Tessera.Commands.Contact;
using Tessera.Contracts;

namespace Tessera.Commands.Routing;

internal class ContactCommandHandler : DictBasedCommandHandler
{

    public ContactCommandHandler(IContactStore store)
    {
        Handlers = new()
        {
            ["add"] = new AddContactHandler(store),
            ["list"] = new ListContactsHandler(store),
            ["delete"] = new DeleteContactHandler(store),
        };
    }

    protected override Dictionary<string, ICommandHandler> Handlers { get; }
}
