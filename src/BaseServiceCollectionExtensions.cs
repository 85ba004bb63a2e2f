/*
 * Registers the base service's cache, database context and business services for dependency
 * injection. RegisterBaseServiceComponents, RegisterSequenceServiceComponents and
 * RegisterCalendarServiceComponents each call RegisterBaseServiceDatabaseComponents and then add
 * their own scoped services, so each entry point gets a BaseServiceDbContext. The database setup
 * picks one of two registrations at startup. When a default setting with a connection string
 * exists, each context may switch to the connection string of the current HTTP request's
 * application. Otherwise one connection string from configuration feeds a context pool. In both
 * cases a DbType of "Postgres" or "PostgresDatabase" selects Npgsql and anything else selects SQL
 * Server.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.DB.Configs;
using GALREVAN.BaseService.Business.CalendarEvent;
using GALREVAN.BaseService.Business.Organization;
using GALREVAN.BaseService.Business.ResCustomerGroup;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Cache.Integrations;
using GALREVAN.Framework.Configuration;

namespace GALREVAN.BaseService.Business
{
    public static class BaseServiceCollectionExtensions
    {
        /// <summary>
        /// Services and repositories are scoped, so each request gets its own instances alongside
        /// that request's BaseServiceDbContext.
        /// </summary>
        public static IServiceCollection RegisterBaseServiceComponents(this IServiceCollection services, IConfiguration configuration)
        {
            services.RegisterCacheComponents(configuration);

            services.RegisterBaseServiceDatabaseComponents(configuration);
            services.AddScoped<IOrganizationService, OrganizationService>();
            services.AddScoped<Organization.IOrganizationRepository, OrganizationRepository>();
           
            services.AddScoped<IResCustomerGroupService, ResCustomerGroupService>();
            services.AddScoped<ResCustomerGroup.IResCustomerGroupRepository, ResCustomerGroup.ResCustomerGroupRepository>();

            return services;
        }
        /// <summary>
        /// Adds a BaseServiceDbContext whose connection string and provider come from
        /// configuration: built per scope when the connection is chosen per request, else pooled
        /// with a pool size of 1024.
        /// </summary>
        public static IServiceCollection RegisterBaseServiceDatabaseComponents(this IServiceCollection services, IConfiguration configuration)
        {
            // Turns on Npgsql's legacy DateTime handling for the whole process; AppContext
            // switches are read when Npgsql first needs them, so this runs before any context is
            // built.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            // Registering the cache here also gives it to RegisterSequenceServiceComponents and
            // RegisterCalendarServiceComponents, which do not go through
            // RegisterBaseServiceComponents.
            services.RegisterCacheComponents(configuration);

            //--Using config from default setting --//
            var defaultBaseServiceDbSetting = configuration.GetDefaultSetting<BaseServiceDBSettings>();
            // A missing default setting or a blank connection string sends registration to the
            // pooled branch below.
            if (defaultBaseServiceDbSetting != null && !string.IsNullOrWhiteSpace(defaultBaseServiceDbSetting.ConnectionString))
            {
                // With AddDbContext the options lambda runs for each new context, so the
                // connection string can differ from one request to the next.
                services.AddDbContext<BaseServiceDbContext>((serviceProvider, optionsBuilder) =>
                {
                    //Default connection string
                    string? connectionString = defaultBaseServiceDbSetting.ConnectionString;
                    //Connection string overriding by application setting
                    var httpContextAccessor = serviceProvider.GetService<IHttpContextAccessor>();
                    // GetService returns null when IHttpContextAccessor is not registered; that
                    // case keeps the default connection string, as do no current request
                    // (HttpContext null) and no application id.
                    if (httpContextAccessor is not null)
                    {
                        var request = httpContextAccessor.HttpContext?.Request;
                        if (request is not null)
                        {
                            var applicationId = request.GetApplicationId();
                            if(applicationId != null)
                            {
                                // The application id's string form names the per-application
                                // setting; when that setting is absent or its connection string is
                                // blank, the shared "DbSettings" section is tried instead.
                                var applicationSetting = configuration.GetSetting<BaseServiceDBSettings>(applicationId.ToString());
                                if((applicationSetting == null || string.IsNullOrWhiteSpace(applicationSetting.ConnectionString)))
                                {
                                    applicationSetting = configuration.GetSection("DbSettings").Get<BaseServiceDBSettings>();
                                }
                                // Only when both lookups produce nothing does the default
                                // connection string stay.
                                if (applicationSetting is not null)
                                {
                                    connectionString = applicationSetting.ConnectionString;
                                }
                            }
                        }
                    }
                    //Choose the database type that switches up the options
                    if (defaultBaseServiceDbSetting.DbType == "PostgresDatabase" || defaultBaseServiceDbSetting.DbType == "Postgres")
                    {
                        // The provider follows the default setting's DbType even when the
                        // connection string came from an application setting, and each provider's
                        // migrations are taken from the assembly named here.
                        optionsBuilder.UseNpgsql(connectionString, b => b.MigrationsAssembly("GALREVAN.BaseService.Db.PostgreSql"));
                    }
                    else
                    {
                        optionsBuilder.UseSqlServer(connectionString, b => b.MigrationsAssembly("GALREVAN.BaseService.DB"));
                    }
                });
            }
            else
            {
                // Settings come from the "BaseServiceDBSettings" section, or from "DbSettings"
                // when that section is missing or has a blank connection string.
                var defaultDBSettings = configuration.GetSection("BaseServiceDBSettings").Get<BaseServiceDBSettings>();
                if (defaultDBSettings == null || string.IsNullOrWhiteSpace(defaultDBSettings.ConnectionString))
                {
                    defaultDBSettings = configuration.GetSection("DbSettings").Get<BaseServiceDBSettings>();
                }
                // Pooled contexts share options that are built once, so this branch uses the
                // connection string read at registration and never looks at the request.
                services.AddDbContextPool<BaseServiceDbContext>((serviceProvider, optionsBuilder) =>
                {
                    //Choose the database type that switches up the options
                    if (defaultDBSettings.DbType == "PostgresDatabase" || defaultDBSettings.DbType == "Postgres")
                    {
                        optionsBuilder.UseNpgsql(defaultDBSettings.ConnectionString, b => b.MigrationsAssembly("GALREVAN.BaseService.Db.PostgreSql"));
                    }
                    else
                    {
                        // No migrations assembly is named here, so EF Core uses the assembly that
                        // holds BaseServiceDbContext.
                        optionsBuilder.UseSqlServer(defaultDBSettings.ConnectionString);
                    }
                }, 1024);
            }

            return services;
        }

        /// <summary>
        /// Registers only what sequences need: the database context, with its cache, and a scoped
        /// ISequenceService.
        /// </summary>
        public static IServiceCollection RegisterSequenceServiceComponents(this IServiceCollection services, IConfiguration configuration)
        {
            services.RegisterBaseServiceDatabaseComponents(configuration);
            services.AddScoped<Sequence.ISequenceService, Sequence.SequenceService>();
            return services;
        }

        /// <summary>
        /// Same pattern for the calendar: the database context plus ICalendarService, implemented
        /// by SqlCalendarService.
        /// </summary>
        public static IServiceCollection RegisterCalendarServiceComponents(this IServiceCollection services, IConfiguration configuration)
        {
            services.RegisterBaseServiceDatabaseComponents(configuration);
            services.AddScoped<ICalendarService, SqlCalendarService>();
            return services;
        }
    }
}
