/*
 * Forwards each IConsole call straight to System.Console, and turns the ConsoleKeyInfo from
 * ReadKey into a KeyPress holding its character, key and modifiers.
 */
using Tessera.Contracts;

namespace Tessera.Services;

public class ConsoleWrapper : IConsole
{
    public void Write(string value) => Console.Write(value);

    public void WriteLine(string value) => Console.WriteLine(value);

    public void WriteLine() => Console.WriteLine();

    public string? ReadLine() => Console.ReadLine();

    public KeyPress ReadKey(bool intercept)
    {
        ConsoleKeyInfo info = Console.ReadKey(intercept);
        return new KeyPress(info.KeyChar, info.Key, info.Modifiers);
    }
}
