/*
 * Wraps one process-wide Unity container that is created on first use. RegisterType binds with
 * ContainerControlledLifetimeManager, so each resolved type is a single shared instance. Get
 * resolves from that same container.
 */
using Microsoft.Practices.Unity;

namespace Syvolio.Privelix.RestClients
{
    public class UnityContainer
    {
        private static Microsoft.Practices.Unity.UnityContainer _self;
        public static Microsoft.Practices.Unity.UnityContainer Current
        {
            get
            {
                // The container is created lazily on the first read of Current, so registration
                // and resolution share it.
                if (_self == null)
                {
                    _self = new Microsoft.Practices.Unity.UnityContainer();
                }

                return _self;
            }
        }

        public static void RegisterType<TFrom, TTo>()
        {
            Current.RegisterType(typeof(TFrom), typeof(TTo), new ContainerControlledLifetimeManager());
        }


        public static T Get<T>()
        {
            return Current.Resolve<T>();
        }

    }
}
