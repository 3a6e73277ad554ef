/*
 * Drives one run of the command-line tool. With no arguments it returns usage text, and with
 * --self-test it runs a check that needs no store. Otherwise it finds the identity and contact
 * files under the user's application data folder, gets a passphrase, opens or creates both stores,
 * and hands the arguments to the command router. A missing identity file marks a new store, which
 * selects the confirm-twice password prompt and the creation of an echo identity and contact.
 * After the command runs, the stores are saved and the passphrase is disposed, whether the command
 * succeeded or threw.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Braveto.Common.Security.Contracts;
using Braveto.Common.Security.Models;
using Tessera.Commands;
using Tessera.Commands.Routing;
using Tessera.Contracts;
using Tessera.Models;

namespace Tessera.Services;

/// <summary>
/// Handles the main logic for the Tessera application.
/// </summary>
/// <param name="fileSystem"><see cref="IFileSystem"/></param>
/// <param name="passwordReader"><see cref="IPasswordReader"/></param>
/// <param name="passphraseCache"><see cref="IPassphraseCache"/></param>
/// <param name="securityProvider"><see cref="IAsymmetricSecurityProvider"/></param>
/// <param name="console"><see cref="IConsole"/></param>
internal class MainService(
    IFileSystem fileSystem,
    IPasswordReader passwordReader,
    IPassphraseCache passphraseCache,
    IAsymmetricSecurityProvider securityProvider,
    IConsole console)
{
    /// <summary>
    /// Returns Failure when no passphrase is obtained or when something throws outside
    /// RunCommandAsync's own handler. Errors raised while opening the stores or running the command
    /// come back as a Success carrying the message and the help text.
    /// </summary>
    public async Task<ExecutionResult> RunAsync(string[] args)
    {
        // An empty argument list is not an error: the help text comes back as a successful result
        // before any store or prompt is touched.
        if (args.Length == 0)
            return ExecutionResult.Success(GetHelpText());

        // Checked before the store paths and passphrase so the self-test needs neither. Only the
        // first argument is compared, so anything after --self-test is ignored.
        if (args[0] == "--self-test")
            return await RunSelfTestAsync().ConfigureAwait(false);

        try
        {
            (string identityFilename, string contactFilename) = BuildStorePaths();
            bool isNewStore = !StoreExists(identityFilename);

            // Null means the user cancelled, pressed Enter with nothing typed, or used up the
            // attempts when creating a new password.
            SecureBytes? passphraseBytes = await GetPasswordAsync(isNewStore).ConfigureAwait(false);
            if (passphraseBytes == null)
                return ExecutionResult.Failure(["Cannot open store."]);

            return await RunCommandAsync(args, identityFilename, contactFilename, isNewStore, passphraseBytes).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            return ExecutionResult.Failure([exception.Message, ..GetHelpText()]);
        }
    }

    /// <summary>
    /// Takes ownership of passphraseBytes and disposes it in the finally block, so callers must not
    /// use it after this returns.
    /// </summary>
    private async Task<ExecutionResult> RunCommandAsync(
        string[] args, string identityFilename, string contactFilename, bool isNewStore, SecureBytes passphraseBytes)
    {
        List<string> outputLines = [];
        // Declared outside the try so the finally block can save whichever stores were opened. If
        // opening fails, both stay null and nothing is saved.
        IIdentityStore? store = null;
        IContactStore? contacts = null;

        try
        {
            (store, contacts) = await OpenStoresAsync(isNewStore, identityFilename, contactFilename, passphraseBytes).ConfigureAwait(false);
            // The passphrase is cached only once the stores have opened with it, so a mistyped
            // password is never reused by later runs.
            await passphraseCache.SaveAsync(passphraseBytes).ConfigureAwait(false);
            string[] commandOutput = await ExecuteCommandAsync(args, store, contacts, identityFilename, contactFilename).ConfigureAwait(false);
            // A password change that succeeded has rewritten both files under the new password
            // itself, so they are not saved again below with the old one.
            if (args[0].ToLowerInvariant() == "password")
                (store, contacts) = (null, null);
            outputLines.AddRange(commandOutput);
        }
        catch (Exception exception)
        {
            // A failing command still yields a Success result, with the message, a blank line and
            // the usage text as its output.
            outputLines.Add(exception.Message);
            outputLines.Add("");
            outputLines.AddRange(GetHelpText());
        }
        finally
        {
            // Saving happens even after a command threw, so changes made before the failure are
            // written. A throw from SaveAsync itself escapes to RunAsync's handler.
            if (store != null)
                await store.SaveAsync().ConfigureAwait(false);
            if (contacts != null)
                await contacts.SaveAsync().ConfigureAwait(false);
            passphraseBytes.Dispose();
        }

        return ExecutionResult.Success(outputLines);
    }

    private (string identityFilename, string contactFilename) BuildStorePaths()
    {
        string appDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
        // Both files live under the per-user application data folder, for example under
        // ApplicationData with "Braveto Software/Tessera/store.json".
        string storePath = fileSystem.Combine(appDataRoot, "Braveto Software", "Tessera");
        string identityFilename = fileSystem.Combine(storePath, "store.json");
        string contactFilename = fileSystem.Combine(storePath, "contacts.json");

        return (identityFilename, contactFilename);
    }

    /// <summary>
    /// A new store asks for the password twice and checks the policy. An existing store first tries
    /// the cached passphrase and prompts only when the cache yields nothing.
    /// </summary>
    private Task<SecureBytes?> GetPasswordAsync(bool isNewStore) =>
        isNewStore
            ? ReadNewPasswordWithConfirmationAsync()
            : GetExistingPasswordAsync();

    private async Task<(IIdentityStore store, IContactStore contacts)> OpenStoresAsync(
        bool isNewStore, string identityFilename, string contactFilename, SecureBytes passphraseBytes)
    {
        IdentityStore store = isNewStore
            ? IdentityStore.Create(identityFilename, passphraseBytes, fileSystem)
            : await IdentityStore.LoadAsync(identityFilename, passphraseBytes, fileSystem).ConfigureAwait(false);

        // The contact store is always loaded, never created, even on first run. LoadAsync may
        // therefore get a path whose file does not exist yet, since only the identity file was
        // checked.
        ContactStore contacts = await ContactStore.LoadAsync(contactFilename, passphraseBytes, fileSystem).ConfigureAwait(false);

        // The echo user is added only on first run, once both stores are open. RunCommandAsync's
        // finally block then saves it along with everything else.
        if (isNewStore)
            AddEchoUser(store, contacts);

        return (store, contacts);
    }

    private const string ECHO_USERNAME = "tessera-echo";
    /// <summary>
    /// The identity and the contact share one freshly generated public key. A message encrypted to
    /// the tessera-echo contact can therefore be decrypted with the tessera-echo identity's private
    /// key.
    /// </summary>
    private void AddEchoUser(IIdentityStore identityStore, IContactStore contactStore)
    {
        (PublicKey publicKey, PrivateKey privateKey) = securityProvider.GenerateKeyPair();
        OwnIdentity echoIdentity = new(new ContactInfo(ECHO_USERNAME, publicKey), privateKey);
        identityStore.Add(echoIdentity);

        ContactInfo echoContact = new(ECHO_USERNAME, publicKey);
        contactStore.Add(echoContact);
    }

    private async Task<string[]> ExecuteCommandAsync(string[] args, IIdentityStore store, IContactStore contacts, string identityFilename, string contactFilename)
    {
        using ConsoleTextReader textReader = new(console);
        // The console text reader is disposed when this method returns, after the handler has
        // finished, so the handler must not keep hold of it.
        MainCommandHandler routeCommandHandler = new(store, contacts, identityFilename, contactFilename, securityProvider, textReader, fileSystem, passphraseCache, console);
        return await routeCommandHandler.HandleCommandAsync(args).ConfigureAwait(false);
    }

    private async Task<ExecutionResult> RunSelfTestAsync()
    {
        SelfTestHandler handler = new(securityProvider);
        string[] output = await handler.HandleCommandAsync([]).ConfigureAwait(false);
        return ExecutionResult.Success(output);
    }

    private bool StoreExists(string filename) =>
        fileSystem.Exists(filename);

    /// <summary>
    /// An expired or absent cache makes LoadAsync return null. The ?? then falls back to a single
    /// prompt, with no confirmation and no policy check.
    /// </summary>
    private async Task<SecureBytes?> GetExistingPasswordAsync() =>
        await passphraseCache.LoadAsync().ConfigureAwait(false) ?? passwordReader.ReadPassword("Enter your password: ");

    private Task<SecureBytes?> ReadNewPasswordWithConfirmationAsync() =>
        Task.FromResult(passwordReader.PromptForNewPassword(
            "Welcome to Tessera! Let's set up your secure store.",
            "Create password: ",
            "Confirm password: "));

    [MustUseReturnValue("Returns the help text.")]
    private static List<string> GetHelpText() =>
    [
        "Usage: tessera <command> <argument>...",
        "       tessera --self-test",
        "",
        "Identity:",
        "  Your own keypairs, the usernames and keys you use to sign and decrypt.",
        "Contact:",
        "  People you communicate with, their usernames and public keys.",
        "",
        "Echo User:",
        "  A 'tessera-echo' identity and contact are automatically created when",
        "  you first set up your store. This allows you to test encryption and",
        "  decryption without needing a second person.",
        "",
        "  Example - Test encryption/decryption:",
        "    tessera message encrypt tessera-echo",
        "    (type your message, then Ctrl+Z and Enter)",
        "    tessera message decrypt tessera-echo",
        "    (paste the encrypted output, then Ctrl+Z and Enter)",
        "",
        "Options:",
        "  --self-test",
        "    Generates a throwaway keypair, encrypts and decrypts a known string,",
        "    and prints PASS or FAIL. No store or passphrase required.",
        "",
        "Commands:",
        "  identity create <username>",
        "    Creates a new identity with the specified username.",
        "  identity list [--with-keys]",
        "    Lists all identities, optionally including the public keys.",
        "  identity delete <username>",
        "    Deletes the specified identity.",
        "",
        "  contact add <username> <public_key>",
        "    Adds a contact with the specified username and public key.",
        "  contact list [--with-keys]",
        "    Lists all contacts, optionally including the public keys.",
        "  contact delete <username>",
        "    Removes the specified contact.",
        "",
        "  message encrypt <contact> [<identity>]",
        "    Encrypts input with the contact's public key. Optionally signs it",
        "    with the identity's private key.",
        "  message decrypt <identity> [<contact>]",
        "    Decrypts input with the identity's private key. Optionally verifies",
        "    the signature against the contact's public key.",
        "  message sign <identity>",
        "    Signs input with the identity's private key.",
        "  message verify <contact>",
        "    Verifies input was signed with the contact's private key.",
        "",
        "  password change",
        "    Changes the store password. Prompts for the current password,",
        "    then for the new password (with confirmation).",
    ];
}
