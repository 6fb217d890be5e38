/*
 * Keeps one process-wide stack of cleanup handlers and runs them when the current application
 * domain unloads or the process exits. The static constructor builds the shared lock and then the
 * single instance, whose constructor subscribes SingletonDomainUnload to both events. AddHandler
 * pushes handlers under that lock, and the unload handler walks the stack under the same lock, so
 * a registration and a run never interleave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Runtime.Versioning;

#pragma warning disable 0414, 1591

namespace CrtImplementationDetails
{
    internal class ModuleUninitializer : System.Collections.Stack
    {
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // Monitor.Enter sets lockTaken only once the lock is held, so the finally releases the
            // lock only in that case, even if Enter itself throws.
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the delegate ahead of time so it can be invoked inside the constrained
                // region during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(@lock);
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is created before the instance, so it exists by the time anyone can reach
            // the singleton and call AddHandler.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }


        private static object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        private ModuleUninitializer()
          : base()
        {
            EventHandler eventHandler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += eventHandler;
            AppDomain.CurrentDomain.ProcessExit += eventHandler;
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // A Stack enumerates last-in first-out, so handlers run in reverse order of
                // registration, and one that throws stops those below it from running.
                foreach (EventHandler eventHandler in this)
                    eventHandler(source, arguments);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(@lock);
            }
        }

    }
}
