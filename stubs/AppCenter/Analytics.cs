// Stand-in for the App Center SDK: the analytics service, named only when it is started.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
