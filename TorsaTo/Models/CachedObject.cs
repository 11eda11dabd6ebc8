/*
 * Wraps any object with its id, its runtime Type, a URL, the CacheOperation applied to it and a
 * SyncResult flag.
 */
using System;

namespace TorsaTo.Models
{
    public class CachedObject
    {
        public Guid Oid { get; set; }
        public object Object { get; set; }
        public CacheOperation Operation { get; set; }
        public string Url { get; set; }
        public Type ObjectType { get; set; }
        public bool SyncResult { get; set; }
    }
}
