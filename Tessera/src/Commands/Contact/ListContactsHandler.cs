/*
 * Turns contacts into output lines, holding only names or identity and Base64 key;
 * ListIdentitiesHandler reuses Format, so both lists share one layout.
 */
using Tessera.Contracts;
using Tessera.Models;

namespace Tessera.Commands.Contact;

/// <summary>
/// One line per contact; with --with-keys each line also carries the Base64 public key.
/// </summary>
internal class ListContactsHandler : ICommandHandler
{
    private const string WITH_KEYS_OPTION = "--with-keys";
    private readonly IContactStore store;

    public ListContactsHandler(IContactStore store)
    {
        this.store = store;
    }

    public Task<string[]?> HandleCommandAsync(string[] args) =>
        Task.FromResult<string[]?>(Format(store.Contacts, args));

    internal static string[] Format(IEnumerable<ContactInfo> contacts, string[] args)
    {
        // The option may stand anywhere among the arguments and matches in any case, so
        // "--WITH-KEYS" also works; other arguments are ignored.
        bool withKeys = args.Contains(WITH_KEYS_OPTION, StringComparer.OrdinalIgnoreCase);
        // With keys each line starts with the whole Identity in its string form, not just Name;
        // tests take the key as the second space-separated field.
        return
        [
            ..contacts.Select(x => withKeys
                ? $"{x.Identity} {Convert.ToBase64String(x.PublicKey.Value)}"
                : x.Identity.Name),
        ];
    }
}
