// Stand-in for the Microsoft.AppCenter.Analytics package: Analytics, the usage reporting service (named when App Center starts).
namespace Microsoft.AppCenter.Analytics
{
    public partial class Analytics
    {
    }
}
