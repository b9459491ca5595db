using System;
using System.Collections.Generic;

namespace Evvanor.Common
{
    /// <summary>
    /// The service locator of the application: instances and types registered by the program's start,
    /// looked up by type and an optional key.
    /// </summary>
    public static class InstanceFactory
    {
        private static readonly object locker = new object();
        private static readonly Dictionary<Tuple<Type, string>, object> instances = new Dictionary<Tuple<Type, string>, object>();
        private static readonly Dictionary<Type, Type> types = new Dictionary<Type, Type>();

        /// <summary>
        /// Registers the object as the instance of T under the key (replaces an earlier one).
        /// </summary>
        public static void RegisterInstance<T>(T instance, string key = null)
        {
            lock (locker)
            {
                instances[Tuple.Create(typeof(T), key)] = instance;
            }
        }

        /// <summary>
        /// Registers the type created on the first request of TInterface; that instance is kept.
        /// </summary>
        public static void RegisterType<TInterface, TImplementation>() where TImplementation : TInterface
        {
            lock (locker)
            {
                types[typeof(TInterface)] = typeof(TImplementation);
                instances.Remove(Tuple.Create(typeof(TInterface), (string)null));
            }
        }

        public static bool HasRegistered<T>(string key = null)
        {
            lock (locker)
            {
                return instances.ContainsKey(Tuple.Create(typeof(T), key)) || (key == null && types.ContainsKey(typeof(T)));
            }
        }

        /// <summary>
        /// The instance of T registered under the key; the default of T when none is.
        /// </summary>
        public static T GetInstance<T>(string key = null)
        {
            lock (locker)
            {
                object instance;
                var id = Tuple.Create(typeof(T), key);
                if (instances.TryGetValue(id, out instance))
                {
                    return (T)instance;
                }

                Type type;
                if (key == null && types.TryGetValue(typeof(T), out type))
                {
                    instance = Activator.CreateInstance(type);
                    instances[id] = instance;
                    return (T)instance;
                }

                return default(T);
            }
        }
    }
}
