namespace Tessera.Contracts;

/// <summary>
/// Handles one command, or routes it on, and returns the lines to print.
/// </summary>
public interface ICommandHandler
{
    Task<string[]?> HandleCommandAsync(string[] args);
}
