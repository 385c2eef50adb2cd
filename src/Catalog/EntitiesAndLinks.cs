/*
 * Bundles one import item's entity wrappers, the wanted links between them, and the link type ids
 * whose existing outbound links the writer may delete.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
	public class EntitiesAndLinks
	{
		public HashSet<BaseEntity> Entities { get; } = new HashSet<BaseEntity>();
		public HashSet<EntityLink> Links { get; } = new HashSet<EntityLink>();
		public HashSet<string> OwnedLinkTypeIds { get; } = new HashSet<string>();
	}
}
