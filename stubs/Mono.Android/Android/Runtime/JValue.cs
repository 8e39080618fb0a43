// Stand-in for the Android host (Mono.Android): JValue, one JNI call argument or result (a number or an object handle).
using System;

namespace Android.Runtime
{
    /// <summary>
    /// Blittable, so generated code can stackalloc it. The read properties exist for the managed
    /// stand-ins of Java classes that receive the arguments.
    /// </summary>
    public struct JValue
    {
        private readonly long _value;

        public JValue(bool value)
        {
            _value = value ? 1 : 0;
        }

        public JValue(int value)
        {
            _value = value;
        }

        public JValue(long value)
        {
            _value = value;
        }

        public JValue(IntPtr value)
        {
            _value = (long)value;
        }

        public JValue(IJavaObject value)
        {
            _value = value == null ? 0 : (long)value.Handle;
        }

        public bool Boolean => _value != 0;

        public int Int32 => (int)_value;

        public long Int64 => _value;

        public IntPtr Handle => (IntPtr)_value;
    }
}
