/*
 * A component container that places its components under IDESite sites and falls back to an
 * outside provider for services it doesn't supply itself. Each IDESite forwards service requests
 * to the container, so a site lookup sees the container's own services first, then the provider's.
 * The public single-argument CreateSite gives a component a site under a fixed name.
 */
using System;
using System.ComponentModel;

namespace Dorlalix.P5.Forms.Core.PropertyGridWindow
{
    public class IDEContainer : System.ComponentModel.Container
    {
        private IServiceProvider serviceProvider;

        /// <summary>
        /// Designer's Container
        /// </summary>
        /// <param name="sp">IDesignServiceProvider</param>
        public IDEContainer(IServiceProvider sp)
        {
            serviceProvider = sp;
        }
        /// <summary>
        /// Provides service from ARSIDESERVICEPROVIDER if Container not return service 
        /// </summary>
        /// <param name="serviceType">Service Type</param>
        /// <returns>Requested Service or NULL</returns>
        protected override object GetService(System.Type serviceType)
        {
            // The container's own services are tried first; the outside provider is asked only on
            // a null result.
            object result = base.GetService(serviceType);

            if (result == null)
            {
                result = serviceProvider.GetService(serviceType);
            }
            return result;
        }

        /// <summary>
        /// Создает сайт Prx
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public ISite CreateSite(IComponent component)
        {
            return CreateSite(component, "UNKNOWN_SITE");
        }
        protected override ISite CreateSite(IComponent component, string name)
        {
            // The base site is not kept; the IDESite returned is the component's site.
            base.CreateSite(component, name);
            return new IDESite(component, this, name);
        }

        /// <summary>
        /// Сайт Prx
        /// </summary>
        public class IDESite : ISite, IServiceProvider
        {
            private IComponent component;
            private IDEContainer container;
            private string name = "";

            /// <summary>
            /// ARS IDE SITE
            /// </summary>
            /// <param name="sitedComponent">Component.</param>
            /// <param name="site">Site IDEContainer.</param>
            /// <param name="aName">Name Site.</param>
            public IDESite(IComponent sitedComponent, IDEContainer site, string aName)
            {
                component = sitedComponent;
                container = site;
                name = aName;
            }
            public IComponent Component
            {
                get
                {
                    return component;
                }
            }
            public IContainer Container
            {
                get
                {
                    return container;
                }
            }
            public bool DesignMode
            {
                get
                {
                    // These sites always report that they are not in design mode.
                    return false;
                }
            }
            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                }
            }

            /// <summary>
            /// Провайдил сервис из SITE
            /// </summary>
            /// <param name="serviceType">Type Service.</param>
            /// <returns>Service.</returns>
            public object GetService(System.Type serviceType)
            {
                // A nested class may call the container's protected GetService, so site lookups
                // follow the same two-step order.
                return container.GetService(serviceType);
            }
        }
    }
}
