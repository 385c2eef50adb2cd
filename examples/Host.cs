/*
 * The host's part, as a storefront import-pipeline host plays it: it builds the container from the
 * module's ProjectDependencyRegistration and its own services, then runs a job by resolving the
 * module's transformer, patchers and writer and pulling the items through them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using inRiver.Remoting.Extension;
using inRiver.Remoting.Log;
using Prinerio.Storefront.Connector;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Catalog;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc;
using Prinerio.Storefront.Connector.InriverPmc.Catalog;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using StructureMap;

namespace Example
{
    public static class Host
    {
        /// <summary>
        /// The module's registration writes into the same ConfigurationExpression twice: once
        /// directly as the global container and once wrapped as the module container. The host's
        /// own services are added after it. Under StructureMap, a later Use for the same interface
        /// becomes the default, so for any interface both sides register, the host's choice wins.
        /// </summary>
        public static IContainer CreateContainer(System.Configuration.Configuration configuration, string mediaFolder)
        {
            var registration = new ProjectDependencyRegistration();
            return new Container(c =>
            {
                registration.RegisterDependenciesInGlobalContainer(c);
                registration.RegisterDependenciesInModuleContainer(new RegistrationContext(c));
                c.For<System.Configuration.Configuration>().Use(configuration);
                // The lambda runs when the interface is resolved, not when the container is built.
                // A config file without a storefront section, or one whose section does not
                // implement IStorefrontConfiguration, therefore throws
                // ConfigurationErrorsException at the first resolution.
                c.For<IStorefrontConfiguration>().Use(x => new StorefrontConfigurationManager<IStorefrontConfiguration>(configuration).Section);
                // IStorefrontConfiguration extends both IPipelineSettings and
                // ILanguageInformation, so both of these are forwarded to the same configuration
                // section rather than registered separately.
                c.For<IPipelineSettings>().Use(x => x.GetInstance<IStorefrontConfiguration>());
                c.For<ILanguageInformation>().Use(x => x.GetInstance<IStorefrontConfiguration>());
                c.For<IStorefrontLoggerFactory>().Use<StorefrontLoggerFactory>();
                // One resolver type serves products, variations and kits, so every code the module
                // resolves equals the record id it was given.
                c.For<IProductCodeResolver>().Use<RecordIdCodeResolver>();
                c.For<IVariationCodeResolver>().Use<RecordIdCodeResolver>();
                c.For<IProductKitCodeResolver>().Use<RecordIdCodeResolver>();
                c.For<IContentIdentifierHasher>().Use<Sha256ContentIdentifierHasher>();
                c.For<IMediaDownloader>().Use<FileMediaDownloader>();
                // This instance is built here, which creates the folder at once, and the same
                // object is handed out on every resolution.
                c.For<IMediaStorage>().Use(new FolderMediaStorage(mediaFolder));
            });
        }

        /// <summary>
        /// Runs one step and returns how many items its writer wrote.
        /// </summary>
        public static int Run(IContainer container, Step step)
        {
            // A step without a language falls back to the configured default. For example, with
            // defaultLanguage set to en, a step with no Language imports into en.
            var context = new ImportContext { Language = step.Language ?? container.GetInstance<ILanguageInformation>().DefaultLanguage };
            // Job names are matched exactly and case-sensitively, so "Products" falls through to
            // the error below.
            switch (step.Job)
            {
                case "products":
                    // This is the only job with patchers. They run in the order passed: the
                    // product patcher sees the transformer's output, and the item patcher sees the
                    // product patcher's output.
                    return Run(context, step.Input.ToObject<List<ProductDto>>(),
                        container.GetInstance<ProductTransformer<ProductDto, Product, Item>>(),
                        container.GetInstance<ProductWriter<ProductDto, Product, Item>>(),
                        container.GetInstance<ProductAutoMappingPatcher<ProductDto, Product, Item>>(),
                        container.GetInstance<ItemAutoMappingPatcher<ProductDto, Product, Item>>());
                case "entities-and-links":
                    return Run(context, step.Input.ToObject<List<ProductDto>>(),
                        container.GetInstance<ProductEntitiesAndLinksTransformer<ProductDto, Product, Item>>(),
                        container.GetInstance<EntitiesAndLinksWriter<ProductDto>>());
                case "delete-products":
                    return Run(context, step.Input.ToObject<List<ProductDeletionDto>>(),
                        container.GetInstance<ProductDeletionTransformer<ProductDeletionDto, Product, Item>>(),
                        container.GetInstance<ProductDeletionWriter<ProductDeletionDto, Product, Item>>());
                case "kits":
                    return Run(context, step.Input.ToObject<List<ProductKitDto>>(),
                        container.GetInstance<ProductKitTransformer<ProductKitDto, ProductKit>>(),
                        container.GetInstance<ProductKitWriter<ProductKitDto, ProductKit>>());
                case "product-media":
                    // The three media jobs read the same EntryMediaDto input and differ only in
                    // the entity the media is attached to: product, item or kit.
                    return Run(context, step.Input.ToObject<List<EntryMediaDto>>(),
                        container.GetInstance<ProductMediaTransformer<EntryMediaDto, Product, Resource>>(),
                        container.GetInstance<ProductMediaWriter<EntryMediaDto, Product, Resource>>());
                case "item-media":
                    return Run(context, step.Input.ToObject<List<EntryMediaDto>>(),
                        container.GetInstance<ItemMediaTransformer<EntryMediaDto, Item, Resource>>(),
                        container.GetInstance<ItemMediaWriter<EntryMediaDto, Item, Resource>>());
                case "kit-media":
                    return Run(context, step.Input.ToObject<List<EntryMediaDto>>(),
                        container.GetInstance<ProductKitMediaTransformer<EntryMediaDto, ProductKit, Resource>>(),
                        container.GetInstance<ProductKitMediaWriter<EntryMediaDto, ProductKit, Resource>>());
                case "log":
                    // Input must be an object with "level" and "message" properties, and level
                    // must convert to LogLevel. The job writes no items, so it reports 0.
                    container.GetInstance<IExtensionLog>().Log(step.Input["level"].ToObject<LogLevel>(), (string)step.Input["message"]);
                    return 0;
                default:
                    // A step with no Job also lands here, since a null string matches no case.
                    throw new ArgumentException($"Unknown job '{step.Job}'");
            }
        }

        /// <summary>
        /// One profiling item is shared by the transformer, every patcher and the writer. Each
        /// patcher wraps the sequence returned by the one before it, so the chain is assembled
        /// before any item is written.
        /// </summary>
        private static int Run<TSource, TTarget>(ImportContext context, IEnumerable<TSource> items, ITransformer<TSource, TTarget> transformer, IWriter<TSource, TTarget> writer, params IPatcher<TSource, TTarget>[] patchers)
        {
            var profilingItem = new RuntimeProfilingItem();
            var transformedItems = transformer.Transform(context, items, profilingItem);
            foreach (var patcher in patchers)
            {
                transformedItems = patcher.Patch(context, transformedItems, profilingItem);
            }
            // Count enumerates the writer's output, which drives any deferred work in the chain.
            // The returned number is what the writer yields, which need not equal the number of
            // input items.
            return writer.Write(context, transformedItems, profilingItem).Count();
        }
    }
}
