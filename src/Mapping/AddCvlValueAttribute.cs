/*
 * Property attribute that stores a string in a CVL field by adding or finding it through the CVL
 * manager and saving the returned key in the field. In the default language, the value itself
 * seeds the key. In other languages, the key already held in the field is reused, so the
 * translation attaches to the same entry. Reading returns the stored key unchanged.
 */
using System;
using System.Globalization;
using inRiver.Remoting.Objects;
using StructureMap;

namespace Prinerio.Storefront.Connector.InriverPmc.Mapping
{
    public class AddCvlValueAttribute : EntityProcessingAttribute
    {
        public override void Flush(IContainer container, Field field, object value, CultureInfo cultureInfo)
        {
            var valueAsString = value as string;
            if (valueAsString == null)
            {
                // Non-string values, including null, leave the field untouched.
                return;
            }

            var languageInformation = container.GetInstance<ILanguageInformation>();
            var cvlManager = container.GetInstance<ICvlManager>();
            if (languageInformation == null)
            {
                throw new ArgumentNullException(nameof(languageInformation));
            }

            if (cvlManager == null)
            {
                throw new ArgumentNullException(nameof(cvlManager));
            }

            var systemCulture = new CultureInfo(languageInformation.DefaultLanguage);
            var languageIsSystemCulture = cultureInfo.Equals(systemCulture);

            var sourceKey = valueAsString;
            if (!languageIsSystemCulture)
            {
                // When the field holds no string key yet, the translated text itself becomes the
                // key seed.
                sourceKey = (field.Data as string) ?? valueAsString;
            }
            sourceKey = cvlManager.Add(field.FieldType.CVLId, sourceKey, valueAsString, cultureInfo);

            field.Data = sourceKey;
        }

        public override object Map(IContainer container, Field field, CultureInfo cultureInfo)
        {
            return field.Data;
        }
    }
}
