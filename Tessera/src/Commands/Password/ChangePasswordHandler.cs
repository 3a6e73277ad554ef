/*
 * Asks for the current password and loads the identity store, and the contact store when its file
 * exists, fully into memory. Only then does it ask for the new password and save both stores and
 * the passphrase cache with it. A wrong current password, a cancelled prompt or an unconfirmed new
 * password stops the change before any file is written.
 */
using Tessera.Contracts;
using Tessera.Models;

namespace Tessera.Commands.Password;

/// <summary>
/// Rewrites both store files under a new password and caches it; nothing is written until the
/// current password has opened the identity store and the new one has been confirmed.
/// </summary>
internal class ChangePasswordHandler : ICommandHandler
{
    private const string NOTHING_CHANGED = "The password was not changed.";

    private readonly string identityStorePath;
    private readonly string contactStorePath;
    private readonly IFileSystem fs;
    private readonly IPasswordReader reader;
    private readonly ISecureStoreFactory factory;
    private readonly IPassphraseCache passphraseCache;

    public ChangePasswordHandler(
        string identityStorePath, string contactStorePath, IFileSystem fs,
        IPasswordReader reader, ISecureStoreFactory factory, IPassphraseCache passphraseCache)
    {
        this.identityStorePath = identityStorePath;
        this.contactStorePath = contactStorePath;
        this.fs = fs;
        this.reader = reader;
        this.factory = factory;
        this.passphraseCache = passphraseCache;
    }

    public async Task<string[]?> HandleCommandAsync(string[] args)
    {
        using SecureBytes? currentPassword = reader.ReadPassword("Enter current password: ");
        // A null result means the prompt was cancelled, which stops the change here.
        if (currentPassword == null)
            throw new InvalidOperationException($"Password entry was cancelled. {NOTHING_CHANGED}");

        // A wrong current password fails here with SecureStore's own message.
        byte[]? identities = await factory.Create(identityStorePath, currentPassword).LoadAsync().ConfigureAwait(false);
        // The contact file may be missing; it is then skipped on save as well, not created.
        byte[]? contacts = fs.Exists(contactStorePath)
            ? await factory.Create(contactStorePath, currentPassword).LoadAsync().ConfigureAwait(false)
            : null;

        using SecureBytes? newPassword = reader.PromptForPasswordChange(currentPassword);
        // A null from PromptForPasswordChange means no new password was set, and the change stops
        // before any write.
        if (newPassword == null)
            throw new InvalidOperationException($"No new password was set. {NOTHING_CHANGED}");

        // The identity store is always rewritten; a null load result is saved as empty content.
        await factory.Create(identityStorePath, newPassword).SaveAsync(identities ?? []).ConfigureAwait(false);
        if (contacts != null)
            await factory.Create(contactStorePath, newPassword).SaveAsync(contacts).ConfigureAwait(false);
        // The cache is updated last, so it only holds the new password once the store files have
        // been rewritten.
        await passphraseCache.SaveAsync(newPassword).ConfigureAwait(false);

        return ["Password changed."];
    }
}
