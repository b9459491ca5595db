/*
 * Builds country display names from the regions of all specific .NET cultures. GetList groups
 * those regions by English name and maps each combined display label to a two-letter ISO region
 * code. GetName formats a single RegionInfo in the same "English (native)" style. Both methods
 * append fixed suffixes to the English and native names when the English name equals the nested
 * Taiwan class's name. Neither method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace Evvanor.Common.Utility
{
    public static class CountryProvider
    {
        /// <summary>
        /// Values shared by both methods: only EnglishName is compared against, and the two
        /// suffixes are appended to the matching names.
        /// </summary>
        private static class Taiwan
        {
            public static string EnglishName = "Taiwan";
            public static string EnglishNameSuffix = ", China";
            public static string NativeNameSuffix = ", 中国";
        }

        public static Dictionary<string, string> GetList(bool includeNativeName = true)
        {
            var dic = new Dictionary<string, string>();

            var countryList = new List<RegionInfo>();

            foreach (var ietfLanguageTag in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                // The empty catch skips any culture name that RegionInfo rejects, so that culture
                // adds no entry.
                try
                {
                    var country = new RegionInfo(ietfLanguageTag.Name);
                    countryList.Add(country);
                }
                catch
                {
                }
            }

            // Sorting before grouping puts the dictionary entries in English-name order, and each
            // group becomes exactly one key.
            foreach (var grouped in countryList.OrderBy(p => p.EnglishName).GroupBy(p => p.EnglishName).ToList())
            {
                var coutryFormat = string.Empty;

                var isoRegion = string.Empty;

                foreach (var item in grouped)
                {
                    var isTaiwan = item.EnglishName == Taiwan.EnglishName;

                    var englishName = item.EnglishName;
                    if (isTaiwan)
                    {
                        englishName = Taiwan.EnglishName + Taiwan.EnglishNameSuffix;
                    }
                    // This is overwritten for each item, so the stored code comes from the group's
                    // last item, or from its first item when native names are excluded.
                    isoRegion = item.TwoLetterISORegionName;

                    if (string.IsNullOrEmpty(coutryFormat))
                    {
                        if (!includeNativeName)
                        {
                            coutryFormat = $"{englishName}";
                            // Without native names, the first item settles the label, so the rest
                            // of the group is not visited.
                            break;
                        }


                        coutryFormat =
                            $"{englishName} ({item.NativeName}{(isTaiwan ? Taiwan.NativeNameSuffix : string.Empty)})";
                    }
                    else
                    {
                        // Each further culture in the group inserts its native name before the
                        // closing parenthesis; for example, native names A then B give "Name (A,
                        // B)".
                        coutryFormat = coutryFormat.Replace(")", $", {item.NativeName})");
                    }
                }
                dic.Add(coutryFormat, isoRegion);
            }
            return dic;
        }

        public static string GetName(RegionInfo country, bool includeNativeName)
        {
            var englishName = country.EnglishName;
            var nativeName = country.NativeName;

            if (englishName == Taiwan.EnglishName)
            {
                englishName += Taiwan.EnglishNameSuffix;
                nativeName += Taiwan.NativeNameSuffix;
            }

            // When native names are excluded, the result still ends with the separating space, for
            // example "Name ".
            nativeName = includeNativeName ? $"({nativeName})" : string.Empty;

            return $"{englishName} {nativeName}";
        }
    }
}
