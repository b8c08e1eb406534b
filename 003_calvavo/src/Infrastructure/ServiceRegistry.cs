using System;
using System.Collections.Concurrent;
using System.Linq;
using ZalraNia.Contract;

namespace ZalraNia.Infrastructure
{
    /// <summary>
    /// The hosted services of the server, looked up by type. There is one registry per server process:
    /// every instance (the one of <see cref="LanguageServerHost"/> and the one of Factory) shares the same services.
    /// </summary>
    internal class ServiceRegistry : IServiceRegistry
    {
        /// <summary>
        /// Static, so every ServiceRegistry instance reads and writes the same map.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, IHostedService> services = new ConcurrentDictionary<Type, IHostedService>();

        public void RegisterService(IHostedService service)
        {
            // A second instance of the same concrete type replaces the first.
            services[service.GetType()] = service;
        }

        public T GetService<T>() where T : class
        {
            if (services.TryGetValue(typeof(T), out IHostedService service))
            {
                return service as T;
            }
            // For an interface or base type, the first registered service assignable to T is
            // returned, in the dictionary's unspecified order. Returns null when none matches.
            return services.Values.OfType<T>().FirstOrDefault();
        }
    }

    /// <summary>
    /// The language server process, through which the services reach each other.
    /// </summary>
    internal class LanguageServerHost
    {
        public static LanguageServerHost Instance { get; } = new LanguageServerHost();

        public IServiceRegistry ServiceRegistry { get; } = new ServiceRegistry();
    }
}
