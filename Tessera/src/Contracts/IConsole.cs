namespace Tessera.Contracts;

/// <summary>
/// Abstraction over the console for testability.
/// </summary>
public interface IConsole
{
    void Write(string value);
    void WriteLine(string value);
    void WriteLine();
    string? ReadLine();
    KeyPress ReadKey(bool intercept);
}
