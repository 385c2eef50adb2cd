/*
 * Loads inRiver entities either by numeric id or by the value of a unique field, returning them
 * keyed by that id or value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using inRiver.Remoting;
using inRiver.Remoting.Objects;
using inRiver.Remoting.Query;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
	public class EntityLoader : IEntityLoader
	{
		private readonly IinRiverManager _inRiverManager;

		public EntityLoader(IinRiverManager inRiverManager)
		{
			_inRiverManager = inRiverManager ?? throw new ArgumentNullException(nameof(inRiverManager));
		}

		public IDictionary<string, Entity> LoadEntities(IEnumerable<string> ids, string uniqueFieldName, LoadLevel loadLevel)
		{
			// Ids are de-duplicated and each becomes one Equal criterion, joined with Or so that
			// one search returns every match; ids A, B, A give two criteria.
			var criterias = ids.Distinct().Select(id => new Criteria
			{
				FieldTypeId = uniqueFieldName,
				Operator = Operator.Equal,
				Value = id
			}).ToList();
			var query = new Query
			{
				Criteria = criterias,
				Join = Join.Or
			};
			// The key is the unique field's data as a string. Two entities with the same value
			// give a duplicate key, and an entity without the field gives a null key, and
			// ToDictionary throws on either.
			return _inRiverManager.DataService.Search(query, loadLevel).ToDictionary(entity => entity.Fields.FirstOrDefault(y => y.FieldType.Id.Equals(uniqueFieldName))?.Data.ToString());
		}

		public IDictionary<int, Entity> LoadEntities(IEnumerable<int> ids, LoadLevel loadLevel)
		{
			// Unlike the string overload, ids are passed to GetEntities without de-duplication.
			return _inRiverManager.DataService.GetEntities(ids.ToList(), loadLevel).ToDictionary(entity => entity.Id);
		}
	}
}
