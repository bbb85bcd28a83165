/*
 * Redirects Console.Out to an in-memory writer from construction until Dispose, so tests can
 * assert on what the code under test logged. Dispose restores the writer that was current when the
 * capture began, so nested captures must be disposed in reverse order. Console.Out is
 * process-wide, which is why the assembly runs tests one at a time.
 */
using System;
using System.IO;

namespace Infrastructure.Core.Tests
{
    /// <summary>
    /// Collects what is written to the console until disposed.
    /// </summary>
    public sealed class ConsoleCapture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the writer from before
        /// the redirect.
        /// </summary>
        private readonly TextWriter original = Console.Out;
        private readonly StringWriter writer = new StringWriter();

        public ConsoleCapture()
        {
            Console.SetOut(writer);
        }

        public string Text
        {
            get { return writer.ToString(); }
        }

        public void Dispose()
        {
            Console.SetOut(original);
        }
    }
}
