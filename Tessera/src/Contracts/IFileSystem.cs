/*
 * Declares the filesystem operations the program relies on: existence checks, text and byte reads
 * and writes, deletion, moves, path joining and locating the temporary directory.
 */
namespace Tessera.Contracts;

/// <summary>
/// Abstraction over the filesystem for testability.
/// </summary>
public interface IFileSystem
{
    bool Exists(string path);
    Task<string> ReadAllTextAsync(string path);
    Task<byte[]> ReadAllBytesAsync(string path);
    Task WriteAllTextAsync(string path, string content);
    Task WriteAllBytesAsync(string path, byte[] bytes);
    Task DeleteAsync(string path);
    Task MoveAsync(string source, string destination, bool overwrite);
    string Combine(params string[] paths);
    string GetTempPath();
}
