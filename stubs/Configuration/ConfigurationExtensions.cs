// Stand-in for the GALREVAN.Framework configuration and API utility libraries, which cannot be had
// here. Conventions: GetSetting<T>(name) binds the section called name; GetDefaultSetting<T>() binds
// the section "Default"; a request's application id is its "ApplicationId" header.
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace GALREVAN.Framework.Configuration
{
    public static class ConfigurationExtensions
    {
        public static T? GetSetting<T>(this IConfiguration configuration, string name)
        {
            return configuration.GetSection(name).Get<T>();
        }

        public static T? GetDefaultSetting<T>(this IConfiguration configuration)
        {
            return configuration.GetSetting<T>("Default");
        }
    }
}

namespace GALREVAN.Framework.ApiUtils.Utils
{
    public static class HttpRequestExtensions
    {
        /// <summary>
        /// The Guid in the "ApplicationId" header, or null when it is missing or not a Guid.
        /// </summary>
        public static Guid? GetApplicationId(this HttpRequest request)
        {
            return Guid.TryParse(request.Headers["ApplicationId"].ToString(), out var applicationId) ? applicationId : null;
        }
    }
}
