/*
 * Registers CacheManager and ActivityManager in the shared container with container-controlled
 * lifetimes, so every resolve returns the same instance, and then logs the start.
 */
using System.Collections.Generic;
using Autodesk.Bcg;
using Unity;
using Unity.Lifetime;

namespace Autodesk.C4R.PAC.Core.Application
{
    /// <summary>
    /// Registers the core's services, one instance each.
    /// </summary>
    public class PacApplication : IApplication
    {
        public void Start(IExecutionContext context, IDictionary<string, object> parameters)
        {
            context.Container.RegisterType<ICacheManager, CacheManager>(new ContainerControlledLifetimeManager());
            context.Container.RegisterType<IActivityManager, ActivityManager>(new ContainerControlledLifetimeManager());
            // The parameters must hold the "IsFedRampEnvironment" key, or the dictionary indexer
            // throws KeyNotFoundException and the start fails after both registrations have been
            // made.
            context.GetLogger().Info($"Started the PAC application, FedRAMP environment: {parameters["IsFedRampEnvironment"]}.");
        }
    }
}
