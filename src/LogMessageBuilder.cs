/*
 * Builds one-line log texts for the transform, save, skipped-save and delete outcomes of catalogue
 * content. Each message names the runtime class of the content object, so subclasses appear under
 * their own names. The item is identified either by the caller's code string or by the PIM entity
 * id.
 */
using Prinerio.Storefront.Connector.InriverPmc.Catalog;
using Entity = inRiver.Remoting.Objects.Entity;

namespace Prinerio.Storefront.Connector.InriverPmc
{
    public class LogMessageBuilder : ILogMessageBuilder
    {
        public string Transform(BaseEntity entity, string uniqueId)
        {
            return $"Content of type {GetTypeName(entity)} with code {uniqueId} transformed";
            
        }

        public string Save(BaseEntity baseEntity, Entity savedEntity)
        {
            return $"Content of type {GetTypeName(baseEntity)} with id {savedEntity.Id} saved";
        }

        public string NotSaved(BaseEntity entity)
        {
            // Reads the id from the wrapped PIM entity, so the content must already hold an
            // entity.
            return $"Content of type {GetTypeName(entity)} with id {entity.GetEntity().Id} was not saved, no changes";
        }

        public string Delete(BaseEntity entity, string uniqueId)
        {
            return $"Content of type {GetTypeName(entity)} with code {uniqueId} deleted";
        }

        public string DeleteFailed(BaseEntity entity, string uniqueId)
        {
            return $"Content of type {GetTypeName(entity)} with code {uniqueId} could not be deleted";
        }

        private string GetTypeName(BaseEntity content)
        {
            // Uses the runtime type, so a subclass appears in messages under its own name.
            return content.GetType().Name;
        }
    }
}
