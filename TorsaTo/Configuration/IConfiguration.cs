/*
 * Read-only settings: the API base address and domain, a login message, and a flag for showing it.
 */
namespace TorsaTo.Configuration
{
    public interface IConfiguration
    {
        string ApiBaseAddress { get; }
        string ApiBaseDomain { get; }
        string LoginMessage { get; }
        bool ShowLoginMessage { get; }
    }
}
