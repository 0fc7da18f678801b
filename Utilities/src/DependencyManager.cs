/*
 * The kiosk's service locator. A dependency is registered under its type either as an instance or
 * as a delegate that runs at every Resolve; a later registration of the same type replaces the
 * earlier one. Resolve gives null (the type's default) for a type nothing was registered under.
 * DependenciesOfType looks at what each registration gives at run time, so a module registered
 * under its interface is still found by any other type it implements, and an object registered
 * under several types is returned once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities
{
    public static class DependencyManager
    {
        private static readonly object Locker = new object();

        /// <summary>
        /// Registrations in the order they were first made; a value is the instance or the
        /// delegate that makes it.
        /// </summary>
        private static readonly List<KeyValuePair<Type, Func<object>>> Dependencies = new List<KeyValuePair<Type, Func<object>>>();

        public static void RegisterDependency<T>(T instance)
        {
            Register(typeof(T), () => instance);
        }

        public static void RegisterDependency<T>(Func<T> factory)
        {
            Register(typeof(T), () => factory());
        }

        public static T Resolve<T>()
        {
            Func<object> dependency;
            lock (Locker)
            {
                dependency = Dependencies.FirstOrDefault(o => o.Key == typeof(T)).Value;
            }
            return dependency == null ? default(T) : (T)dependency();
        }

        public static IEnumerable<T> DependenciesOfType<T>()
        {
            Func<object>[] dependencies;
            lock (Locker)
            {
                dependencies = Dependencies.Select(o => o.Value).ToArray();
            }
            var result = new List<T>();
            foreach (var dependency in dependencies)
            {
                var value = dependency();
                if (value is T && !result.Any(o => ReferenceEquals(o, value)))
                {
                    result.Add((T)value);
                }
            }
            return result;
        }

        private static void Register(Type type, Func<object> dependency)
        {
            lock (Locker)
            {
                var index = Dependencies.FindIndex(o => o.Key == type);
                var item = new KeyValuePair<Type, Func<object>>(type, dependency);
                if (index < 0)
                {
                    Dependencies.Add(item);
                }
                else
                {
                    Dependencies[index] = item;
                }
            }
        }
    }
}
