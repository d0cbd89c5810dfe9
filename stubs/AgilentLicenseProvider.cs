// Stand-in for the AgilentLicenseProvider assembly, which no registry serves. It holds only the
// one method that Tracer calls, and writes to System.Diagnostics.Trace.
using System.Diagnostics;
using System.Globalization;

namespace Keysight.Ccl.Licensing.Api.Full
{
    public static class AgilentLicenseProvider
    {
        /// <summary>
        /// Formats the message with its arguments and writes it to the trace, its level as the category.
        /// </summary>
        public static void InstrumentationWrite(int level, string format, params object[] args)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args), level.ToString(CultureInfo.InvariantCulture));
        }
    }
}
