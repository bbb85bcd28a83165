/*
 * Follows logging output to where it can be read. Console text goes through ConsoleCapture, and
 * Trace text goes to a TextWriterTraceListener that each test adds and removes in finally.
 * Prepared exceptions carry named objects into the trace. LoggingProxy wraps an ICalculator,
 * forwards each call to the real Calculator and logs the call with its arguments and result.
 * Calculator supplies the three cases the proxy must handle: a plain result, a thrown exception
 * and an out parameter.
 */
using System;
using System.Diagnostics;
using System.IO;
using Infrastructure.Core.Logging;
using Infrastructure.Core.Logging.Insights;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public interface ICalculator
    {
        int Add(int a, int b);
        int Fail();
        /// <summary>
        /// TryHalve gives the proxy an out argument to hand back: 8 yields half 4 and true.
        /// </summary>
        bool TryHalve(int number, out int half);
    }

    public class Calculator : ICalculator
    {
        public int Add(int a, int b)
        {
            return a + b;
        }

        public int Fail()
        {
            // Fail always throws, to drive the proxy's error path.
            throw new InvalidOperationException("no");
        }

        public bool TryHalve(int number, out int half)
        {
            half = number / 2;
            return number % 2 == 0;
        }
    }

    public class LoggingTests
    {
        [Fact]
        public void TrackerEventsReachTheSubmittersNamedInConfig()
        {
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            // The listener is global, so it is removed in finally to keep later tests from writing
            // into it.
            Trace.Listeners.Add(listener);
            try
            {
                using (var console = new ConsoleCapture())
                {
                    Tracker.Error("disk {0} is full", "C");

                    // Flushing pushes buffered trace text into the StringWriter before it is read.
                    Trace.Flush();
                    // The format argument is applied before output: "{0}" with "C" gives "disk C
                    // is full".
                    Assert.Contains("[Error][Tracker] - disk C is full", console.Text);
                    Assert.Contains("[exceptionless][Error][Tracker] disk C is full", trace.ToString());
                }
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void PreparedExceptionCarriesItsObjects()
        {
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            try
            {
                // PrepareException wraps the exception, AddObject attaches a named value and
                // Submit sends it, so the trace shows the type and message and then name=value.
                new ArgumentException("bad").PrepareException().AddObject("SqlCommand", "select 1").Submit();

                Trace.Flush();
                Assert.Contains("[System.ArgumentException] bad", trace.ToString());
                Assert.Contains("SqlCommand=select 1", trace.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void LoggingProxyLogsTimedCalls()
        {
            using (var console = new ConsoleCapture())
            {
                var calculator = LoggingProxy<ICalculator>.Create(new Calculator());

                Assert.Equal(5, calculator.Add(2, 3));
                // The expected pattern is a parenthesized timing, the interface-qualified method,
                // each argument as name=>value, and the result after "->".
                Assert.Matches(@"\[Info\]\[Tracker\] - \(.*\) Infrastructure\.Core\.Tests\.ICalculator\.Add  a=>2 b=>3 -> \d", console.Text);
            }
        }

        [Fact]
        public void LoggingProxyHandsBackOutArguments()
        {
            using (new ConsoleCapture())
            {
                int half;
                Assert.True(LoggingProxy<ICalculator>.Create(new Calculator()).TryHalve(8, out half));
                Assert.Equal(4, half);
            }
        }

        [Fact]
        public void LoggingProxyRethrowsTheOriginalExceptionAndStillLogs()
        {
            using (var console = new ConsoleCapture())
            {
                var calculator = LoggingProxy<ICalculator>.Create(new Calculator());

                // The caller gets the original exception type rather than a wrapper, and the call
                // is still logged.
                Assert.Throws<InvalidOperationException>(() => calculator.Fail());
                Assert.Contains("ICalculator.Fail", console.Text);
            }
        }

        [Fact]
        public void UnknownSubmitterNamesAreSkipped()
        {
            // An unknown name gives null instead of throwing, and names are matched without regard
            // to case.
            Assert.Null(SubmitterFactory.Create("carrier-pigeon"));
            Assert.IsType<ConsoleEventSubmitter>(SubmitterFactory.Create("CONSOLE"));
        }
    }
}
