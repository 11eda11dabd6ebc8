// Stand-in for the ModernHttpClient library: the platform's HTTP handler, here the managed one.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
