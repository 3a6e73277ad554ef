/*
 * Implements the file system abstraction by calling the File, Directory and Path classes directly.
 * Delete and move run synchronously and return already completed tasks.
 */
using System.IO;
using Tessera.Contracts;

namespace Tessera.Services;

internal class WinFS : IFileSystem
{
    public bool Exists(string path)
        => File.Exists(path);
    public Task<string> ReadAllTextAsync(string path)
        => File.ReadAllTextAsync(path);

    public Task<byte[]> ReadAllBytesAsync(string path)
        => File.ReadAllBytesAsync(path);

    public async Task WriteAllTextAsync(string path, string content)
    {
        // The parent folder is created first, so a write into a folder that does not exist yet
        // still succeeds.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await File.WriteAllTextAsync(path, content).ConfigureAwait(false);
    }

    public async Task WriteAllBytesAsync(string path, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await File.WriteAllBytesAsync(path, bytes).ConfigureAwait(false);
    }

    public Task DeleteAsync(string path)
    {
        File.Delete(path);
        return Task.CompletedTask;
    }

    public Task MoveAsync(string source, string destination, bool overwrite)
    {
        // With overwrite true, an existing destination is replaced. The secure store's
        // temporary-file save depends on this.
        File.Move(source, destination, overwrite);
        return Task.CompletedTask;
    }


    public string Combine(params string[] paths)
        => Path.Combine(paths);

    public string GetTempPath() => Path.GetTempPath();
}
