// Stand-in for the Akavache library: the cache calls the app makes. Each runs at once and its
// observable replays the result (or the error) to whoever subscribes or awaits it.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<Unit> InsertObject<T>(string key, T value);

        /// <summary>
        /// The stored value; a missing key ends in KeyNotFoundException.
        /// </summary>
        IObservable<T> GetObject<T>(string key);

        /// <summary>
        /// Emits the cached value (if any), then, when nothing is cached or fetchPredicate(created) is true,
        /// the fetched value, which is stored. A failed fetch only ends the sequence.
        /// </summary>
        IObservable<T> GetAndFetchLatest<T>(string key, Func<Task<T>> fetchFunc, Func<DateTimeOffset, bool> fetchPredicate);

        IObservable<IEnumerable<T>> GetAllObjects<T>();

        IObservable<Unit> Invalidate(string key);

        IObservable<Unit> InvalidateObject<T>(string key);

        IObservable<Unit> InvalidateAllObjects<T>();

        IObservable<Unit> InvalidateAll();
    }

    public interface ISecureBlobCache : IBlobCache
    {
    }
}
