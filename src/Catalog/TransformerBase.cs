/*
 * Base class for transformers that work in chunks. Transform stores the language, the import
 * context and the profiling item on the instance and calls the Initialize hook. It then splits the
 * input into chunks of the configured paging size and flattens what TransformChunk returns for
 * each one. Each Transform call overwrites these properties, and subclasses read them inside
 * TransformChunk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Prinerio.Storefront.Connector.Diagnostics;
using Prinerio.Storefront.Connector.Extensions;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public abstract class TransformerBase<TSource, TTarget> : ITransformer<TSource, TTarget>
        where TSource : class
        where TTarget : class
    {
        private readonly TransformerBaseOptions _options;

        protected CultureInfo CurrentLanguage { get; private set; }

        protected ImportContext ImportContext { get; private set; }

        protected IRuntimeProfilingItem ProfilingItem { get; private set; }

        protected TransformerBase(TransformerBaseOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public IEnumerable<TransformedItem<TSource, TTarget>> Transform(ImportContext context, IEnumerable<TSource> items, IRuntimeProfilingItem profilingItem)
        {
            int pagingSize = _options.PipelineSettings.PagingSize;

            // context.Language must be a culture name that CultureInfo.GetCultureInfo accepts; any
            // other value throws CultureNotFoundException.
            CurrentLanguage = CultureInfo.GetCultureInfo(context.Language);
            ImportContext = context;
            ProfilingItem = profilingItem;

            Initialize();

            // SelectMany defers each TransformChunk call until the results are enumerated, so
            // chunks are transformed as the caller pulls items.
            return items.ToChunks(pagingSize).SelectMany(TransformChunk);
        }

        protected abstract IEnumerable<TransformedItem<TSource, TTarget>> TransformChunk(IReadOnlyCollection<TSource> chunk);

        protected virtual void Initialize()
        {
        }
    }
}
