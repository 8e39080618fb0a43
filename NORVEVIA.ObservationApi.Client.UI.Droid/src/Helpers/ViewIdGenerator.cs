/*
 * Hands out view ids from a shared counter that starts at 1, retrying with compare-and-set when
 * another thread moved the counter first.
 */
using Java.Util.Concurrent.Atomic;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;

public static class ViewIdGenerator
{
    private static readonly AtomicInteger NextGeneratedId = new AtomicInteger(1);

    /// <summary>
    /// Generates a unique Android view Id
    /// </summary>
    public static int GenerateViewId()
    {
        int result;
        int newValue;
        do
        {
            result = NextGeneratedId.Get();
            newValue = result + 1;
            // Example: a read of 0x00FFFFFF returns that value and resets the counter to 1.
            if (newValue > 0x00FFFFFF)
                newValue = 1; // Roll over to 1, not 0.

        } while (!NextGeneratedId.CompareAndSet(result, newValue));

        return result;
    }
}
