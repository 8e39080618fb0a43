/*
 * Creates interface fakes through DispatchProxy. Each call is routed to Invoke, which answers from
 * a name-keyed dictionary that Of seeds and property setters update.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ObservationApi.Tests.Database
{
    /// <summary>
    /// An interface implementation that answers members by name from the given values (properties
    /// can also be set) and returns default for everything else.
    /// </summary>
    public class Fake : DispatchProxy
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static T Of<T>(params (string Member, object Value)[] values) where T : class
        {
            // DispatchProxy.Create returns an instance of a generated class that derives from
            // Fake, so casting through object reaches the dictionary.
            var fake = DispatchProxy.Create<T, Fake>();
            foreach (var (member, value) in values)
            {
                ((Fake)(object)fake)._values[member] = value;
            }

            return fake;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // Accessors lose their four-character prefix, so get_PersonalDirectory and
            // set_PersonalDirectory share the key PersonalDirectory. Methods are keyed by name
            // alone, so overloads share one answer and their arguments are ignored.
            var name = method.Name.StartsWith("get_") || method.Name.StartsWith("set_") ? method.Name.Substring(4) : method.Name;
            if (method.Name.StartsWith("set_"))
            {
                _values[name] = args[0];
                return null;
            }

            if (_values.TryGetValue(name, out var value))
            {
                return value;
            }

            // Value-type returns get their zero value. Void and reference return types, including
            // Task, get null.
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
