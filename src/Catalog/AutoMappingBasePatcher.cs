/*
 * Base for patchers that copy imported product property values onto typed target objects. The
 * public Patch walks the transformed items lazily, runs the subclass's Patch on each item inside
 * the profiling item's MonitorStep, and yields the result. Subclasses choose which target objects
 * to map and call Map for each one. Map matches properties by name and copies a value only when
 * the imported property type and the target's CLR type agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
	public abstract class AutoMappingBasePatcher<TSource, TTarget> : IPatcher<TSource, TTarget>
	{
		public IEnumerable<TransformedItem<TSource, TTarget>> Patch(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem)
		{
			// Because this method is an iterator, the null check and all patching run only when
			// the result is enumerated, not when Patch is called.
			if (transformedItems == null)
			{
				throw new ArgumentNullException(nameof(transformedItems));
			}
			foreach (var transformedItem in transformedItems)
			{
				yield return profilingItem.MonitorStep(() =>
				{
					Patch(transformedItem);
					return transformedItem;
				});
			}
		}

		/// <summary>
		/// Receives one item at a time and changes its Target in place.
		/// </summary>
		protected abstract void Patch(TransformedItem<TSource, TTarget> transformedItem);

		protected void Map(IEnumerable<IPropertyDto> properties, object target)
		{
			// Target properties are looked up by exact, case-sensitive name, and imported names
			// with no matching property are skipped.
			var targetProperties = target.GetType().GetProperties().ToDictionary(property => property.Name);
			foreach (var property in properties)
			{
				var targetProperty = targetProperties.GetValueOrDefault(property.KeyName);
				if (targetProperty == null)
				{
					continue;
				}

				// Each pairing of imported type and CLR type is tested in turn. Any other pairing,
				// such as an Integer value for a long property, is skipped and the target keeps
				// its old value. Convert turns a null into 0, false or DateTime.MinValue and
				// parses strings with the current culture, so Decimal "2.5" sets a decimal Weight
				// to 2.5 under a culture that uses a dot.
				if (property.PropertyType == PropertyType.Integer && targetProperty.PropertyType == typeof(int))
				{
					targetProperty.SetValue(target, Convert.ToInt32(property.Value));
					continue;
				}

				if (property.PropertyType == PropertyType.Text && targetProperty.PropertyType == typeof(string))
				{
					targetProperty.SetValue(target, Convert.ToString(property.Value));
					continue;
				}

				if (property.PropertyType == PropertyType.Boolean && targetProperty.PropertyType == typeof(bool))
				{
					targetProperty.SetValue(target, Convert.ToBoolean(property.Value));
					continue;
				}

				if (property.PropertyType == PropertyType.DateTime && targetProperty.PropertyType == typeof(DateTime))
				{
					targetProperty.SetValue(target, Convert.ToDateTime(property.Value));
					continue;
				}

				if (property.PropertyType == PropertyType.Decimal && targetProperty.PropertyType == typeof(decimal))
				{
					targetProperty.SetValue(target, Convert.ToDecimal(property.Value));
					continue;
				}

				if (property.PropertyType == PropertyType.Long && targetProperty.PropertyType == typeof(long))
				{
					targetProperty.SetValue(target, Convert.ToInt64(property.Value));
				}
			}
		}
	}
}
