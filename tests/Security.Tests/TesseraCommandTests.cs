/*
 * Drives tessera end to end through TesseraApp: help, self-test, the first-run password setup and
 * the identity and contact commands. Several runs share one app to show that changes persist
 * between runs. Errors show up as output lines to compare, not as exceptions.
 */
namespace Security.Tests;

public class TesseraCommandTests
{
    [Fact]
    public async Task NoArguments_PrintsHelp()
    {
        // A new app with no arguments needs no password, since help is printed without opening a
        // store.
        var result = await new TesseraApp().RunAsync([]);

        Assert.Equal(0, result.ExitCode);
        Assert.Equal("Usage: tessera <command> <argument>...", result.OutputLines[0]);
    }

    [Fact]
    public async Task SelfTest_Passes()
    {
        // The self-test also runs without any scripted password.
        var result = await new TesseraApp().RunAsync(["--self-test"]);

        Assert.Equal(0, result.ExitCode);
        Assert.Equal(["Self-test PASSED."], result.OutputLines);
    }

    [Fact]
    public async Task FirstRun_RefusesWeakPassword_ThenSeedsEchoUser()
    {
        var app = new TesseraApp();

        // "weak" is refused and reported in the transcript, then the next two entries set the
        // password; the store starts out holding tessera-echo.
        string[] lines = await app.LinesAsync(["identity", "list"], ["weak", TesseraApp.PASSWORD, TesseraApp.PASSWORD]);

        Assert.Contains("Error: Password must be at least 8 characters long.", app.Transcript);
        Assert.Equal(["tessera-echo"], lines);
        // No passwords are scripted, so this run relies on the password cached by the first; an
        // unscripted prompt would throw.
        Assert.Equal(["tessera-echo"], await app.LinesAsync(["contact", "list"]));
    }

    [Fact]
    public async Task IdentityCommands_CreateListDelete_AndKeepChangesAcrossRuns()
    {
        var app = await TesseraApp.SetUpAsync();

        Assert.Equal(["Identity 'alice' created."], await app.LinesAsync(["identity", "create", "alice"]));
        // A name differing only in case counts as taken.
        Assert.Equal("Identity 'Alice' already exists.", (await app.LinesAsync(["identity", "create", "Alice"]))[0]);
        Assert.Equal("Usage: tessera identity create <username>", (await app.LinesAsync(["identity", "create"]))[0]);

        // With the cache cleared, the password must be typed again, and the transcript shows the
        // prompt.
        await app.ForgetCachedPasswordAsync();
        string[] listed = await app.LinesAsync(["identity", "list", "--with-keys"], [TesseraApp.PASSWORD]);
        Assert.Contains("Enter your password: ", app.Transcript);
        // Index 1, because tessera-echo is listed first; the key must be at least 100 Base64
        // characters.
        Assert.Matches("^alice [A-Za-z0-9+/=]{100,}$", listed[1]);

        Assert.Equal(["Identity 'alice' deleted."], await app.LinesAsync(["identity", "delete", "alice"]));
        Assert.Equal("Identity 'alice' not found.", (await app.LinesAsync(["identity", "delete", "alice"]))[0]);
        Assert.Equal(["tessera-echo"], await app.LinesAsync(["identity", "list"]));
    }

    [Fact]
    public async Task ContactCommands_AddListDelete_WithKeyFromIdentityList()
    {
        var app = await TesseraApp.SetUpAsync();
        await app.LinesAsync(["identity", "create", "alice"]);
        // The second field of alice's line is her Base64 public key.
        string aliceKey = (await app.LinesAsync(["identity", "list", "--with-keys"]))[1].Split(' ')[1];

        Assert.Equal(["Contact 'bob' added."], await app.LinesAsync(["contact", "add", "bob", aliceKey]));
        // Contact names also clash regardless of case.
        Assert.Equal("Contact 'BOB' already exists.", (await app.LinesAsync(["contact", "add", "BOB", aliceKey]))[0]);
        // A short Base64 text is refused by PublicKey and the error is reported as an output line.
        Assert.StartsWith("Invalid public key format", (await app.LinesAsync(["contact", "add", "carol", "QUJDRA=="]))[0]);
        // The key added for bob is listed back unchanged.
        Assert.Equal($"bob {aliceKey}", (await app.LinesAsync(["contact", "list", "--with-keys"]))[1]);

        Assert.Equal(["Contact 'bob' deleted."], await app.LinesAsync(["contact", "delete", "bob"]));
        Assert.Equal("Contact 'bob' not found.", (await app.LinesAsync(["contact", "delete", "bob"]))[0]);
        Assert.Equal(["tessera-echo"], await app.LinesAsync(["contact", "list"]));
    }
}
