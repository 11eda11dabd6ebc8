using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using TorsaTo.Models;

namespace TorsaTo.Helpers
{
    public static class CacheHelper
    {
        /// <summary>
        /// True while offline changes wait in the queue for a sync.
        /// </summary>
        public static async Task<bool> IsDataCached()
        {
            var cachedObjects = await BlobCache.LocalMachine.GetAllObjects<CachedObject>().FirstOrDefaultAsync();
            return cachedObjects != null && cachedObjects.Any(c => !c.SyncResult);
        }
    }
}
