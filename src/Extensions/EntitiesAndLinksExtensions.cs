/*
 * Extension methods that append to an EntitiesAndLinks batch: one adds an entity to its Entities
 * list, and the others add a link to its Links list, either ready-made or built by
 * EntityLink.Create from a source and target entity. Every method checks its arguments for null
 * before touching the batch, so a rejected call adds nothing. Each method returns the item it
 * added.
 */
using System;
using Prinerio.Storefront.Connector.InriverPmc.Catalog;

namespace Prinerio.Storefront.Connector.InriverPmc.Extensions
{
    public static class EntitiesAndLinksExtensions
    {
        /// <summary>
        /// The generic parameter carries the caller's concrete entity type through to the return
        /// value, so the result needs no cast.
        /// </summary>
        public static T AddEntity<T>(this EntitiesAndLinks source, T entity) where T : BaseEntity
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            source.Entities.Add(entity);

            return entity;
        }

        public static T AddLink<T>(this EntitiesAndLinks source, T link) where T : EntityLink
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (link == null)
            {
                throw new ArgumentNullException(nameof(link));
            }

            source.Links.Add(link);

            return link;
        }

        public static EntityLink AddLink<TSource, TTarget>(this EntitiesAndLinks source, TSource linkSource, TTarget linkTarget) where TSource : BaseEntity where TTarget : BaseEntity
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (linkSource == null)
            {
                throw new ArgumentNullException(nameof(linkSource));
            }
            if (linkTarget == null)
            {
                throw new ArgumentNullException(nameof(linkTarget));
            }

            // Builds the link with no relation type; the overload below sets one.
            EntityLink link = EntityLink.Create(linkSource, linkTarget);

            source.Links.Add(link);

            return link;
        }

        public static EntityLink AddLink<TSource, TTarget>(this EntitiesAndLinks source, TSource linkSource, TTarget linkTarget, string linkTypeId) where TSource : BaseEntity where TTarget : BaseEntity
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (linkSource == null)
            {
                throw new ArgumentNullException(nameof(linkSource));
            }
            if (linkTarget == null)
            {
                throw new ArgumentNullException(nameof(linkTarget));
            }
            // Only null is rejected here; any other string, blank included, goes straight to
            // EntityLink.Create.
            if (linkTypeId == null)
            {
                throw new ArgumentNullException(nameof(linkTypeId));
            }

            // Create runs before Links.Add, so if it throws, the batch gets no link.
            EntityLink link = EntityLink.Create(linkSource, linkTarget, linkTypeId);

            source.Links.Add(link);

            return link;
        }
    }
}
