/*
 * Pairs a command's output lines with an exit code, which the two factories fix at 0 for success
 * and 1 for failure.
 */
namespace Tessera.Services;

public class ExecutionResult
{
    public static ExecutionResult Success(IReadOnlyList<string> outputLines) =>
        new(outputLines, 0);

    public static ExecutionResult Failure(IReadOnlyList<string> outputLines) =>
        new(outputLines, 1);

    public IReadOnlyList<string> OutputLines { get; }
    public int ExitCode { get; }

    private ExecutionResult(IReadOnlyList<string> outputLines, int exitCode)
    {
        OutputLines = outputLines;
        ExitCode = exitCode;
    }
}
