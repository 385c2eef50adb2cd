/*
 * Base for typed entity wrappers. Initialize stores the live inRiver entity, its culture and the
 * mapper, and takes a clone as the snapshot that GetOriginalEntity returns for change comparison.
 * Flush hands the wrapper to the mapper before saving.
 */
using System;
using System.Globalization;
using inRiver.Remoting.Objects;
using Prinerio.Storefront.Connector.InriverPmc.Mapping;
using Prinerio.Storefront.Connector.InriverPmc.Extensions;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
	public abstract class BaseEntity
	{
		private IEntityMapper _entityMapper;
		private Entity _entity;
		private Entity _clonedEntity;
		private CultureInfo _culture;

		/// <summary>
		/// Must be called first; until then the getters return null and Flush throws.
		/// </summary>
		public void Initialize(IEntityMapper entityMapper, Entity entity, CultureInfo culture)
		{
			_entityMapper = entityMapper ?? throw new ArgumentNullException(nameof(entityMapper));
			_entity = entity ?? throw new ArgumentNullException(nameof(entity));
			_culture = culture ?? throw new ArgumentNullException(nameof(culture));
			// The snapshot is taken here, so any later edit shows up only on the live entity.
			_clonedEntity = entity.CloneEntity();
		}

		public Entity GetOriginalEntity()
		{
			return _clonedEntity;
		}

		public Entity GetEntity()
		{
			return _entity;
		}

		public CultureInfo GetCulture()
		{
			return _culture;
		}

		public void Flush()
		{
			_entityMapper.Flush(this);
		}
	}
}
