/*
 * Registers the connector's services with StructureMap in two scopes: the log message builder in
 * the global container, and the PIM-facing services in a module container. In the module scope,
 * the configuration manager supplies the PIM settings, and these settings feed the factory that
 * opens the remote PIM connection. CvlManager and PmcConfiguration then receive that connection
 * through their constructors. Both methods are virtual, so a subclass can replace or extend the
 * registrations.
 */
using System;
using System.Linq.Expressions;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.InriverPmc.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Naming;
using inRiver.Remoting;
using StructureMap;

namespace Prinerio.Storefront.Connector.InriverPmc
{
    public class ProjectDependencyRegistration : IProjectDependencyRegistration
    {
        public virtual void RegisterDependenciesInGlobalContainer(ConfigurationExpression configuration)
        {
            // Registered as a singleton because the builder holds no state, so one instance serves
            // every caller.
            configuration.For<ILogMessageBuilder>().Singleton().Use<LogMessageBuilder>();
        }

        public virtual void RegisterDependenciesInModuleContainer(RegistrationContext context)
        {
            context.ConfigurationExpression.For<ExtendedStorefrontConfigurationManager>().Use<ExtendedStorefrontConfigurationManager>();
            // The settings object is not registered directly; it is obtained by resolving the
            // configuration manager and asking it for its PIM section.
            context.ConfigurationExpression.For<IInriverPmcConfiguration>().Use(c => c.GetInstance<ExtendedStorefrontConfigurationManager>().GetInriverPmcConfiguration());
            // A named factory lambda opens the connection using the url, username, password and
            // environment read from the resolved PIM settings.
            context.ConfigurationExpression.For<IinRiverManager>().Use<RemoteManager>("RemoteManager factory", ctx =>
            {
                var inriverPmcConfigurationManager = ctx.GetInstance<IInriverPmcConfiguration>();
                return RemoteManager.CreateInstance(inriverPmcConfigurationManager.Url, inriverPmcConfigurationManager.Username, inriverPmcConfigurationManager.Password, inriverPmcConfigurationManager.Environment);
            });
            context.ConfigurationExpression.For<IFieldNameResolver>().Use<DefaultFieldNameResolver>();
            context.ConfigurationExpression.For<IEntityMapper>().Use<DefaultEntityMapper>();
            context.ConfigurationExpression.For<IEntityWriter>().Use<DefaultEntityWriter>();
            context.ConfigurationExpression.For<IEntityChangeResolver>().Use<DefaultEntityChangeResolver>();
            context.ConfigurationExpression.For<ICvlManager>().Use<CvlManager>();
            context.ConfigurationExpression.For<IPmcConfiguration>()
                   .Use<PmcConfiguration>();
            context.ConfigurationExpression.For<IEntityLoader>().Use<EntityLoader>();
            context.ConfigurationExpression.For<inRiver.Remoting.Extension.IExtensionLog>().Use<InRiverLoggingAdapter>();
        }
    }
}
