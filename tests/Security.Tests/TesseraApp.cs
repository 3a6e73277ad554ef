/*
 * Files is kept for the lifetime of the app object, so stores and the passphrase cache written by
 * one run are read by the next, while each run gets a new ScriptedConsole. ScriptedConsole turns
 * each scripted password into key presses ending in Enter and hands out input lines one by one.
 * MemoryFileSystem keeps file contents in a dictionary and copies arrays in and out.
 */
using System.Text;
using Braveto.Common.Security.Services;
using Tessera.Contracts;
using Tessera.Services;

namespace Security.Tests;

/// <summary>
/// Runs tessera as Program.cs joins it, one MainService per run, over one in-memory file system,
/// with passwords typed at the prompts and input lines read as from a terminal.
/// </summary>
internal sealed class TesseraApp
{
    /// <summary>
    /// One password serves for every prompt in these tests.
    /// </summary>
    public const string PASSWORD = "Pa55word!";

    public MemoryFileSystem Files { get; } = new();

    /// <summary>
    /// What the last run wrote to the console itself: prompts and password errors.
    /// </summary>
    public string Transcript { get; private set; } = "";

    public static async Task<TesseraApp> SetUpAsync()
    {
        var app = new TesseraApp();
        // The first run answers both password prompts with the same password and leaves the store
        // files and the cached password in Files.
        await app.RunAsync(["identity", "list"], [PASSWORD, PASSWORD]);
        return app;
    }

    public async Task<ExecutionResult> RunAsync(string[] args, string[]? passwords = null, string[]? input = null)
    {
        // Unscripted passwords or input mean an empty queue.
        var console = new ScriptedConsole(passwords ?? [], input ?? []);
        var service = new MainService(Files, new SecurePasswordReader(console), new PassphraseCache(Files), new AsymmetricSecurityProvider(), console);
        ExecutionResult result = await service.RunAsync(args);
        // Transcript is replaced on each run, so it shows only the last run's output.
        Transcript = console.Output.ToString();
        return result;
    }

    public async Task<string[]> LinesAsync(string[] args, string[]? passwords = null, string[]? input = null) =>
        [.. (await RunAsync(args, passwords, input)).OutputLines];

    /// <summary>
    /// Removing the cached password makes the next run prompt for it.
    /// </summary>
    public Task ForgetCachedPasswordAsync() => new PassphraseCache(Files).InvalidateAsync();
}

internal sealed class ScriptedConsole(string[] passwords, string[] input) : IConsole
{
    /// <summary>
    /// "weak" becomes four character presses and one Enter press; passwords follow one another in
    /// the order given.
    /// </summary>
    private readonly Queue<KeyPress> keys = new(passwords.SelectMany(password =>
        password.Select(c => new KeyPress(c, ConsoleKey.A, 0)).Append(new KeyPress('\r', ConsoleKey.Enter, 0))));
    private readonly Queue<string> lines = new(input);

    public StringBuilder Output { get; } = new();

    public void Write(string value) => Output.Append(value);
    public void WriteLine(string value) => Output.AppendLine(value);
    public void WriteLine() => Output.AppendLine();
    /// <summary>
    /// Null marks the end of input once the scripted lines run out.
    /// </summary>
    public string? ReadLine() => lines.TryDequeue(out string? line) ? line : null;
    /// <summary>
    /// Queue.Dequeue throws InvalidOperationException on an empty queue, so a prompt the test did
    /// not script fails the run.
    /// </summary>
    public KeyPress ReadKey(bool intercept) => keys.Dequeue();
}

internal sealed class MemoryFileSystem : IFileSystem
{
    /// <summary>
    /// Paths are dictionary keys, matched exactly as strings.
    /// </summary>
    public Dictionary<string, byte[]> Files { get; } = [];

    public bool Exists(string path) => Files.ContainsKey(path);
    public Task<string> ReadAllTextAsync(string path) => Task.FromResult(Encoding.UTF8.GetString(Read(path)));
    /// <summary>
    /// A copy is returned, so a caller changing the array leaves the stored file unchanged.
    /// </summary>
    public Task<byte[]> ReadAllBytesAsync(string path) => Task.FromResult(Read(path).ToArray());
    public Task WriteAllTextAsync(string path, string content) => WriteAllBytesAsync(path, Encoding.UTF8.GetBytes(content));

    public Task WriteAllBytesAsync(string path, byte[] bytes)
    {
        // A copy is stored, so later changes to the caller's array do not reach the stored file.
        Files[path] = bytes.ToArray();
        return Task.CompletedTask;
    }

    public Task DeleteAsync(string path)
    {
        Files.Remove(path);
        return Task.CompletedTask;
    }

    public Task MoveAsync(string source, string destination, bool overwrite)
    {
        // A missing source throws FileNotFoundException from Read before anything changes.
        Files[destination] = Read(source);
        Files.Remove(source);
        return Task.CompletedTask;
    }

    public string Combine(params string[] paths) => Path.Combine(paths);
    /// <summary>
    /// A fixed temporary folder path.
    /// </summary>
    public string GetTempPath() => "/tmp";

    /// <summary>
    /// Every read goes through here, so a missing file always throws FileNotFoundException with its
    /// path.
    /// </summary>
    private byte[] Read(string path) =>
        Files.TryGetValue(path, out byte[]? bytes) ? bytes : throw new FileNotFoundException("Not found.", path);
}
