/*
 * Adds values to the PIM's controlled value lists (CVLs) and returns the key under which each
 * value is stored, reusing a matching entry where one exists. Each list's definition and values
 * are fetched once per instance and cached. Newly added values are appended to that cache, so
 * later calls on the same instance see them. The PIM's languages are loaded in the constructor and
 * used both to reject unknown cultures and to build localised values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Prinerio.Storefront.Connector.InriverPmc.Extensions;
using inRiver.Remoting;
using inRiver.Remoting.Objects;

namespace Prinerio.Storefront.Connector.InriverPmc.Mapping
{
    public class CvlManager : ICvlManager
    {
        private readonly IinRiverManager _inRiverManager;
        private readonly List<CultureInfo> _allLanguages;
        /// <summary>
        /// Cache keyed by CVL id; entries live as long as the manager and are not refreshed from
        /// the server.
        /// </summary>
        private readonly Dictionary<string, CvlWrapper> _cvlWrappers = new Dictionary<string, CvlWrapper>();

        public CvlManager(IinRiverManager inRiverManager)
        {
            _inRiverManager = inRiverManager ?? throw new ArgumentNullException(nameof(inRiverManager));
            _allLanguages = inRiverManager.UtilityService.GetAllLanguages();
        }

        public string Add(string cvl, string key, string value, CultureInfo cultureInfo)
        {
            if (cvl == null)
            {
                throw new ArgumentNullException(nameof(cvl));
            }

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (cultureInfo == null)
            {
                throw new ArgumentNullException(nameof(cultureInfo));
            }

            // Membership uses CultureInfo equality, so the culture must match a PIM language by
            // name; a neutral culture such as en does not match en-US.
            if (!_allLanguages.Contains(cultureInfo))
            {
                throw new InvalidCultureException($"Specified culture [{cultureInfo.Name}] not available in PMC");
            }

            // Normalising before the lookup lets inputs that differ only in case, punctuation or
            // spacing resolve to the same key.
            key = NormalizeKey(key);

            var cvlWrapper = GetCachedOrNewCvlWrapper(cvl);
            // Looks up by key first, then by value text in the given culture, both ignoring case.
            // A value match returns that entry's own key, which may differ from the normalised
            // one.
            var existingCvlValue = cvlWrapper.GetExistingValueOrNull(key, value, cultureInfo);
            // For a localised list whose match has no text in this culture, the text is filled in
            // and saved on the server before the existing key is returned.
            if (existingCvlValue != null)
            {
                // quick fix for bug where translation value wasn't properly set due to selectively loaded data
                if (cvlWrapper.Definition.DataType.Equals(DataType.LocaleString) && string.IsNullOrEmpty(((LocaleString)existingCvlValue.Value)[cultureInfo]))
                {
                    ((LocaleString)existingCvlValue.Value)[cultureInfo] = value;
                    _inRiverManager.ModelService.UpdateCVLValue(existingCvlValue);
                }

                return existingCvlValue.Key;
            }

            var cvlValue = new CVLValue
            {
                CVLId = cvl,
                Key = key,
                Value = GetValue(value, cultureInfo, cvlWrapper.Definition.DataType)
            };

            // The value returned by the server replaces the local object before it is cached,
            // while the normalised key is what the caller gets.
            cvlValue = _inRiverManager.ModelService.AddCVLValue(cvlValue);
            cvlWrapper.Values.Add(cvlValue);

            return key;
        }

        /// <summary>
        /// For an input that ConvertToAscii leaves unchanged, such as "Dark blue!", lowering and
        /// filtering give "dark blue", and title-casing then removing spaces gives "DarkBlue".
        /// Punctuation-only input yields an empty key.
        /// </summary>
        protected virtual string NormalizeKey(string key)
        {
            key = new string(key
                               .ConvertToAscii()
                               .ToLower()
                               .Where(x => char.IsLetterOrDigit(x) || char.IsWhiteSpace(x))
                               .ToArray());

            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(key).Replace(" ", string.Empty);
        }

        private object GetValue(string value, CultureInfo cultureInfo, string dataType)
        {
            // String-typed lists store the plain text; any other data type is stored as a
            // localised string holding text only for the given culture.
            if (dataType == DataType.String)
            {
                return value;
            }

            if (cultureInfo == null)
            {
                throw new ArgumentNullException(nameof(cultureInfo));
            }

            return new LocaleString(_allLanguages)
            {
                [cultureInfo] = value,
            };
        }

        private CvlWrapper GetCachedOrNewCvlWrapper(string cvlName)
        {
            CvlWrapper result;
            if (_cvlWrappers.TryGetValue(cvlName, out result))
            {
                return result;
            }

            var cvlDefinition = _inRiverManager.ModelService.GetCVL(cvlName);
            if (cvlDefinition == null)
            {
                throw new ArgumentException($"$No CVL found matching {cvlName}", nameof(cvlName));
            }

            var cvlValues = _inRiverManager.ModelService.GetCVLValuesForCVL(cvlName, false);

            // The assignment both caches and returns the new wrapper. A null value list becomes an
            // empty list, so that Add can append to it.
            return _cvlWrappers[cvlName] = new CvlWrapper
            {
                Definition = cvlDefinition,
                Values = cvlValues ?? new List<CVLValue>()
            };
        }

        private class CvlWrapper
        {
            public CVL Definition { get; set; }

            public List<CVLValue> Values { get; set; }

            public CVLValue GetExistingValueOrNull(string key, string value, CultureInfo cultureInfo)
            {
                // For localised values, only the text in the requested culture is compared, so a
                // value present only in another language does not match.
                return Values.FirstOrDefault(cvlValue => cvlValue.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase)) ??
                       Values.FirstOrDefault(cvlValue => value.Equals(cvlValue.Value is LocaleString ? ((LocaleString)cvlValue.Value)[cultureInfo] : cvlValue.Value.ToString(), StringComparison.InvariantCultureIgnoreCase));
            }
        }
    }
}
