// Holds one shared instance per type, registered and fetched by the type argument.
namespace Valdetra.Common.Services
{
    using System;
    using System.Collections.Concurrent;

    public static class ServiceFactory
    {
        private static readonly ConcurrentDictionary<Type, object> services = new ConcurrentDictionary<Type, object>();

        public static void Register<T>(T instance)
        {
            services[typeof(T)] = instance;
        }

        public static T Get<T>() where T : class
        {
            services.TryGetValue(typeof(T), out object instance);
            return instance as T;
        }
    }
}
