/*
 * String extension used when CVL keys are derived: ConvertToAscii turns accented letters into
 * their plain letters, so "Rödblå" becomes "Rodbla", and drops whatever is still not ASCII. Plain
 * ASCII text, punctuation and spaces included, is returned unchanged.
 */
using System.Globalization;
using System.Linq;
using System.Text;

namespace Prinerio.Storefront.Connector.InriverPmc.Extensions
{
    public static class StringExtensions
    {
        public static string ConvertToAscii(this string source)
        {
            // Decomposing splits a letter from its accents, which are then dropped as marks.
            return new string(source.Normalize(NormalizationForm.FormD)
                                    .Where(x => CharUnicodeInfo.GetUnicodeCategory(x) != UnicodeCategory.NonSpacingMark && x < 128)
                                    .ToArray());
        }
    }
}
