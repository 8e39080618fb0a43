// Stand-in for the Android host (Mono.Android): Java.Util.Concurrent.Atomic.AtomicInteger.
using System.Threading;
using Android.Runtime;

namespace Java.Util.Concurrent.Atomic
{
    [Register("java/util/concurrent/atomic/AtomicInteger", DoNotGenerateAcw = true)]
    public partial class AtomicInteger : Java.Lang.Object
    {
        private int value;

        public AtomicInteger()
        {
        }

        public AtomicInteger(int initialValue)
        {
            value = initialValue;
        }

        public int Get() => Volatile.Read(ref value);

        public void Set(int newValue) => Volatile.Write(ref value, newValue);

        public int GetAndSet(int newValue) => Interlocked.Exchange(ref value, newValue);

        public bool CompareAndSet(int expect, int update) => Interlocked.CompareExchange(ref value, update, expect) == expect;

        public int IncrementAndGet() => Interlocked.Increment(ref value);

        public int DecrementAndGet() => Interlocked.Decrement(ref value);

        public int GetAndIncrement() => Interlocked.Increment(ref value) - 1;

        public int GetAndDecrement() => Interlocked.Decrement(ref value) + 1;

        public int AddAndGet(int delta) => Interlocked.Add(ref value, delta);

        public int IntValue() => Get();

        public override string ToString() => Get().ToString();
    }
}
