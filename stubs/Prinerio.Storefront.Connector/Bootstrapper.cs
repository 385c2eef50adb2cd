/*
 * Stand-in for the storefront connector framework's bootstrapper contract: the host calls a
 * module's registration once for its global container and once for the module's container.
 */
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    public interface IProjectDependencyRegistration
    {
        void RegisterDependenciesInGlobalContainer(ConfigurationExpression configuration);
        void RegisterDependenciesInModuleContainer(RegistrationContext context);
    }

    public class RegistrationContext
    {
        public RegistrationContext(ConfigurationExpression configurationExpression)
        {
            ConfigurationExpression = configurationExpression;
        }

        public ConfigurationExpression ConfigurationExpression { get; }
    }
}
