/*
 * Saves inRiver entities: an entity with Version 0 is added and any other is updated. The
 * BaseEntity overload flushes the wrapper first. It then either adds the entity whole or asks the
 * change resolver for changed fields and sends only those, logging the outcome to the progress
 * log.
 */
using System;
using System.Linq;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.Logging;
using log4net;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
	public class DefaultEntityWriter : IEntityWriter
	{
		private readonly IinRiverManager _inRiverManager;
		private readonly IEntityChangeResolver _entityChangeResolver;
		private readonly ILogMessageBuilder _logMessageBuilder;
		private readonly ILog _log;

		public DefaultEntityWriter(IinRiverManager inRiverManager, IEntityChangeResolver entityChangeResolver, IStorefrontLoggerFactory storefrontLoggerFactory, ILogMessageBuilder logMessageBuilder)
		{
			_inRiverManager = inRiverManager;
			_entityChangeResolver = entityChangeResolver;
			_logMessageBuilder = logMessageBuilder;
			if (storefrontLoggerFactory == null)
			{
				throw new ArgumentNullException(nameof(storefrontLoggerFactory));
			}
			_log = storefrontLoggerFactory.ProgressLog ?? throw new ArgumentNullException($"{nameof(storefrontLoggerFactory)}.{nameof(storefrontLoggerFactory.ProgressLog)}");
		}

		public Entity AddOrUpdate(Entity entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException(nameof(entity));
			}
			// Version 0 is taken to mean the entity has not been stored yet.
			if (entity.Version == 0)
			{
				return _inRiverManager.DataService.AddEntity(entity);
			}
			else
			{
				return _inRiverManager.DataService.UpdateEntity(entity);
			}
		}

		public Entity AddOrUpdate(BaseEntity baseEntity)
		{
			if (baseEntity == null)
			{
				throw new ArgumentNullException(nameof(baseEntity));
			}
			// Flush runs before the version check and change detection, so both see whatever the
			// mapper writes onto the entity.
			baseEntity.Flush();
			if (baseEntity.GetEntity().Version == 0)
			{
				var savedEntity = _inRiverManager.DataService.AddEntity(baseEntity.GetEntity());
				_log.Info(_logMessageBuilder.Save(baseEntity, savedEntity));
				return savedEntity;
			}

			// ToList keeps the resolver from being enumerated twice by Any, Count and the debug
			// loop.
			var fields = _entityChangeResolver.GetChangedFields(baseEntity).ToList();
			// With no changed fields, no service call is made and the wrapper's own entity is
			// returned unchanged.
			if (!fields.Any())
			{
				_log.Info(_logMessageBuilder.NotSaved(baseEntity));
				return baseEntity.GetEntity();
			}

			_log.Debug($"Saving {fields.Count} fields for entity {baseEntity.GetEntity().Id}");
			// The per-field lines are built only at debug level, reading each old value from the
			// snapshot taken at Initialize.
			if (_log.IsDebugEnabled)
			{
				foreach (var field in fields)
				{
					_log.Debug($"Saving field '{field.FieldType.Id}', value changed from '{baseEntity.GetOriginalEntity().GetField(field.FieldType.Id)?.Data}' to '{field.Data}'");
				}
			}
			// The entity returned here comes from the service, not from the wrapper.
			return _inRiverManager.DataService.UpdateFieldsForEntity(fields);
		}
	}
}
