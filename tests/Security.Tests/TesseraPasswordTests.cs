/*
 * Exercises the password change command and the password cache by running commands through
 * TesseraApp with scripted prompt answers and reading its output lines and Transcript. Each test
 * starts its own app, then checks which password opens the stores after the cache is forgotten or
 * backdated, and whether a password prompt appeared.
 */
using System.Globalization;

namespace Security.Tests;

public class TesseraPasswordTests
{
    private const string NEW_PASSWORD = "N3wPass!x";
    private const string WRONG_PASSWORD = "Wr0ng!pass";
    /// <summary>
    /// Expected first output line whenever the supplied password cannot open a store.
    /// </summary>
    private const string WRONG_PASSPHRASE = "Wrong passphrase or corrupted store.";

    [Fact]
    public async Task PasswordChange_NewPasswordOpensBothStores_OldDoesNot_CacheHoldsNew()
    {
        var app = await TesseraApp.SetUpAsync();
        await app.LinesAsync(["identity", "create", "alice"]);

        // Answers are the current password followed by the new one twice.
        Assert.Equal(["Password changed."],
            await app.LinesAsync(["password", "change"], [TesseraApp.PASSWORD, NEW_PASSWORD, NEW_PASSWORD]));

        Assert.Equal(["tessera-echo", "alice"], await app.LinesAsync(["identity", "list"]));
        // No prompt appears because the change left the new password in the cache.
        Assert.DoesNotContain("Enter your password", app.Transcript);

        await app.ForgetCachedPasswordAsync();
        // With the cache cleared, the old password is now rejected.
        Assert.Equal(WRONG_PASSPHRASE, (await app.LinesAsync(["identity", "list"], [TesseraApp.PASSWORD]))[0]);
        Assert.Equal(["tessera-echo"], await app.LinesAsync(["contact", "list"], [NEW_PASSWORD]));
    }

    [Fact]
    public async Task PasswordChange_WithWrongCurrentPasswordOrNoNewOne_ChangesNothing()
    {
        var app = await TesseraApp.SetUpAsync();

        Assert.Equal(WRONG_PASSPHRASE, (await app.LinesAsync(["password", "change"], [WRONG_PASSWORD]))[0]);
        // None of the "weak" answers is accepted as a new password, so the command ends without
        // changing anything.
        Assert.Equal("No new password was set. The password was not changed.",
            (await app.LinesAsync(["password", "change"], [TesseraApp.PASSWORD, "weak", "weak", "weak"]))[0]);

        await app.ForgetCachedPasswordAsync();
        // The original password still opens the store, so neither failed attempt altered it.
        Assert.Equal(["tessera-echo"], await app.LinesAsync(["identity", "list"], [TesseraApp.PASSWORD]));
    }

    [Fact]
    public async Task PasswordChange_AsFirstCommand_FailsButKeepsTheNewStore()
    {
        var app = new TesseraApp();
        // No store exists yet; only the output of later commands is checked, not this run's.
        await app.RunAsync(["password", "change"], [TesseraApp.PASSWORD, TesseraApp.PASSWORD, TesseraApp.PASSWORD]);

        Assert.Equal(["tessera-echo"], await app.LinesAsync(["identity", "list"]));
        // The store already exists by this point, so no create prompt appears.
        Assert.DoesNotContain("Create password", app.Transcript);
    }

    [Fact]
    public async Task MistypedPassword_IsNotCached_SoTheNextRunAsksAgain()
    {
        var app = await TesseraApp.SetUpAsync();
        await app.ForgetCachedPasswordAsync();

        Assert.Equal(WRONG_PASSPHRASE, (await app.LinesAsync(["identity", "list"], [WRONG_PASSWORD]))[0]);

        // The rejected password was not cached, so the next run prompts again.
        Assert.Equal(["tessera-echo"], await app.LinesAsync(["identity", "list"], [TesseraApp.PASSWORD]));
        Assert.Contains("Enter your password", app.Transcript);
    }

    [Fact]
    public async Task Cache_SkipsPromptWithinLifetime_NotAfterIt()
    {
        var app = await TesseraApp.SetUpAsync();

        Assert.Equal(["tessera-echo"], await app.LinesAsync(["identity", "list"]));
        Assert.DoesNotContain("Enter your password", app.Transcript);

        // Backdating the timestamp by 11 minutes, written in round-trip "O" format, places it past
        // the cache lifetime.
        string expired = DateTime.UtcNow.AddMinutes(-11).ToString("O", CultureInfo.InvariantCulture);
        await app.Files.WriteAllTextAsync("/tmp/timestamp.tess", expired);
        Assert.Equal(["tessera-echo"], await app.LinesAsync(["identity", "list"], [TesseraApp.PASSWORD]));
        Assert.Contains("Enter your password", app.Transcript);
    }
}
