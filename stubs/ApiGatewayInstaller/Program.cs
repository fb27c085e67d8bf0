// A plain stand-in for the real API Gateway installer, which is another program. The setup
// (002_GarvaZo) embeds it as its payload and starts it; it prints the arguments it was started
// with and exits 0.
using System;

namespace ApiGatewayInstaller
{
    /// <summary>
    /// The stand-in installer.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Prints the arguments, one a line, and exits 0.
        /// </summary>
        /// <param name="args">The arguments the setup started it with.</param>
        /// <returns>Always 0.</returns>
        private static int Main(string[] args)
        {
            Console.WriteLine(FormattableString.Invariant($"ApiGatewayInstaller stand-in started with {args.Length} argument(s):"));
            foreach (string argument in args)
            {
                Console.WriteLine(argument);
            }

            return 0;
        }
    }
}
