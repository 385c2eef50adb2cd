/*
 * One test a job, run as the example host runs it: through the module's registration, its
 * transformers, patchers and writers, over the in-memory PIM, asserting on the PIM's state.
 */
using System.Globalization;
using System.Linq;
using inRiver.Remoting.Objects;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.Logging;
using Prinerio.Storefront.Connector.Settings;
using Xunit;

namespace Prinerio.Storefront.Connector.InriverPmc.Tests
{
    public class JobTests
    {
        private const string Products = @"[
            { recordId: 'P1', variations: [ { distinctProductVariantId: 'P1-S' }, { distinctProductVariantId: 'P1-M' } ],
              defaultProductProperties: [ { keyName: 'Name', propertyType: 'Text', value: 'Shoe' }, { keyName: 'Weight', propertyType: 'Decimal', value: 0.9 } ] },
            { recordId: 'P2', variations: [ { distinctProductVariantId: 'P2-U' } ],
              defaultProductProperties: [ { keyName: 'Name', propertyType: 'Text', value: 'Jacket' }, { keyName: 'Weight', propertyType: 'Integer', value: 5 } ] } ]";

        private static readonly MemoryAppender ProgressLog = new MemoryAppender();

        static JobTests()
        {
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(StorefrontLoggerFactory).Assembly), ProgressLog);
        }

        [Fact]
        public void Registration_ReadsTheSettingsFromTheConfigFile()
        {
            using (var pim = new Pim())
            {
                var settings = pim.Container.GetInstance<IInriverPmcConfiguration>();
                Assert.Equal(new[] { "importer", "not-checked", "example" }, new[] { settings.Username, settings.Password, settings.Environment });
                Assert.StartsWith(pim.Folder, settings.Url);
                Assert.Equal(2, pim.Container.GetInstance<IPipelineSettings>().PagingSize);
                var pmc = pim.Container.GetInstance<IPmcConfiguration>();
                Assert.Equal("ProductItemLinkType", pmc.ProductItemLinkEntityType.Id);
                Assert.Equal("ProductKitResource", pmc.ProductKitResourceLinkType.Id);
            }
        }

        [Fact]
        public void Products_AreImportedWithTheirItemsAndLinks()
        {
            using (var pim = new Pim())
            {
                Assert.Equal(2, pim.Run("products", Products));

                var shoe = pim.Get("Product", "P1");
                Assert.Equal("Shoe", ((LocaleString)pim.Data(shoe, "Name"))[CultureInfo.GetCultureInfo("en")]);
                Assert.Equal(0.9m, pim.Data(shoe, "Weight"));
                Assert.Equal(new[] { "P1-M", "P1-S" }, pim.Targets(shoe, "ProductItem"));
                Assert.All(shoe.OutboundLinks, link => Assert.Equal("ProductItemLinkType", link.LinkEntity.EntityType.Id));
                Assert.Equal(0.9m, pim.Data(pim.Get("Item", "P1-M"), "Weight"));
                // An Integer value is not copied onto a decimal property.
                Assert.Equal(0m, pim.Data(pim.Get("Product", "P2"), "Weight"));
            }
        }

        [Fact]
        public void Products_ASecondRunWritesOnlyWhatChanged()
        {
            using (var pim = new Pim())
            {
                pim.Run("products", Products);
                pim.Run("products", Products.Replace("0.9", "1.1").Replace("P1-M", "P1-L"));

                var shoe = pim.Get("Product", "P1");
                Assert.Equal(1.1m, pim.Data(shoe, "Weight"));
                Assert.Equal(2, shoe.Version);
                Assert.Equal(new[] { "P1-L", "P1-S" }, pim.Targets(shoe, "ProductItem"));
                Assert.Equal(1, pim.Get("Product", "P2").Version);
                Assert.Equal(1, pim.Get("Item", "P2-U").Version);
            }
        }

        [Fact]
        public void CvlValue_IsAddedThroughAddCvlValue_AndTranslatedUnderTheSameKey()
        {
            using (var pim = new Pim())
            {
                pim.Run("products", "[ { recordId: 'P1', defaultProductProperties: [ { keyName: 'Color', propertyType: 'Text', value: 'Rödblå' } ] } ]");
                pim.Run("products", "[ { recordId: 'P1', defaultProductProperties: [ { keyName: 'Color', propertyType: 'Text', value: 'Violett' } ] } ]", "sv");

                Assert.Equal("Rodbla", pim.Data(pim.Get("Product", "P1"), "Color"));
                var value = (LocaleString)pim.Manager.ModelService.GetCVLValuesForCVL("Color", true).Single(x => x.Key == "Rodbla").Value;
                Assert.Equal(new[] { "Rödblå", "Violett" }, new[] { value[CultureInfo.GetCultureInfo("en")], value[CultureInfo.GetCultureInfo("sv")] });
                Assert.Equal(2, pim.Manager.ModelService.GetCVLValuesForCVL("Color", true).Count);
            }
        }

        [Fact]
        public void EntitiesAndLinks_AreWritten_AndOwnedLinksNoLongerWantedAreRemoved()
        {
            using (var pim = new Pim())
            {
                pim.Run("entities-and-links", "[ { recordId: 'P4', variations: [ { distinctProductVariantId: 'A' }, { distinctProductVariantId: 'B' } ] } ]");
                pim.Run("entities-and-links", "[ { recordId: 'P4', variations: [ { distinctProductVariantId: 'A' }, { distinctProductVariantId: 'C' } ] } ]");

                Assert.Equal(new[] { "A", "C" }, pim.Targets(pim.Get("Product", "P4"), "ProductItem"));
                Assert.NotNull(pim.Get("Item", "B"));
            }
        }

        [Fact]
        public void DeleteProducts_RemovesTheProductAndItsItems_AndSkipsUnknownProducts()
        {
            using (var pim = new Pim())
            {
                pim.Run("products", Products);

                Assert.Equal(1, pim.Run("delete-products", "[ { recordId: 'P1' }, { recordId: 'unknown' } ]"));

                Assert.Null(pim.Get("Product", "P1"));
                Assert.Equal(new[] { "P2-U" }, pim.All("Item").Select(x => pim.Data(x, "UniqueId")));
                Assert.NotNull(pim.Get("Product", "P2"));
            }
        }

        [Fact]
        public void Kits_LinkProductsAndItemsThroughGroupEntities_AndFollowAMovedRecord()
        {
            using (var pim = new Pim())
            {
                pim.Run("products", Products);
                pim.Run("kits", "[ { recordId: 'K1', productKitGroups: [ { groupName: 'Shoes', recordIds: [ 'P1' ] }, { groupName: 'Extras', recordIds: [ 'P2-U' ] } ] } ]");
                var productLink = pim.Get("ProductKit", "K1").OutboundLinks.Single(x => x.LinkType.Id == "ProductKitProduct");

                pim.Run("kits", "[ { recordId: 'K1', productKitGroups: [ { groupName: 'Shoes', recordIds: [ 'P1', 'P2-U' ] } ] } ]");

                var links = pim.Get("ProductKit", "K1").OutboundLinks;
                Assert.Equal(productLink.Id, links.Single(x => x.LinkType.Id == "ProductKitProduct").Id);
                var groups = pim.Manager.DataService.GetEntities(links.Select(x => x.LinkEntity.Id).ToList(), LoadLevel.DataOnly);
                Assert.Equal(new[] { "Shoes", "Shoes" }, groups.Select(x => pim.Data(x, "GroupName")));
                Assert.Equal(new[] { "P2-U" }, pim.Targets(pim.Get("ProductKit", "K1"), "ProductKitItem"));
            }
        }

        [Theory]
        [InlineData("product-media", "Product", "P1", "ProductResource")]
        [InlineData("item-media", "Item", "P1-S", "ItemResource")]
        [InlineData("kit-media", "ProductKit", "K1", "ProductKitResource")]
        public void Media_IsStoredAsAFileOfAResourceLinkedToItsEntity(string job, string entityType, string code, string linkType)
        {
            using (var pim = new Pim())
            {
                pim.Run("products", Products);
                pim.Run("kits", "[ { recordId: 'K1', productKitGroups: [ { groupName: 'Shoes', recordIds: [ 'P1' ] } ] } ]");

                pim.Run(job, $"[ {{ recordId: '{code}', media: [ {{ url: '{pim.MediaFile("front.jpg", "front view")}' }} ] }} ]");

                var resourceId = pim.Get(entityType, code).OutboundLinks.Single(x => x.LinkType.Id == linkType).Target.Id;
                var resource = pim.Manager.DataService.GetEntities(new[] { resourceId }.ToList(), LoadLevel.DataOnly).Single();
                Assert.Equal("image/jpeg", pim.Data(resource, "MimeType"));
                Assert.Equal("front view", System.Text.Encoding.UTF8.GetString(pim.Manager.UtilityService.GetFile((int)pim.Data(resource, "FileId"))));
            }
        }

        [Theory]
        [InlineData(inRiver.Remoting.Log.LogLevel.Warning, "WARN")]
        [InlineData(inRiver.Remoting.Log.LogLevel.Verbose, "DEBUG")]
        public void Log_MessageReachesTheProgressLogAtItsLevel(inRiver.Remoting.Log.LogLevel level, string progressLevel)
        {
            using (var pim = new Pim())
            {
                pim.Run("log", $"{{ level: '{level}', message: '{pim.Folder}' }}");

                Assert.Equal(progressLevel, ProgressLog.GetEvents().Single(x => x.RenderedMessage == pim.Folder).Level.Name);
            }
        }
    }
}
