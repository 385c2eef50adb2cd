/*
 * Pairs a mapped product with its mapped variant items, the unit passed from ProductTransformer to
 * ProductWriter.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class ProductWithItems<TProduct, TItem>
        where TProduct : BaseEntity
        where TItem : BaseEntity
    {
        public ProductWithItems(TProduct product, IReadOnlyCollection<TItem> items)
        {
            Product = product ?? throw new ArgumentNullException(nameof(product));
            Items = items ?? throw new ArgumentNullException(nameof(items));
        }

        /// <summary>
        /// Product can be replaced after construction, though the constructor rejects null; Items
        /// is fixed once set.
        /// </summary>
        public TProduct Product { get; set; }
        public IReadOnlyCollection<TItem> Items { get; }
    }
}
