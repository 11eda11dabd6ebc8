using System;

namespace TorsaTo.Configuration
{
    /// <summary>
    /// Where the web service lives: ZENDEREX_API names its root, http://localhost:5080 when unset.
    /// </summary>
    public class Configuration : IConfiguration
    {
        public string ApiBaseDomain { get; } = Environment.GetEnvironmentVariable("ZENDEREX_API") ?? "http://localhost:5080";

        public string ApiBaseAddress => ApiBaseDomain + "/api";

        public string LoginMessage { get; } = string.Empty;

        public bool ShowLoginMessage { get; }
    }
}
