/*
 * Stand-in for the inRiver remoting client's utility service over the in-memory PIM: the model's
 * languages, and files stored by id.
 */
using System.Collections.Generic;
using System.Globalization;

namespace inRiver.Remoting
{
    public class UtilityService
    {
        private readonly PimStore _store;

        internal UtilityService(PimStore store)
        {
            _store = store;
        }

        public List<CultureInfo> GetAllLanguages()
        {
            return new List<CultureInfo>(_store.Languages);
        }

        public int AddFile(string fileName, byte[] data)
        {
            var id = _store.NextId();
            _store.Files.Add(id, (byte[])data.Clone());
            return id;
        }

        /// <summary>
        /// Null when no file has that id.
        /// </summary>
        public byte[] GetFile(int id)
        {
            return _store.Files.TryGetValue(id, out var data) ? (byte[])data.Clone() : null;
        }

        public bool DeleteFile(int id)
        {
            return _store.Files.Remove(id);
        }
    }
}
