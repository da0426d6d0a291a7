/*
 * Entry point that passes the arguments to Updater.Run, whose result becomes the process exit
 * code.
 */
namespace BelraTor.Updater;

internal static class Program
{
    private static int Main(string[] args) => Updater.Run(args);
}
