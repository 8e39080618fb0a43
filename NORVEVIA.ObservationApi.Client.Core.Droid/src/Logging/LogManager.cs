/*
 * Holds the process-wide log factory and current user name. It hands out loggers named after the
 * calling class, and each logger resolves against whichever factory is set when it first logs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public static class LogManager
    {
        private static ILogFactory _logFactory = NullLogFactory.Instance;

        public static ILogFactory LogFactory
        {
            get
            {
                return _logFactory;
            }
            set
            {
                // Assigning null restores the no-op factory, so LogFactory is never null.
                _logFactory = value ?? NullLogFactory.Instance;
            }
        }
        
        private static readonly object LockObject = new object();
        private static string _currentUser;

        public static string CurrentUser
        {
            get
            {
                lock (LockObject)
                {
                    return _currentUser;
                }
            }
            set
            {
                lock (LockObject)
                {
                    _currentUser = value;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger()
        {
            // Frame 1 is the caller of this method. NoInlining keeps this method as its own frame,
            // so that frame really is the caller.
            var declaringType = new System.Diagnostics.StackFrame(1, false).GetMethod().DeclaringType;
            var name = GetNameFromType(declaringType);

            // The proxy defers GetLogger, so a logger taken in a static field initializer still
            // uses a factory assigned later.
            return new LoggerProxy(() => LogFactory.GetLogger(name));
        }

        /// <summary>
        /// Generic types get a name built recursively from the definition and argument names, e.g.
        /// List&lt;int&gt; becomes "System.Collections.Generic.List`1&lt;System.Int32&gt;".
        /// </summary>
        private static string GetNameFromType(Type type)
        {
            string name;
            if (type.IsGenericType)
            {
                var baseTypeDef = type.GetGenericTypeDefinition();
                var args = type.GetGenericArguments().Select(GetNameFromType);
                name = string.Format("{0}<{1}>", baseTypeDef.FullName, string.Join(", ", args));
            }
            else
            {
                name = type.FullName;
            }
            return name;
        }
    }
}
