/*
 * Keeps a stack of EventHandler callbacks and runs them when the AppDomain unloads or the process
 * exits. The static constructor builds one shared instance, and that instance subscribes its
 * unload method to both events. AddHandler pushes handlers under a shared lock. unload walks the
 * stack under the same lock, so the newest handler runs first.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails
{
    class ModuleUninitializer : Stack
    {
        static object SyncLock;
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool acquired = false;
            RuntimeHelpers.PrepareConstrainedRegions();

            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(SyncLock, ref acquired);

                // Prepares the handler ahead of time so it can run inside the constrained region
                // that unload sets up.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {

                // Leave the lock only if Enter actually took it. Enter sets acquired even when it
                // is interrupted.
                if (acquired) Monitor.Exit(SyncLock);

            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // SyncLock is assigned before the instance is created, so it is set before AddHandler
            // or unload can lock on it.
            SyncLock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical] //will delegate to a critical method
        private ModuleUninitializer()

        {
            EventHandler handler = unload;

            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [SecurityCritical]
        [PrePrepareMethod]
        private void unload(Object sender, EventArgs e)
        {
            bool acquired = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(SyncLock, ref acquired);

                foreach (EventHandler handler in this)
                {
                    handler.Invoke(sender, e);
                }
            }
            finally
            {
                if (acquired) Monitor.Exit(SyncLock);
            }
        }
    }



}
