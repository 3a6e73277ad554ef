namespace Tessera.Commands;

/// <summary>
/// Refuses a command that lacks arguments, with its usage, for MainService to report.
/// </summary>
internal static class CommandArguments
{
    public static void Require(string[] args, int count, string usage)
    {
        if (args.Length < count)
            throw new InvalidOperationException($"Usage: tessera {usage}");
    }
}
