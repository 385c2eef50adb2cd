/*
 * Base wrapper that also carries inRiver links, with the list created empty so callers can add
 * links without a null check.
 */
using System.Collections.Generic;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
	public abstract class BaseProductKitEntity : BaseEntity
	{
		protected BaseProductKitEntity()
		{
			Links = new List<Link>();
		}
		public IList<Link> Links { get; set; }
	}
}
