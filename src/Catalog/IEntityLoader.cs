/*
 * Contract for loading inRiver entities at a chosen load level, either by string values of a named
 * unique field or by numeric entity ids, returned as dictionaries keyed by that value.
 */
using System.Collections.Generic;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
	public interface IEntityLoader
	{
		IDictionary<string, Entity> LoadEntities(IEnumerable<string> ids, string uniqueFieldName, LoadLevel loadLevel);
		IDictionary<int, Entity> LoadEntities(IEnumerable<int> ids, LoadLevel loadLevel);
	}
}
