/*
 * Resolves one WebpageActionRequest from Unity and registers that same instance in both Unity and
 * the service collection. Callers on either side therefore share one object and the properties set
 * on it.
 */
using Microsoft.Extensions.DependencyInjection;
using CyveZo.Fuse2.UICommon.Interfaces;
using Unity;

namespace CyveZo.Fuse3.WebHost
{
    public static class WebpageActionRequestRegistration
    {
        public static IServiceCollection AddWebpageActionRequest(this IServiceCollection services, IUnityContainer container)
        {
            var webAction = container.Resolve<WebpageActionRequest>();
            container.RegisterInstance<IWebpageActionRequest>(webAction);
            services.AddSingleton<IWebpageActionRequest>(webAction);

            return services;
        }
    }
}
