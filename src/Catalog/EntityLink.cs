/*
 * Describes a wanted link between two entity wrappers and its link type id. The constructor is
 * private, so instances come only from Create, and all three values are required.
 */
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
	public class EntityLink
	{
		private EntityLink(BaseEntity source, BaseEntity target, string linkTypeId)
		{
			Source = source ?? throw new ArgumentNullException(nameof(source));
			Target = target ?? throw new ArgumentNullException(nameof(target));
			LinkTypeId = linkTypeId ?? throw new ArgumentNullException(nameof(linkTypeId));
		}

		public BaseEntity Source { get; }
		public BaseEntity Target { get; }
		public string LinkTypeId { get; }

		public static EntityLink Create(BaseEntity source, BaseEntity target)
		{
			// Without an explicit id, the link type id is the source entity type id followed by
			// the target's, so Product and Item give ProductItem.
			return new EntityLink(source, target, source.GetEntity().EntityType.Id + target.GetEntity().EntityType.Id);
		}

		public static EntityLink Create(BaseEntity source, BaseEntity target, string linkTypeId)
		{
			return new EntityLink(source, target, linkTypeId);
		}
	}
}
