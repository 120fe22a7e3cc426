using System;
using System.Collections.Generic;

namespace Telratro.Utils
{
    /// <summary>
    /// Holds the application's services, registered at start under their contract type and an
    /// optional name.
    /// </summary>
    public class ServiceLocator
    {
        private static readonly ServiceLocator _instance = new ServiceLocator();

        private readonly Dictionary<Tuple<Type, string>, object> _services = new Dictionary<Tuple<Type, string>, object>();
        private readonly object _syncLock = new object();

        /// <summary>
        /// The shared instance.
        /// </summary>
        public static ServiceLocator Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Registers <paramref name="service"/> as the implementation of <typeparamref name="T"/>
        /// under <paramref name="name"/>, replacing any earlier registration.
        /// </summary>
        public void Register<T>(T service, string name = null)
        {
            lock (_syncLock)
            {
                _services[Tuple.Create(typeof(T), name)] = service;
            }
        }

        /// <summary>
        /// Removes the registration of <typeparamref name="T"/> under <paramref name="name"/>.
        /// </summary>
        public void Unregister<T>(string name = null)
        {
            lock (_syncLock)
            {
                _services.Remove(Tuple.Create(typeof(T), name));
            }
        }

        /// <summary>
        /// Returns the service registered for <typeparamref name="T"/> under
        /// <paramref name="name"/>, or default(T) when none is registered (as
        /// <see cref="IServiceProvider.GetService"/> returns null).
        /// </summary>
        public T GetService<T>(string name = null)
        {
            lock (_syncLock)
            {
                object service;
                return _services.TryGetValue(Tuple.Create(typeof(T), name), out service) ? (T)service : default(T);
            }
        }
    }
}
