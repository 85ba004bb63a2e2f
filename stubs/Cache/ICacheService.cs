// Stand-in for the GALREVAN.Framework cache library, which cannot be had here: the two members this
// module calls, backed by Microsoft.Extensions.Caching.Memory.
using System.Collections.Concurrent;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GALREVAN.Framework.Cache
{
    public interface ICacheService
    {
        /// <summary>
        /// Returns the value cached under key, else runs factory and caches what it gives; a null
        /// result is not cached.
        /// </summary>
        Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory);

        /// <summary>
        /// Removes the entry stored under exactly this key; a key that ends in "*" removes every
        /// entry whose key starts with what comes before the "*".
        /// </summary>
        void Remove(string key);
    }

    public class MemoryCacheService : ICacheService
    {
        private readonly IMemoryCache _memoryCache;
        private readonly ConcurrentDictionary<string, byte> _keys = new();

        public MemoryCacheService(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache;
        }

        public async Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory)
        {
            if (_memoryCache.TryGetValue(key, out T? value))
            {
                return value!;
            }
            value = await factory();
            if (value != null)
            {
                _memoryCache.Set(key, value);
                _keys[key] = 0;
            }
            return value;
        }

        public void Remove(string key)
        {
            var keys = key.EndsWith('*') ? _keys.Keys.Where(k => k.StartsWith(key[..^1], StringComparison.Ordinal)).ToList() : new List<string> { key };
            foreach (var k in keys)
            {
                _memoryCache.Remove(k);
                _keys.TryRemove(k, out _);
            }
        }
    }
}

namespace GALREVAN.Framework.Cache.Integrations
{
    public static class CacheServiceCollectionExtensions
    {
        /// <summary>
        /// Registers one in-memory ICacheService; calling it again adds nothing.
        /// </summary>
        public static IServiceCollection RegisterCacheComponents(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddMemoryCache();
            services.TryAddSingleton<ICacheService, MemoryCacheService>();
            return services;
        }
    }
}
