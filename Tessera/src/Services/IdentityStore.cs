/*
 * Holds the user's own identities, each a contact (name and public key) plus its private key, in a
 * list kept as camel-case JSON with base64 keys through a SecureStore. Create starts an empty list
 * for a new file, while LoadAsync reads an existing one. Add and Remove change only the list, and
 * the file changes only when SaveAsync is called.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Braveto.Common.Security.Models;
using Tessera.Contracts;
using Tessera.Models;

namespace Tessera.Services;

internal class IdentityStore : IIdentityStore
{
    public static IdentityStore Create(string filename, SecureBytes passphraseBytes, IFileSystem fs) =>
        new(new SecureStore(filename, passphraseBytes, fs), []);

    public static async Task<IdentityStore> LoadAsync(string filename, SecureBytes passphraseBytes, IFileSystem fs)
    {
        ISecureStore secureStore = new SecureStore(filename, passphraseBytes, fs);
        // Unlike ContactStore, this method catches no exception, so any failure while loading or
        // parsing reaches the caller.
        byte[] data = await secureStore.LoadAsync().ConfigureAwait(false);
        List<StoredIdentity> stored = JsonSerializer.Deserialize<List<StoredIdentity>>(data, JSON_OPTIONS)
                                     ?? throw new InvalidOperationException("Store file is invalid.");
        return new(secureStore, stored.ConvertAll(ToOwnIdentity));
    }

    private IdentityStore(ISecureStore secureStore, List<OwnIdentity> identities) =>
        (this.secureStore, this.identities) = (secureStore, identities);

    public IReadOnlyList<OwnIdentity> Identities => identities.AsReadOnly();

    public void Add(OwnIdentity identity)
    {
        // Identities are matched by their contact's Identity, so no two entries share one.
        if (identities.Any(x => x.Contact.Identity == identity.Contact.Identity))
            throw new InvalidOperationException($"Identity '{identity.Contact.Identity}' already exists.");
        identities.Add(identity);
    }

    public bool Remove(Identity identity) =>
        identities.RemoveAll(x => x.Contact.Identity == identity) > 0;

    public OwnIdentity? Find(Identity identity) =>
        identities.FirstOrDefault(x => x.Contact.Identity == identity);

    public async Task SaveAsync()
    {
        var stored = identities.ConvertAll(ToStoredIdentity);
        byte[] data = JsonSerializer.SerializeToUtf8Bytes(stored, JSON_OPTIONS);
        await secureStore.SaveAsync(data).ConfigureAwait(false);
    }

    private static OwnIdentity ToOwnIdentity(StoredIdentity s) =>
        new(new ContactInfo(s.Name, new(Convert.FromBase64String(s.PublicKey))),
            new(Convert.FromBase64String(s.PrivateKey)));

    /// <summary>
    /// The private key is written as base64 in the same data that SaveAsync hands to SecureStore.
    /// </summary>
    private static StoredIdentity ToStoredIdentity(OwnIdentity o) =>
        new(o.Contact.Identity.Name,
            Convert.ToBase64String(o.Contact.PublicKey.Value),
            Convert.ToBase64String(o.PrivateKey.Value));

    private readonly ISecureStore secureStore;
    private readonly List<OwnIdentity> identities;

    private static readonly JsonSerializerOptions JSON_OPTIONS = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private record StoredIdentity(string Name, string PublicKey, string PrivateKey);
}
