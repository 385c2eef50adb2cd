/*
 * Stand-in for the storefront connector framework's import pipeline: the host transforms the DTOs
 * it reads from the storefront, patches the transformed items and hands them to a writer, each
 * step lazy over the items. Also the host's language information.
 */
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Diagnostics;

namespace Prinerio.Storefront.Connector
{
    public class ImportContext
    {
        /// <summary>
        /// Culture name of the import, such as en.
        /// </summary>
        public string Language { get; set; }
    }

    public interface ITransformer<TSource, TTarget>
    {
        IEnumerable<TransformedItem<TSource, TTarget>> Transform(ImportContext context, IEnumerable<TSource> items, IRuntimeProfilingItem profilingItem);
    }

    public interface IPatcher<TSource, TTarget>
    {
        IEnumerable<TransformedItem<TSource, TTarget>> Patch(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem);
    }

    public interface IWriter<TSource, TTarget>
    {
        IEnumerable<TransformedItem<TSource, TTarget>> Write(ImportContext context, IEnumerable<TransformedItem<TSource, TTarget>> transformedItems, IRuntimeProfilingItem profilingItem);
    }

    public class TransformedItem<TSource, TTarget>
    {
        public TransformedItem(TSource source, TTarget target)
        {
            Source = source;
            Target = target;
        }

        public TSource Source { get; }
        public TTarget Target { get; }
    }

    public static class TransformedItem
    {
        public static TransformedItem<TSource, TTarget> Create<TSource, TTarget>(TSource source, TTarget target)
        {
            return new TransformedItem<TSource, TTarget>(source, target);
        }
    }

    public interface ILanguageInformation
    {
        string DefaultLanguage { get; }
    }
}
