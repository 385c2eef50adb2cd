/*
 * Stand-in for the inRiver remoting client's model service over the in-memory PIM: the entity and
 * link types and CVLs read from the model file, and CVL values, which can be added and updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using inRiver.Remoting.Objects;

namespace inRiver.Remoting
{
    public class ModelService
    {
        private readonly PimStore _store;

        internal ModelService(PimStore store)
        {
            _store = store;
        }

        public List<EntityType> GetAllEntityTypes()
        {
            return _store.EntityTypes.Values.ToList();
        }

        public List<LinkType> GetAllLinkTypes()
        {
            return _store.LinkTypes.Values.ToList();
        }

        /// <summary>
        /// Null when the model has no CVL with that id.
        /// </summary>
        public CVL GetCVL(string id)
        {
            return _store.Cvls.TryGetValue(id, out var cvl) ? new CVL { Id = cvl.Id, DataType = cvl.DataType } : null;
        }

        public List<CVLValue> GetCVLValuesForCVL(string cvlId, bool allLanguages)
        {
            return _store.CvlValues.Where(x => x.CVLId == cvlId).Select(x => x.Copy()).ToList();
        }

        /// <summary>
        /// Refuses a value for a missing CVL, and an empty or already used key.
        /// </summary>
        public CVLValue AddCVLValue(CVLValue cvlValue)
        {
            if (!_store.Cvls.ContainsKey(cvlValue.CVLId ?? string.Empty))
            {
                throw new ArgumentException($"CVL {cvlValue.CVLId} does not exist");
            }
            if (string.IsNullOrEmpty(cvlValue.Key) || _store.CvlValues.Any(x => x.CVLId == cvlValue.CVLId && x.Key == cvlValue.Key))
            {
                throw new ArgumentException($"Key '{cvlValue.Key}' is empty or already used in CVL {cvlValue.CVLId}");
            }

            var stored = cvlValue.Copy();
            stored.Id = _store.NextId();
            _store.CvlValues.Add(stored);
            return stored.Copy();
        }

        public CVLValue UpdateCVLValue(CVLValue cvlValue)
        {
            var stored = _store.CvlValues.FirstOrDefault(x => x.CVLId == cvlValue.CVLId && x.Key == cvlValue.Key) ?? throw new ArgumentException($"CVL {cvlValue.CVLId} has no value with key {cvlValue.Key}");
            stored.Value = cvlValue.Copy().Value;
            return stored.Copy();
        }
    }
}
