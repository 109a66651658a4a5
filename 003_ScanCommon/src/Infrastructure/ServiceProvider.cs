using System;

namespace Taltatec.Vanguard.Infrastructure
{
    /// <summary>
    /// Static locator over the dependency container of the running program.
    /// </summary>
    public static class ServiceProvider
    {
        private static IServiceProvider _container;

        public static void SetContainer(IServiceProvider container)
        {
            _container = container;
        }

        public static T GetService<T>()
        {
            return (T)_container.GetService(typeof(T));
        }
    }
}
