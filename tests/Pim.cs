/*
 * Test host: a container set up as the example host sets it up, from the example's config file,
 * over a fresh in-memory PIM with the example's model, plus helpers to run a job and read the PIM.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Example;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using Newtonsoft.Json.Linq;
using StructureMap;

namespace Prinerio.Storefront.Connector.InriverPmc.Tests
{
    public sealed class Pim : IDisposable
    {
        public Pim()
        {
            Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "inriverpmc-tests", Guid.NewGuid().ToString("N"))).FullName;
            var model = Path.Combine(Folder, "model.xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model.xml"), model);
            var configPath = Path.Combine(Folder, "test.config");
            File.WriteAllText(configPath, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe.config")).Replace("url=\"model.xml\"", $"url=\"{model}\""));
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
            Container = Host.CreateContainer(configuration, Path.Combine(Folder, "staged"));
        }

        public string Folder { get; }

        public IContainer Container { get; }

        public IinRiverManager Manager => Container.GetInstance<IinRiverManager>();

        public int Run(string job, string input, string language = null)
        {
            return Host.Run(Container, new Step { Job = job, Language = language, Input = JToken.Parse(input) });
        }

        public List<Entity> All(string entityType)
        {
            return Manager.DataService.GetAllEntitiesForEntityType(entityType, LoadLevel.DataAndLinks);
        }

        public Entity Get(string entityType, string code)
        {
            return All(entityType).SingleOrDefault(x => (string)x.GetField(entityType + "UniqueId").Data == code);
        }

        public object Data(Entity entity, string field)
        {
            return entity.GetField(entity.EntityType.Id + field).Data;
        }

        /// <summary>
        /// The codes of the entities that the entity links to with the link type.
        /// </summary>
        public string[] Targets(Entity entity, string linkType)
        {
            var ids = entity.OutboundLinks.Where(x => x.LinkType.Id == linkType).Select(x => x.Target.Id).ToList();
            return Manager.DataService.GetEntities(ids, LoadLevel.DataOnly).Select(x => (string)Data(x, "UniqueId") ?? x.Id.ToString()).OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Writes a media file and returns its file:// URL.
        /// </summary>
        public string MediaFile(string name, string content)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, content);
            return new Uri(path).AbsoluteUri;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
