/*
 * Builds one Microsoft.Extensions.DependencyInjection container on first use and hands out
 * services from it. Each registration is a singleton made by a parameterless constructor, so each
 * service is created once when first requested and then shared.
 */
using Logistik.Common.Clients;
using Logistik.Feature.ApplicationUpdater;
using Logistik.Feature.Erp;
using Logistik.Feature.License;
using Logistik.Feature.Settings;
using Logistik.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Logistik
{
    /// <summary>
    /// App-wide registry of the services; each one is created on first request and shared.
    /// </summary>
    public static class ServiceLocator
    {
        /// <summary>
        /// Lazy delays Build until the first GetService call. In its default thread-safe mode it
        /// builds only once, even if several first calls run at the same time.
        /// </summary>
        private static readonly Lazy<ServiceProvider> provider = new Lazy<ServiceProvider>(Build);

        private static ServiceProvider Build()
        {
            var services = new ServiceCollection();
            services.AddHttpClient();
            services.AddSingleton(_ => new ApiClient());
            services.AddSingleton(_ => new SettingsService());
            services.AddSingleton(_ => new ErpService());
            services.AddSingleton(_ => new ArticleService());
            services.AddSingleton(_ => new LicenseService());
            services.AddSingleton(_ => new UpdateService());
            return services.BuildServiceProvider();
        }

        public static T GetService<T>()
        {
            // GetRequiredService throws for any type not registered in Build instead of returning
            // null.
            return provider.Value.GetRequiredService<T>();
        }
    }
}
