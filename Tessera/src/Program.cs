/*
 * Builds the console, file system, password reader, passphrase cache and asymmetric security
 * provider, and hands them to a MainService. It runs the service with the command-line arguments,
 * prints each returned output line, then exits with the result's exit code.
 */
using Braveto.Common.Security.Contracts;
using Braveto.Common.Security.Services;
using Tessera.Contracts;
using Tessera.Services;

namespace Tessera;

public class Program
{
    public static async Task Main(string[] args)
    {
        IConsole console = new ConsoleWrapper();
        var fs = new WinFS();
        IPasswordReader pwReader = new SecurePasswordReader(console);
        IPassphraseCache cache = new PassphraseCache(fs);
        IAsymmetricSecurityProvider securityProvider = new AsymmetricSecurityProvider();
        var service = new MainService(fs, pwReader, cache, securityProvider, console);

        ExecutionResult result = await service.RunAsync(args);

        foreach (string line in result.OutputLines)
        {
            console.WriteLine(line);
        }

        // Environment.Exit ends the process at once, so all output is written before it.
        Environment.Exit(result.ExitCode);
    }
}
