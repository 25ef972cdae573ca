/*
 * Provides the support types for loading a native module and shutting it down. ModuleLoadException
 * reports a load failure, and ModuleLoadExceptionHandlerException also carries a second exception
 * raised while the first was being handled, keeping it through serialization and in ToString.
 * ModuleUninitializer is a process-wide Stack of EventHandlers, created once by its static
 * constructor, which subscribes one callback to both DomainUnload and ProcessExit. AddHandler
 * pushes handlers under a shared lock, and the unload callback runs every stored handler under the
 * same lock, newest first.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace Native
{
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message)
        : base(message)
        {
        }

        public ModuleLoadException(string message, Exception innerException)
        : base(message, innerException)
        {
        }

        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {
        }

        /// <summary>
        /// Fixed message text available to callers that report a nested failure.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
        : base(message, innerException)
        {
            // The nested exception is kept apart from InnerException, which holds the primary
            // failure passed to the base constructor.
            this.NestedException = nestedException;
        }

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {
            // Reads back the value stored under the same "NestedException" key that GetObjectData
            // writes.
            this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }

        /// <summary>
        /// Placeholders: {0} the exception type, {1} the message, {2} the primary (inner)
        /// exception, {3} the nested exception.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n" +
            "--- Start of primary exception ---\n{2}\n" +
            "--- End of primary exception ---\n\n" +
            "--- Start of nested exception ---\n{3}\n" +
            "--- End of nested exception ---\n";

        public Exception NestedException
        {
            get
            {
                return nested;
            }
            set
            {
                nested = value;
            }
        }

        private Exception nested = null;

        public override string ToString()
        {
            // Missing exceptions become empty strings, so the format always receives four
            // arguments.
            string nestedString = NestedException != null ? NestedException.ToString() : String.Empty;
            string innerString = InnerException != null ? InnerException.ToString() : String.Empty;

            return String.Format(formatString, this.GetType(),
                        this.Message != null ? this.Message : String.Empty,
                        innerString != null ? innerString : String.Empty,
                        nestedString != null ? nestedString : String.Empty);
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", NestedException, typeof(System.Exception));
        }
    }

    internal class ModuleUninitializer : Stack
    {
        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // One delegate serves both events, so the handlers are run from whichever event is
            // raised.
            EventHandler callbackHandler = new EventHandler(SingletonDomainUnload);

            // This ensures that the _ModuleUninitializer singleton object is finalized at domain unload (or process exit).
            AppDomain.CurrentDomain.DomainUnload += callbackHandler;
            AppDomain.CurrentDomain.ProcessExit += callbackHandler;
        }

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // Monitor.Enter sets `lockTaken` only when it actually acquires the lock, so the
            // finally block releases the lock only if it was taken.
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(_lock, ref lockTaken);

                // Prepares the delegate in advance so it can be called from a constrained region
                // during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                // Stack order means handlers registered later run earlier at unload.
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lock);
                }
            }
        }

        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(_lock, ref lockTaken);

                // Enumerating a Stack goes from the top, so handlers run in reverse registration
                // order while the lock blocks concurrent AddHandler calls.
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is created before the instance, so it exists before any AddHandler call can
            // use it.
            _lock = new object();
            // Creating the singleton here subscribes to the unload events exactly once, on first
            // use of the type.
            _ModuleUninitializer = new ModuleUninitializer();
        }

        private static object _lock;
        internal static ModuleUninitializer _ModuleUninitializer;
    }
}
