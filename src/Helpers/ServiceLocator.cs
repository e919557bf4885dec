using System;
using System.Collections.Generic;

namespace RadiologyMeasurements.Helpers
{
    /// <summary>
    /// One shared instance per service type; registering a type again replaces its instance.
    /// </summary>
    public class ServiceLocator
    {
        public static ServiceLocator Instance { get; } = new ServiceLocator();

        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void Register<T>(T service)
        {
            services[typeof(T)] = service;
        }

        public T Get<T>()
        {
            return (T)services[typeof(T)];
        }
    }
}
