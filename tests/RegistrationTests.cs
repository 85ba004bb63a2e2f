/*
 * Checks how the database registration chooses the connection string and provider for
 * BaseServiceDbContext from configuration, and that a host registering the base, sequence and
 * calendar components gets working services. Register builds a provider from an in-memory
 * configuration together with an HTTP context accessor. ContextFor plays one request by setting
 * the accessor's context with an ApplicationId header, then resolves the context in a new scope
 * and reads back its connection string and provider name. The last test checks the validation
 * attributes on BaseCategoryViewModel.
 */
using System.ComponentModel.DataAnnotations;
using GALREVAN.BaseService.Apis.Models;
using GALREVAN.BaseService.Business;
using GALREVAN.BaseService.Business.CalendarEvent;
using GALREVAN.BaseService.Business.Organization;
using GALREVAN.BaseService.Business.ResCustomerGroup;
using GALREVAN.BaseService.DB;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GALREVAN.BaseService.Tests
{
    public class RegistrationTests
    {
        /// <summary>
        /// These are the provider names that Database.ProviderName reports for PostgreSQL and SQL
        /// Server.
        /// </summary>
        private const string Npgsql = "Npgsql.EntityFrameworkCore.PostgreSQL";
        private const string SqlServer = "Microsoft.EntityFrameworkCore.SqlServer";

        private static IServiceProvider Register(Dictionary<string, string?> settings)
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
            return new ServiceCollection().AddHttpContextAccessor().RegisterBaseServiceDatabaseComponents(configuration).BuildServiceProvider();
        }

        /// <summary>
        /// The connection string and provider of the context that a request of applicationId gets;
        /// null stands for work outside a request.
        /// </summary>
        private static (string?, string?) ContextFor(IServiceProvider provider, Guid? applicationId)
        {
            var httpContext = new DefaultHttpContext();
            httpContext.Request.Headers["ApplicationId"] = applicationId.ToString();
            // With no application id the accessor's context is cleared, so the database context is
            // resolved as if outside any request.
            provider.GetRequiredService<IHttpContextAccessor>().HttpContext = applicationId == null ? null : httpContext;
            // A new scope for each call makes the context be built again for the header just set,
            // rather than reused from an earlier call.
            using var scope = provider.CreateScope();
            var database = scope.ServiceProvider.GetRequiredService<BaseServiceDbContext>().Database;
            return (database.GetConnectionString(), database.ProviderName);
        }

        [Fact]
        public void EachRequestGetsItsApplicationsConnection()
        {
            var withOwnSetting = Guid.NewGuid();
            var provider = Register(new()
            {
                ["Default:ConnectionString"] = "Host=default",
                ["Default:DbType"] = "Postgres",
                [$"{withOwnSetting}:ConnectionString"] = "Host=own",
                ["DbSettings:ConnectionString"] = "Host=shared",
            });

            // An application with a section named by its id gets that connection, any other
            // application falls back to DbSettings, and work outside a request gets Default. All
            // three use PostgreSQL, although only Default names a DbType.
            Assert.Equal(("Host=own", Npgsql), ContextFor(provider, withOwnSetting));
            Assert.Equal(("Host=shared", Npgsql), ContextFor(provider, Guid.NewGuid()));
            Assert.Equal(("Host=default", Npgsql), ContextFor(provider, null));
            // Repeating the first call after the others shows that earlier choices do not stick to
            // the provider.
            Assert.Equal(("Host=own", Npgsql), ContextFor(provider, withOwnSetting));
        }

        [Fact]
        public void WithoutADefaultTheSectionsAreTriedInTurn()
        {
            var module = Register(new()
            {
                ["BaseServiceDBSettings:ConnectionString"] = "Host=module",
                ["BaseServiceDBSettings:DbType"] = "PostgresDatabase",
                ["DbSettings:ConnectionString"] = "Server=shared",
            });
            var shared = Register(new() { ["DbSettings:ConnectionString"] = "Server=shared", ["DbSettings:DbType"] = "SqlServer" });
            var defaultSqlServer = Register(new() { ["Default:ConnectionString"] = "Server=default", ["Default:DbType"] = "SqlServer" });

            // With no Default section, BaseServiceDBSettings is taken ahead of DbSettings, and the
            // DbType value PostgresDatabase also selects PostgreSQL.
            Assert.Equal(("Host=module", Npgsql), ContextFor(module, null));
            var (sharedConnection, sharedProvider) = ContextFor(shared, null);
            // With only Default present, a request from an application that has no section of its
            // own still gets the Default connection.
            var (defaultConnection, defaultProvider) = ContextFor(defaultSqlServer, Guid.NewGuid());
            // For SQL Server the connection string is rebuilt, so Server=shared reads back as Data
            // Source=shared followed by further settings.
            Assert.StartsWith("Data Source=shared;", sharedConnection);
            Assert.StartsWith("Data Source=default;", defaultConnection);
            Assert.Equal((SqlServer, SqlServer), (sharedProvider, defaultProvider));
        }

        [Fact]
        public async Task AHostRegisteringAllThreeGetsWorkingServices()
        {
            var provider = TestHost.Build(BaseServiceCollectionExtensions.RegisterBaseServiceComponents,
                BaseServiceCollectionExtensions.RegisterSequenceServiceComponents, BaseServiceCollectionExtensions.RegisterCalendarServiceComponents);
            var app = Guid.NewGuid();

            var organization = await provider.Call<IOrganizationService, Entities.Organization>(s => s.SaveAsync(app, app, new Entities.Organization { Code = "HQ", Name = "Head office" }));
            var group = await provider.Call<IResCustomerGroupService, Entities.ResCustomerGroup>(s => s.SaveAsync(app, new Entities.ResCustomerGroup { Name = "Retail" }, app));
            // Only the stored sequence matters here, so the call's result is taken as object and
            // dropped.
            await provider.Call<Business.Sequence.ISequenceService, object?>(async s => await s.SaveAsync(app, new Entities.Sequence { Code = "INV", Name = "Invoices", NumberNext = 1, NumberIncrement = 1 }));
            var calendarEvent = await provider.Call<ICalendarService, Entities.CalendarEvent>(s => s.Save(new Entities.CalendarEvent { ApplicationId = app, Title = "Kick-off" }));

            Assert.Equal("Head office", (await provider.Call<IOrganizationService, Entities.Organization>(s => s.GetAsync(app, organization.Id))).Name);
            Assert.Equal("Retail", (await provider.Call<IResCustomerGroupService, Entities.ResCustomerGroup>(s => s.GetAsync(app, group.Id))).Name);
            // The first number drawn from a sequence whose NumberNext is 1 comes back as the
            // string "1".
            Assert.Equal("1", (await provider.Call<Business.Sequence.ISequenceService, NextSequenceModel?>(s => s.GetNextSequenceByCode(app, "INV")))!.Value);
            Assert.Equal("Kick-off", (await provider.Call<ICalendarService, Entities.CalendarEvent>(s => s.Get(app, calendarEvent.Id))).Title);
        }

        [Fact]
        public void CategoryValidationReportsRequiredAndMaxLengthFields()
        {
            var model = new BaseCategoryViewModel { Name = new string('n', 256), Type = new string('t', 21), DisplayName = "", Detail = "", Description = "", MetadataContentObjs = new() };
            var results = new List<ValidationResult>();

            // Passing true validates every property, so maximum lengths are checked as well as
            // required fields.
            Assert.False(Validator.TryValidateObject(model, new ValidationContext(model), results, true));
            // Alias is left unset and fails as required, while the 256-character Name and the
            // 21-character Type exceed their maximum lengths. The empty strings raise no error.
            Assert.Equal(new[] { "Alias", "Name", "Type" }, results.SelectMany(x => x.MemberNames).OrderBy(x => x));
        }
    }
}
