using GALREVAN.BaseService.DB;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.BaseService.Tests
{
    /// <summary>
    /// Registers the module as a host does, on the PostgreSQL that the setting BaseServiceDBSettings
    /// names (scripts/with-postgres.sh sets it), and creates the schema from the model once.
    /// </summary>
    public static class TestHost
    {
        private static readonly object SchemaLock = new();
        private static bool _schemaCreated;

        public static ServiceProvider Build(params Func<IServiceCollection, IConfiguration, IServiceCollection>[] registrations)
        {
            var configuration = new ConfigurationBuilder().AddEnvironmentVariables().Build();
            var services = new ServiceCollection();
            foreach (var register in registrations)
            {
                register(services, configuration);
            }
            var provider = services.BuildServiceProvider();
            lock (SchemaLock)
            {
                if (!_schemaCreated)
                {
                    using var scope = provider.CreateScope();
                    scope.ServiceProvider.GetRequiredService<BaseServiceDbContext>().Database.EnsureCreated();
                    _schemaCreated = true;
                }
            }
            return provider;
        }

        /// <summary>
        /// Makes one call on a service resolved in a scope of its own, as one request would.
        /// </summary>
        public static async Task<T> Call<TService, T>(this IServiceProvider provider, Func<TService, Task<T>> call) where TService : notnull
        {
            using var scope = provider.CreateScope();
            return await call(scope.ServiceProvider.GetRequiredService<TService>());
        }
    }
}
