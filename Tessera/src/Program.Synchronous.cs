/*
 * Entry point for a console tool that manages identities, contacts and messages. With no arguments
 * it prints help, and with --self-test it runs a self-test before any store or passphrase is
 * touched. Otherwise it takes the passphrase from the cache or a prompt, caching one that was
 * typed, and loads the identity store and contacts from the ApplicationData folder. It then hands
 * the arguments to MainCommandHandler and prints each line it returns. Whether the command
 * succeeds or fails, both stores are saved afterwards.
 */
using Braveto.Common.Security.Services;

using Tessera.Commands;
using Tessera.Commands.Routing;
using Tessera.Contracts;
using Tessera.Services;

internal class Program
{
    private static void Main(string[] args)
    {
        // Local function that only writes usage text; Main calls it when no arguments are given
        // and again after a command throws.
        void DisplayHelp()
        {
            Console.WriteLine("Usage: tessera <command> <argument>...");
            Console.WriteLine("       tessera --self-test");
            Console.WriteLine();
            Console.WriteLine("Identity:");
            Console.WriteLine("  Your own keypairs, the usernames and keys you use to sign and decrypt.");
            Console.WriteLine("Contact:");
            Console.WriteLine("  People you communicate with, their usernames and public keys.");
            Console.WriteLine();
            Console.WriteLine("Options:");
            Console.WriteLine("  --self-test");
            Console.WriteLine("    Generates a throwaway keypair, encrypts and decrypts a known string,");
            Console.WriteLine("    and prints PASS or FAIL. No store or passphrase required.");
            Console.WriteLine();
            Console.WriteLine("Commands:");
            Console.WriteLine("  identity create <username>");
            Console.WriteLine("    Creates a new identity with the specified username.");
            Console.WriteLine("  identity list");
            Console.WriteLine("    Lists all identities.");
            Console.WriteLine("  identity delete <username>");
            Console.WriteLine("    Deletes the specified identity.");
            Console.WriteLine();
            Console.WriteLine("  contact add <username> <public_key>");
            Console.WriteLine("    Adds a contact with the specified username and public key.");
            Console.WriteLine("  contact list");
            Console.WriteLine("    Lists all contacts.");
            Console.WriteLine("  contact remove <username>");
            Console.WriteLine("    Removes the specified contact.");
            Console.WriteLine();
            Console.WriteLine("  message encrypt <contact> [<identity>]");
            Console.WriteLine("    Encrypts input with the contact's public key. Optionally signs it");
            Console.WriteLine("    with the identity's private key.");
            Console.WriteLine("  message decrypt <identity> [<contact>]");
            Console.WriteLine("    Decrypts input with the identity's private key. Optionally verifies");
            Console.WriteLine("    the signature against the contact's public key.");
            Console.WriteLine("  message sign <identity>");
            Console.WriteLine("    Signs input with the identity's private key.");
            Console.WriteLine("  message verify <contact>");
            Console.WriteLine("    Verifies input was signed with the contact's private key.");
        }

        if (args.Length == 0)
        {
            DisplayHelp();
            return;
        }

        // Only args[0] is compared, and the handler always receives an empty array, so any extra
        // arguments after --self-test are ignored.
        if (args[0] == "--self-test")
        {
            var selfTest = new SelfTestHandler(new AsymmetricSecurityProvider());
            foreach (var line in selfTest.HandleCommand(Array.Empty<string>()))
                Console.WriteLine(line);
            return;
        }

        IFileSystem fileSystem = new WinFS();
        IPassphraseCache cache = new PassphraseCache(fileSystem);

        var cached = cache.Load();
        // ReadPassword returns null for empty input, so the check below rejects both a missing
        // cache entry with an empty prompt and an empty cached value.
        var passphrase = cached ?? ReadPassword();
        if (string.IsNullOrEmpty(passphrase))
        {
            Console.WriteLine("Cannot open store.");
            return;
        }

        // Only a passphrase that was typed at the prompt is written, so an existing cache entry is
        // not rewritten.
        if (cached == null)
            cache.Save(passphrase);

        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var storePath = fileSystem.Combine(appData, "store.json");
        var contactsPath = fileSystem.Combine(appData, "contacts.json");

        // Exceptions from these two loads, other than the IOException handled inside
        // LoadOrCreateStore, are outside the try and leave Main before the finally-block save.
        var store = LoadOrCreateStore(storePath, passphrase, fileSystem);
        var contacts = ContactStore.Load(contactsPath, fileSystem);

        try
        {
            var crypto = new AsymmetricSecurityProvider();
            // Exceptions raised while producing or enumerating the output lines are caught below.
            foreach (var line in new MainCommandHandler(store, contacts, crypto, Console.In).HandleCommand(args))
                Console.WriteLine(line);
        }
        catch (Exception ex)
        {
            // The exception message is shown first, followed by the full help text.
            Console.WriteLine(ex.Message);
            Console.WriteLine();
            DisplayHelp();
        }
        finally
        {
            // This runs after both success and a caught failure, so the store is saved even when
            // the command failed. Writing temp_store.json first and then moving it with overwrite
            // set means store.json is replaced only after the new file has been written.
            var tempPath = fileSystem.Combine(appData, "temp_store.json");
            store.Save(tempPath);
            fileSystem.Move(tempPath, storePath, true);
            contacts.Save(contactsPath);
        }
    }

    /// <summary>
    /// Reads keys without echoing them and stops at Enter. Backspace drops the last character and
    /// does nothing when none are held, and keys whose KeyChar is '\0' are skipped. For example,
    /// typing a, b, Backspace, c, Enter returns "ac", while pressing only Enter returns null.
    /// </summary>
    internal static string? ReadPassword()
    {
        Console.Write("Enter your password: ");

        var chars = new List<char>();
        while (true)
        {
            var key = Console.ReadKey(true);
            if (key.Key == ConsoleKey.Enter)
            {
                Console.WriteLine();
                break;
            }

            if (key.Key == ConsoleKey.Backspace)
            {
                if (chars.Count > 0)
                    chars.RemoveAt(chars.Count - 1);
            }
            else if (key.KeyChar != '\0')
            {
                chars.Add(key.KeyChar);
            }
        }

        if (chars.Count != 0)
            return new string(chars.ToArray());

        return null;
    }

    /// <summary>
    /// An IOException from Load makes this return a newly created store under the same passphrase;
    /// Main's finally block then saves it to filename. Other exception types propagate to the
    /// caller.
    /// </summary>
    internal static IIdentityStore LoadOrCreateStore(string filename, string passphrase, IFileSystem fs)
    {
        try
        {
            return IdentityStore.Load(filename, passphrase, fs);
        }
        catch (IOException)
        {
            return IdentityStore.Create(passphrase, fs);
        }
    }
}
