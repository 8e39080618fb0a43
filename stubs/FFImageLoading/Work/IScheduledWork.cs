// Stand-in for the Xamarin.FFImageLoading package: IScheduledWork, a started image load.
namespace FFImageLoading.Work
{
    public partial interface IScheduledWork
    {
        bool IsCancelled { get; }

        bool IsCompleted { get; }

        void Cancel();
    }
}
