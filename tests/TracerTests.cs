/*
 * Captures trace output in a string writer to check that a Tracer writes its formatted entering
 * line on construction and its exiting line only on disposal.
 */
using System.Diagnostics;
using System.IO;
using Keysight.Ccl.Licensing;
using Xunit;

namespace Security.Tests
{
    public class TracerTests
    {
        [Fact]
        public void WritesTheEnteringLineAtOnceAndTheExitingLineWhenDisposed()
        {
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try
            {
                using (new Tracer("checking {0}", "a.dll"))
                {
                    Assert.Contains("Tracer: Entering checking a.dll", output.ToString());
                    Assert.DoesNotContain("Exiting", output.ToString());
                }
                Assert.Contains("Tracer: Exiting checking a.dll", output.ToString());
            }
            finally
            {
                // The listener is removed even on failure, so trace output from other tests is not
                // captured here.
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
