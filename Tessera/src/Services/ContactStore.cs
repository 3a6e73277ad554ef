/*
 * Keeps an in-memory list of contacts, each a name and a public key, and moves it to and from a
 * file through SecureStore as camel-case JSON with base64 keys. Instances come only from
 * LoadAsync. Add, Remove and Find work on the list alone, and changes reach the file only when
 * SaveAsync is called.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Braveto.Common.Security.Models;
using Tessera.Contracts;
using Tessera.Models;

namespace Tessera.Services;

internal class ContactStore : IContactStore
{
    public static async Task<ContactStore> LoadAsync(string path, SecureBytes passphraseBytes, IFileSystem fs)
    {
        ISecureStore store = new SecureStore(path, passphraseBytes, fs);
        try
        {
            byte[] data = await store.LoadAsync().ConfigureAwait(false);
            List<StoredContact> stored =
                JsonSerializer.Deserialize<List<StoredContact>>(data, JSON_OPTIONS) ?? [];
            return new(store, stored.ConvertAll(ToContactInfo));
        }
        catch (IOException)
        {
            // An IOException while loading gives an empty list. The store is still kept, so a
            // later SaveAsync writes to the same path.
            return new(store, []);
        }
        catch (InvalidOperationException)
        {
            // The file could not be decrypted; try reading it as plain JSON.
            try
            {
                string json = await fs.ReadAllTextAsync(path).ConfigureAwait(false);
                List<StoredContact> stored =
                    JsonSerializer.Deserialize<List<StoredContact>>(json, JSON_OPTIONS) ?? [];
                return new(store, stored.ConvertAll(ToContactInfo));
            }
            catch
            {
                // Any failure in the plain-JSON fallback, such as invalid JSON or bad base64, also
                // gives an empty list, and the next SaveAsync writes through SecureStore.
                return new(store, []);
            }
        }
    }

    private ContactStore(ISecureStore secureStore, List<ContactInfo> contacts) =>
        (this.secureStore, this.contacts) = (secureStore, contacts);

    public IReadOnlyList<ContactInfo> Contacts => contacts.AsReadOnly();

    public void Add(ContactInfo contact)
    {
        // Contacts are compared by Identity, so Add keeps at most one contact per identity.
        if (contacts.Any(x => x.Identity == contact.Identity))
            throw new InvalidOperationException($"Contact '{contact.Identity}' already exists.");
        contacts.Add(contact);
    }

    public bool Remove(Identity identity) =>
        contacts.RemoveAll(x => x.Identity == identity) > 0;

    public ContactInfo? Find(Identity identity) =>
        contacts.FirstOrDefault(x => x.Identity == identity);

    public async Task SaveAsync()
    {
        var stored = contacts.Select(ToStoredContact).ToList();
        byte[] data = JsonSerializer.SerializeToUtf8Bytes(stored, JSON_OPTIONS);
        await secureStore.SaveAsync(data).ConfigureAwait(false);
    }

    private static ContactInfo ToContactInfo(StoredContact s) =>
        new(s.Name, new PublicKey(Convert.FromBase64String(s.PublicKey)));

    /// <summary>
    /// The key is stored as base64 text. ToContactInfo reverses this, and Convert.FromBase64String
    /// throws FormatException on text that is not valid base64.
    /// </summary>
    private static StoredContact ToStoredContact(ContactInfo c) =>
        new(c.Identity.Name, Convert.ToBase64String(c.PublicKey.Value));

    private readonly ISecureStore secureStore;
    private readonly List<ContactInfo> contacts;

    private static readonly JsonSerializerOptions JSON_OPTIONS = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private record StoredContact(string Name, string PublicKey);
}
