/*
 * Example host program: reads Example.exe.config, builds the container as the host would, runs
 * each step of a steps file (JSON) through the module and prints the PIM's state after each step.
 * The progress log goes to the console. Media paths in the steps file are relative to that file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using Prinerio.Storefront.Connector.Logging;
using StructureMap;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit code 2 means wrong usage and 0 means every step ran; an exception thrown by a
            // step ends the program.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Example.exe STEPS.json");
                return 2;
            }

            // Configures the log4net repository of the connector assembly, where ProgressLog
            // lives, so progress messages appear on the console.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(StorefrontLoggerFactory).Assembly));
            // The full path is taken before the current directory changes below; otherwise a
            // relative argument would later point elsewhere.
            var stepsPath = Path.GetFullPath(args[0]);
            var steps = JsonConvert.DeserializeObject<List<Step>>(File.ReadAllText(stepsPath));
            var container = Host.CreateContainer(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None), Path.Combine(Path.GetTempPath(), "example-media-storage"));
            // FileMediaDownloader resolves relative media paths against the current directory, so
            // it is set to the steps file's folder once the container is built.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(stepsPath));
            foreach (var step in steps)
            {
                Console.WriteLine($"=== {step.Job} ({step.Language ?? "default language"})");
                var written = Host.Run(container, step);
                Console.WriteLine($"--- {written} item(s) written; the PIM now holds:");
                // After each step the PIM's whole content is printed, not what that step changed.
                PrintState(container.GetInstance<IinRiverManager>());
            }
            return 0;
        }

        private static void PrintState(IinRiverManager pim)
        {
            var entityTypes = pim.ModelService.GetAllEntityTypes();
            foreach (var entity in entityTypes.SelectMany(type => pim.DataService.GetAllEntitiesForEntityType(type.Id, LoadLevel.DataAndLinks)))
            {
                // Fields whose data is null or prints as empty text are left out of the line.
                var fields = entity.Fields.Where(field => !string.IsNullOrEmpty(field.Data?.ToString())).Select(field => $"{field.FieldType.Id}={field.Data}");
                Console.WriteLine($"  {entity.EntityType.Id} {entity.Id} v{entity.Version}: {string.Join(", ", fields)}");
                foreach (var link in entity.OutboundLinks)
                {
                    Console.WriteLine($"    {link.LinkType.Id} -> {link.Target.EntityType.Id} {link.Target.Id}" + (link.LinkEntity == null ? string.Empty : $" via {link.LinkEntity.EntityType.Id} {link.LinkEntity.Id}"));
                }
                // A line is printed only when the entity has a ResourceFileId field holding a
                // boxed int.
                if (entity.GetField("ResourceFileId")?.Data is int fileId)
                {
                    // When GetFile returns null, "missing" is printed instead of a byte count.
                    Console.WriteLine($"    file {fileId}: {pim.UtilityService.GetFile(fileId)?.Length.ToString() ?? "missing"} bytes");
                }
            }
            // CVL ids come from every field type of every entity type. Distinct prints a CVL
            // shared by several fields only once, and fields without a CVL are skipped.
            foreach (var cvlId in entityTypes.SelectMany(type => type.FieldTypes).Select(fieldType => fieldType.CVLId).Where(id => id != null).Distinct())
            {
                foreach (var value in pim.ModelService.GetCVLValuesForCVL(cvlId, true))
                {
                    Console.WriteLine($"  CVL {cvlId} {value.Key}: {value.Value}");
                }
            }
        }
    }
}
