using System.Globalization;
using ProxyContent.Content;
using Connectivity.Content.SchemaObjects.FamilyIndex;

namespace TransferUtility
{
    /// <summary>
    /// Makes fallback culture names valid before they are written to the destination: an empty or
    /// neutral name (such as "en") becomes a specific culture; empty becomes en-US.
    /// </summary>
    public static class NormalizeLocalization
    {
        private const string DEFAULT_CULTURE = "en-US";

        public static void NormalizeCategoryLocalization(ref Category category)
        {
            if (category == null)
            {
                return;
            }
            category.FallbackCulture = NormalizeCulture(category.FallbackCulture);
            if (category.Subcategories != null)
            {
                for (int i = 0; i < category.Subcategories.Length; i++)
                {
                    NormalizeCategoryLocalization(ref category.Subcategories[i]);
                }
            }
        }

        public static void NormalizeFamilyIndexLocalization(ref FamilyIndexResource resource)
        {
            if (resource != null)
            {
                resource.FallbackCulture = NormalizeCulture(resource.FallbackCulture);
            }
        }

        private static string NormalizeCulture(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return DEFAULT_CULTURE;
            }
            return CultureInfo.CreateSpecificCulture(name).Name;
        }
    }
}
