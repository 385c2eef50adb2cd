/*
 * Bundles the pipeline settings as one constructor argument, rejecting null.
 */
using Prinerio.Storefront.Connector.Settings;
using System;

namespace Prinerio.Storefront.Connector.InriverPmc.Catalog
{
    public class TransformerBaseOptions
    {
        public TransformerBaseOptions(IPipelineSettings pipelineSettings)
        {
            PipelineSettings = pipelineSettings ?? throw new ArgumentNullException(nameof(pipelineSettings));
        }

        public IPipelineSettings PipelineSettings { get; }
    }
}
