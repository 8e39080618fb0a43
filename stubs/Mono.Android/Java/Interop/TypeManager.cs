// Stand-in for the Android host (Mono.Android): Java.Interop.TypeManager, maps Java class names to managed types.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Java.Interop
{
    public static partial class TypeManager
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, Converter<string, Type>> _packages = new Dictionary<string, Converter<string, Type>>();
        private static readonly HashSet<Assembly> _registeredAssemblies = new HashSet<Assembly>();

        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            lock (_lock)
            {
                for (var i = 0; i < packages.Length; i++)
                    _packages[packages[i]] = lookups[i];
            }
        }

        /// <summary>
        /// Entries read "java/Name:Managed.Name"; a nested class's "/" on the managed side becomes
        /// "+", the form Type.GetType reads.
        /// </summary>
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            foreach (var mapping in mappings)
            {
                if (mapping.StartsWith(javaType + ":", StringComparison.Ordinal))
                    return mapping.Substring(javaType.Length + 1).Replace('/', '+');
            }
            return null;
        }

        /// <summary>
        /// Binding assemblies register their packages through their generated __TypeRegistrations,
        /// which the runtime calls once for every loaded assembly that has one.
        /// </summary>
        internal static Type GetJavaToManagedType(string javaClass)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                lock (_lock)
                {
                    if (!_registeredAssemblies.Add(assembly))
                        continue;
                }
                assembly.GetType("Java.Interop.__TypeRegistrations", false)
                        ?.GetMethod("RegisterPackages", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, null);
            }
            var slash = javaClass.LastIndexOf('/');
            Converter<string, Type> lookup = null;
            lock (_lock)
            {
                if (slash > 0)
                    _packages.TryGetValue(javaClass.Substring(0, slash), out lookup);
            }
            return lookup?.Invoke(javaClass);
        }
    }
}
