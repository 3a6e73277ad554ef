/*
 * Holds one key press: its character, console key and modifier keys.
 */
namespace Tessera.Contracts;

public record KeyPress(char KeyChar, ConsoleKey Key, ConsoleModifiers Modifiers);
