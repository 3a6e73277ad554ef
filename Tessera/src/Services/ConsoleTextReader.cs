using System.Text;
using Tessera.Contracts;

namespace Tessera.Services;

/// <summary>
/// A <see cref="TextReader"/> that reads from an <see cref="IConsole"/>.
/// </summary>
internal class ConsoleTextReader : TextReader
{
    public ConsoleTextReader(IConsole console) => _console = console;

    public override string? ReadLine() => _console.ReadLine();

    /// <summary>
    /// Reads lines until the console returns null and joins them with Environment.NewLine, leaving
    /// no trailing newline. Empty input yields an empty string.
    /// </summary>
    public override string ReadToEnd()
    {
        var sb = new StringBuilder();
        while (true)
        {
            string? line = _console.ReadLine();
            if (line is null) break;
            sb.AppendLine(line);
        }

        // Trim the final newline added by AppendLine.
        if (sb.Length > 0)
            sb.Length -= Environment.NewLine.Length;

        return sb.ToString();
    }

    private readonly IConsole _console;
}
