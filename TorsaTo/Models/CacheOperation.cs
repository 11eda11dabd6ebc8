/*
 * Kinds of cache operation held in CachedObject.Operation: create, update, delete, info.
 */
namespace TorsaTo.Models
{
    public enum CacheOperation
    {
        Create = 0,
        Update = 1,
        Delete = 2,
        Info = 3
    }
}
