/*
 * The rules, branches and error paths that the jobs rest on: change detection, field names, CVL
 * keys, and the module's exceptions where its code throws them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Example;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.InriverPmc.Catalog;
using Prinerio.Storefront.Connector.InriverPmc.Configuration;
using Prinerio.Storefront.Connector.InriverPmc.Extensions;
using Prinerio.Storefront.Connector.InriverPmc.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Naming;
using inRiver.Remoting;
using Xunit;

namespace Prinerio.Storefront.Connector.InriverPmc.Tests
{
    public class RuleTests
    {
        private static readonly CultureInfo English = CultureInfo.GetCultureInfo("en");

        [Fact]
        public void ChangeResolver_ReturnsOnlyChangedFields_AndRefusesUnsavedEntities()
        {
            using (var pim = new Pim())
            {
                var mapper = pim.Container.GetInstance<IEntityMapper>();
                var pmc = pim.Container.GetInstance<IPmcConfiguration>();
                var resolver = new DefaultEntityChangeResolver();
                Assert.Throws<ArgumentException>(() => resolver.GetChangedFields(mapper.Map<Item>(Entity.CreateEntity(pmc.ItemEntityType), English)).ToList());

                pim.Run("products", "[ { recordId: 'P1', defaultProductProperties: [ { keyName: 'Name', propertyType: 'Text', value: 'Shoe' } ] } ]");
                var product = mapper.Map<Product>(pim.Get("Product", "P1"), English);
                product.Flush();
                Assert.Empty(resolver.GetChangedFields(product));
                product.Name = "Boot";
                product.Flush();
                Assert.Equal(new[] { "ProductName" }, resolver.GetChangedFields(product).Select(x => x.FieldType.Id));
            }
        }

        [Fact]
        public void FieldNameResolver_PrefixesTheEntityTypeId()
        {
            var resolver = new DefaultFieldNameResolver();
            var product = new EntityType { Id = "Product" };
            Assert.Equal("ProductName", resolver.GetFieldName(product, "Name"));
            Assert.Equal("ProductUniqueId", resolver.GetUniqueFieldNameForEntityType(product));
        }

        [Fact]
        public void CvlManager_DerivesAsciiKeys_ReusesValuesByText_AndRefusesUnknownCulturesAndCvls()
        {
            using (var pim = new Pim())
            {
                var cvlManager = pim.Container.GetInstance<ICvlManager>();
                Assert.Equal("CremeBrulee5", cvlManager.Add("Color", "Crème brûlée, 5!", "Crème brûlée", English));
                Assert.Equal("Red", cvlManager.Add("Color", "Scarlet", "RED", English));
                Assert.Throws<InvalidCultureException>(() => cvlManager.Add("Color", "Rot", "Rot", CultureInfo.GetCultureInfo("de")));
                Assert.Throws<ArgumentException>(() => cvlManager.Add("Size", "S", "Small", English));
                Assert.Equal(new[] { "CremeBrulee5", "Red" }, pim.Manager.ModelService.GetCVLValuesForCVL("Color", true).Select(x => x.Key).OrderBy(x => x));
            }
        }

        [Fact]
        public void SetField_ThrowsFieldNotFoundForAFieldTheEntityTypeLacks()
        {
            var item = Entity.CreateEntity(new EntityType { Id = "Item", FieldTypes = { new FieldType { Id = "ItemName" } } });
            Assert.Throws<FieldNotFoundException>(() => item.SetField("ProductName", "Shoe"));
        }

        [Fact]
        public void EntitiesAndLinksWriter_ThrowsLinkTypeNotFoundForALinkTypeTheModelLacks()
        {
            using (var pim = new Pim())
            {
                var mapper = pim.Container.GetInstance<IEntityMapper>();
                var pmc = pim.Container.GetInstance<IPmcConfiguration>();
                var entitiesAndLinks = new EntitiesAndLinks();
                var item = entitiesAndLinks.AddEntity(mapper.Map<Item>(Entity.CreateEntity(pmc.ItemEntityType), English));
                var product = entitiesAndLinks.AddEntity(mapper.Map<Product>(Entity.CreateEntity(pmc.ProductEntityType), English));
                entitiesAndLinks.AddLink(item, product);
                var writer = pim.Container.GetInstance<EntitiesAndLinksWriter<string>>();

                Assert.Throws<LinkTypeNotFoundException>(() => writer.Write(new ImportContext(), new[] { TransformedItem.Create("x", entitiesAndLinks) }, new RuntimeProfilingItem()).ToList());
            }
        }

        [Fact]
        public void Kits_ThrowLinkNotCreatedForAnUnknownRecord_AndInvalidModelForAGroupTypeWithoutGroupName()
        {
            using (var pim = new Pim())
            {
                const string kit = "[ { recordId: 'K1', productKitGroups: [ { groupName: 'Shoes', recordIds: [ 'P1' ] } ] } ]";
                Assert.Throws<LinkNotCreatedException>(() => pim.Run("kits", kit));

                pim.Run("products", "[ { recordId: 'P1' } ]");
                pim.Container.Configure(c => c.For<IPmcConfiguration>().Use<GrouplessPmcConfiguration>());
                Assert.Throws<InvalidModelException>(() => pim.Run("kits", kit));
            }
        }

        [Fact]
        public void Media_UnchangedContentIsNotUploadedAgain_ChangedContentReplacesTheFile_FailedDownloadKeepsIt_AndDroppedMediaIsRemoved()
        {
            using (var pim = new Pim())
            {
                pim.Run("products", "[ { recordId: 'P1' } ]");
                var media = $"[ {{ recordId: 'P1', media: [ {{ url: '{pim.MediaFile("front.png", "v1")}' }} ] }} ]";
                pim.Run("product-media", media);
                var resource = pim.All("Resource").Single();

                pim.Run("product-media", media);
                Assert.Equal(resource.Version, pim.All("Resource").Single().Version);

                pim.MediaFile("front.png", "v2");
                pim.Run("product-media", media);
                var oldFileId = (int)pim.Data(resource, "FileId");
                var newFileId = (int)pim.Data(pim.All("Resource").Single(), "FileId");
                Assert.NotEqual(oldFileId, newFileId);
                Assert.Null(pim.Manager.UtilityService.GetFile(oldFileId));

                File.Delete(new Uri(pim.MediaFile("front.png", "v2")).LocalPath);
                pim.Run("product-media", media);
                Assert.Equal(newFileId, (int)pim.Data(pim.All("Resource").Single(), "FileId"));

                pim.Run("product-media", "[ { recordId: 'P1', media: [] } ]");
                Assert.Empty(pim.All("Resource"));
                Assert.Empty(pim.Get("Product", "P1").OutboundLinks);
            }
        }

        private class GrouplessPmcConfiguration : PmcConfiguration
        {
            public GrouplessPmcConfiguration(IinRiverManager inRiverManager) : base(inRiverManager)
            {
            }

            public override EntityType ProductKitGroupEntityType => GetEntityType("ProductItemLinkType");
        }
    }
}
