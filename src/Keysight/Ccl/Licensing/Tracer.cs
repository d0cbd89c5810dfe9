/*
 * Writes an entry trace at level 2 when constructed and a matching exit trace when disposed.
 * Wrapping a block in using therefore brackets it in the trace.
 */
using System;
using Keysight.Ccl.Licensing.Api.Full;

namespace Keysight.Ccl.Licensing
{
    // Using Keysight.Ccl.Licensing.AgilentLicenseProvider because that "dll" already has all the functionality 
    // for InstrumentationWrite that we need.
    internal class Tracer : IDisposable
    {
        private string msg;

        public Tracer(string format, params object[] args)
        {
            // Formatted once here and reused by ExitTrace.
            msg = string.Format(format, args);

            AgilentLicenseProvider.InstrumentationWrite(2, "Tracer: Entering {0}", msg);

        }

        private void ExitTrace()
        {
            AgilentLicenseProvider.InstrumentationWrite(2, "Tracer: Exiting {0}", msg);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose writes the exit trace, because no finalizer is declared
            // here.
            if (disposing)
            {

                ExitTrace();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
