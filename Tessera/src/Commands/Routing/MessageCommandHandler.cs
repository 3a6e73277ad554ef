/*
 * Builds the message sub-router, mapping four verbs to handlers that all read message text from
 * one shared input reader.
 */
using Braveto.Common.Security.Contracts;
using Tessera.Commands.Message;
using Tessera.Contracts;

namespace Tessera.Commands.Routing;

/// <summary>
/// Routes message subcommands; message text is read from the supplied input reader.
/// </summary>
internal class MessageCommandHandler : DictBasedCommandHandler
{
    public MessageCommandHandler(IIdentityStore identityStore, IContactStore contactStore, IAsymmetricSecurityProvider security, TextReader input)
    {
        // Sign takes only the identity store and verify only the contact store, while encrypt and
        // decrypt take both, in opposite argument order.
        Handlers = new()
        {
            ["encrypt"] = new EncryptMessageHandler(contactStore, identityStore, security, input),
            ["decrypt"] = new DecryptMessageHandler(identityStore, contactStore, security, input),
            ["sign"] = new SignMessageHandler(identityStore, security, input),
            ["verify"] = new VerifyMessageHandler(contactStore, security, input),
        };
    }

    protected override Dictionary<string, ICommandHandler> Handlers { get; }
}
