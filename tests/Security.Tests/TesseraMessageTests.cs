/*
 * Runs the message commands end to end through TesseraApp, using the seeded tessera-echo identity
 * and an alice who exists as both identity and contact. It covers encryption with and without
 * signatures, sign and verify, tampered and malformed input, and unknown names.
 */
namespace Security.Tests;

public class TesseraMessageTests
{
    [Fact]
    public async Task EncryptThenDecrypt_ThroughEchoUser_WithPastedLineBreaks()
    {
        var app = await TesseraApp.SetUpAsync();

        // Two input lines become one message, and encryption prints it as a single Base64 line.
        string[] encrypted = await app.LinesAsync(["message", "encrypt", "tessera-echo"], input: ["first line", "second line"]);
        Assert.Single(encrypted);

        // The Base64 text is split into 60-character lines, each ending with a space, the way
        // pasted text may arrive.
        string[] pasted = [.. encrypted[0].Chunk(60).Select(chunk => new string(chunk) + " ")];
        string[] decrypted = await app.LinesAsync(["message", "decrypt", "tessera-echo"], input: pasted);
        // The message keeps the line break between the two input lines.
        Assert.Equal([$"first line{Environment.NewLine}second line"], decrypted);
    }

    [Fact]
    public async Task SignedMessage_ValidForSigner_NotForOtherContact_UnsignedReported()
    {
        var app = await TesseraApp.SetUpAsync();
        await AddAliceAsync(app);

        // Encrypted to tessera-echo and signed by tessera-echo.
        string signed = (await app.LinesAsync(["message", "encrypt", "tessera-echo", "tessera-echo"], input: ["hi"]))[0];
        Assert.Equal(["hi", "Signature is valid: signed by 'tessera-echo'."],
            await app.LinesAsync(["message", "decrypt", "tessera-echo", "tessera-echo"], input: [signed]));
        // The text still decrypts, but alice's public key does not match tessera-echo's signature.
        Assert.Equal(["hi", "Signature is NOT valid for 'alice'."],
            await app.LinesAsync(["message", "decrypt", "tessera-echo", "alice"], input: [signed]));

        string unsigned = (await app.LinesAsync(["message", "encrypt", "tessera-echo"], input: ["hi"]))[0];
        // Content encrypted without a signature is reported as unsigned even when a contact is
        // named.
        Assert.Equal(["hi", "The message is not signed."],
            await app.LinesAsync(["message", "decrypt", "tessera-echo", "alice"], input: [unsigned]));
    }

    [Fact]
    public async Task SignThenVerify_ValidForSigner_RefusedForOtherContactOrTamperedText()
    {
        var app = await TesseraApp.SetUpAsync();
        await AddAliceAsync(app);

        string signed = (await app.LinesAsync(["message", "sign", "alice"], input: ["hello"]))[0];
        Assert.Equal(["Signature is valid: signed by 'alice'.", "hello"],
            await app.LinesAsync(["message", "verify", "alice"], input: [signed]));
        // Alice's signature does not verify under tessera-echo's public key.
        Assert.Equal("Signature is NOT valid for 'tessera-echo'.",
            (await app.LinesAsync(["message", "verify", "tessera-echo"], input: [signed]))[0]);

        byte[] tampered = Convert.FromBase64String(signed);
        // The last byte is the last message byte: 'o' (0x6F) XOR 1 gives 'n' (0x6E), hence
        // "helln"; the text still decodes because Base64 carries no checksum.
        tampered[^1] ^= 1;
        Assert.Equal(["Signature is NOT valid for 'alice'.", "helln"],
            await app.LinesAsync(["message", "verify", "alice"], input: [Convert.ToBase64String(tampered)]));
        // A short text that is valid Base64 but does not have the packed layout.
        Assert.Equal("The input is not a Tessera message.",
            (await app.LinesAsync(["message", "verify", "alice"], input: ["AAAA"]))[0]);
    }

    [Fact]
    public async Task Decrypt_RefusesBadInput_OtherRecipient_AndUnknownNames()
    {
        var app = await TesseraApp.SetUpAsync();
        await AddAliceAsync(app);
        string forEcho = (await app.LinesAsync(["message", "encrypt", "tessera-echo"], input: ["hi"]))[0];

        // "!" and the space are not Base64 characters.
        Assert.Equal("The input is not valid Base64 text.",
            (await app.LinesAsync(["message", "decrypt", "tessera-echo"], input: ["not base64!"]))[0]);
        // Content encrypted to tessera-echo cannot be decrypted with alice's private key.
        Assert.Equal("The message could not be decrypted: it is not meant for 'alice' or was altered.",
            (await app.LinesAsync(["message", "decrypt", "alice"], input: [forEcho]))[0]);
        // No input is scripted; the unknown identity fails before input is read.
        Assert.Equal("Identity 'nobody' not found.", (await app.LinesAsync(["message", "decrypt", "nobody"]))[0]);
        // For encrypt, the unknown contact fails the same way.
        Assert.Equal("Contact 'nobody' not found.", (await app.LinesAsync(["message", "encrypt", "nobody"]))[0]);
    }

    /// <summary>
    /// Creates alice as an identity and adds her public key as a contact of the same name, so her
    /// own signatures verify.
    /// </summary>
    private static async Task AddAliceAsync(TesseraApp app)
    {
        await app.LinesAsync(["identity", "create", "alice"]);
        string aliceKey = (await app.LinesAsync(["identity", "list", "--with-keys"]))[1].Split(' ')[1];
        await app.LinesAsync(["contact", "add", "alice", aliceKey]);
    }
}
