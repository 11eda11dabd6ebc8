// Stand-in for the Akavache library: a cache kept as one file per key, holding the value as
// Json.NET text with its type name and creation time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// Serves as BlobCache.Secure as well, but writes every value as plain Json.NET text in its
    /// file, unlike Akavache's secure cache, which encrypts what it stores.
    /// </summary>
    internal sealed class FileBlobCache : ISecureBlobCache
    {
        private static readonly object Gate = new object();
        private readonly string folder;

        public FileBlobCache(string folder)
        {
            this.folder = folder;
        }

        private sealed class Entry
        {
            public string Type { get; set; }
            public DateTimeOffset Created { get; set; }
            public string Value { get; set; }
        }

        public IObservable<Unit> InsertObject<T>(string key, T value)
        {
            return Run(() =>
            {
                Directory.CreateDirectory(folder);
                var entry = new Entry { Type = typeof(T).FullName, Created = DateTimeOffset.Now, Value = JsonConvert.SerializeObject(value) };
                File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(entry));
                return Unit.Default;
            });
        }

        public IObservable<T> GetObject<T>(string key)
        {
            return Run(() =>
            {
                var entry = Read(PathOf(key)) ?? throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
                return JsonConvert.DeserializeObject<T>(entry.Value);
            });
        }

        public IObservable<T> GetAndFetchLatest<T>(string key, Func<Task<T>> fetchFunc, Func<DateTimeOffset, bool> fetchPredicate)
        {
            return Observable.Create<T>(observer =>
            {
                Entry cached;
                lock (Gate)
                {
                    cached = Read(PathOf(key));
                }
                if (cached != null)
                {
                    observer.OnNext(JsonConvert.DeserializeObject<T>(cached.Value));
                }
                if (cached == null || fetchPredicate(cached.Created))
                {
                    _ = FetchAsync(observer, key, fetchFunc);
                }
                else
                {
                    observer.OnCompleted();
                }
                return Disposable.Empty;
            });
        }

        private async Task FetchAsync<T>(IObserver<T> observer, string key, Func<Task<T>> fetchFunc)
        {
            T value;
            try
            {
                value = await fetchFunc();
            }
            catch (Exception e)
            {
                // A failed fetch ends the sequence with its error; the cached entry stays as it was.
                observer.OnError(e);
                return;
            }
            _ = InsertObject(key, value);
            observer.OnNext(value);
            observer.OnCompleted();
        }

        public IObservable<IEnumerable<T>> GetAllObjects<T>()
        {
            return Run(() => Entries<T>().Select(p => JsonConvert.DeserializeObject<T>(p.Entry.Value)).ToList().AsEnumerable());
        }

        public IObservable<Unit> Invalidate(string key)
        {
            return Run(() =>
            {
                File.Delete(PathOf(key));
                return Unit.Default;
            });
        }

        public IObservable<Unit> InvalidateObject<T>(string key)
        {
            return Run(() =>
            {
                var path = PathOf(key);
                if (Read(path)?.Type == typeof(T).FullName)
                {
                    File.Delete(path);
                }
                return Unit.Default;
            });
        }

        public IObservable<Unit> InvalidateAllObjects<T>()
        {
            return Run(() =>
            {
                foreach (var p in Entries<T>().ToList())
                {
                    File.Delete(p.Path);
                }
                return Unit.Default;
            });
        }

        public IObservable<Unit> InvalidateAll()
        {
            return Run(() =>
            {
                foreach (var path in Files())
                {
                    File.Delete(path);
                }
                return Unit.Default;
            });
        }

        /// <summary>
        /// Does the work now, under the lock, and hands back an observable that replays its result.
        /// </summary>
        private static IObservable<T> Run<T>(Func<T> work)
        {
            try
            {
                lock (Gate)
                {
                    return Observable.Return(work());
                }
            }
            catch (Exception e)
            {
                return Observable.Throw<T>(e);
            }
        }

        private string PathOf(string key)
        {
            return Path.Combine(folder, Uri.EscapeDataString(key) + ".json");
        }

        private string[] Files()
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : new string[0];
        }

        private IEnumerable<(string Path, Entry Entry)> Entries<T>()
        {
            return Files().Select(path => (path, Read(path))).Where(p => p.Item2?.Type == typeof(T).FullName);
        }

        /// <summary>
        /// The entry in the file, or null when there is none.
        /// </summary>
        private static Entry Read(string path)
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path)) : null;
        }
    }
}
