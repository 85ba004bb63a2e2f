// Stand-in for the GALREVAN.Framework cache library, which cannot be had here: the two members this
// module calls, backed by Microsoft.Extensions.Caching.Memory.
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
        /// Removes the entry stored under exactly this key.
        /// </summary>
        void Remove(string key);
    }

    public class MemoryCacheService : ICacheService
    {
        private readonly IMemoryCache _memoryCache;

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
            }
            return value;
        }

        public void Remove(string key)
        {
            _memoryCache.Remove(key);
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
