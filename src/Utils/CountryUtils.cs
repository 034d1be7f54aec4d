/*
 * Keeps a fixed table of countries and, on the first request, turns it into CountryModel objects
 * holding a name, a calling code and a flag image address. GetCountries builds the list once and
 * caches it, and GetCountryModelByName searches that cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenteTo.Models;

namespace ZenteTo.Utils
{
    /// <summary>
    /// The countries the app offers, with their calling codes and flag images.
    /// </summary>
    public static class CountryUtils
    {
        /// <summary>
        /// The two-letter code fills the {0} slot, so Ethiopia's row yields a flag address ending
        /// in et.svg.
        /// </summary>
        const string FlagUrlFormat = "https://flagcdn.com/{0}.svg";

        // Name, calling code, ISO 3166 two-letter code (names the flag image).
        static readonly string[,] countryData =
        {
            { "Ethiopia", "251", "et" },
            { "Djibouti", "253", "dj" },
            { "Eritrea", "291", "er" },
            { "Kenya", "254", "ke" },
            { "Somalia", "252", "so" },
            { "South Sudan", "211", "ss" },
            { "Sudan", "249", "sd" },
            { "Uganda", "256", "ug" },
            { "Tanzania", "255", "tz" },
            { "Rwanda", "250", "rw" },
            { "Egypt", "20", "eg" },
            { "Nigeria", "234", "ng" },
            { "Ghana", "233", "gh" },
            { "South Africa", "27", "za" },
            { "Saudi Arabia", "966", "sa" },
            { "United Arab Emirates", "971", "ae" },
            { "Qatar", "974", "qa" },
            { "Kuwait", "965", "kw" },
            { "Bahrain", "973", "bh" },
            { "Oman", "968", "om" },
            { "Jordan", "962", "jo" },
            { "Lebanon", "961", "lb" },
            { "Israel", "972", "il" },
            { "Turkey", "90", "tr" },
            { "United Kingdom", "44", "gb" },
            { "Ireland", "353", "ie" },
            { "Germany", "49", "de" },
            { "France", "33", "fr" },
            { "Italy", "39", "it" },
            { "Netherlands", "31", "nl" },
            { "Sweden", "46", "se" },
            { "Norway", "47", "no" },
            { "United States", "1", "us" },
            { "Canada", "1", "ca" },
            { "China", "86", "cn" },
            { "India", "91", "in" },
            { "Japan", "81", "jp" },
            { "Australia", "61", "au" },
        };

        /// <summary>
        /// Stays null until the first GetCountries call. After that, every caller gets this same
        /// list, so a change one caller makes to it is seen by all later callers.
        /// </summary>
        static List<CountryModel> countries;

        /// <summary>
        /// All countries, in the order of the list above; built once and shared.
        /// </summary>
        public static List<CountryModel> GetCountries()
        {
            if (countries == null)
            {
                var list = new List<CountryModel>();
                // Adds one CountryModel per row, 38 in all. CountryCode holds digits only, with no
                // plus sign, and is not unique: United States and Canada both have 1.
                for (int i = 0; i < countryData.GetLength(0); i++)
                {
                    list.Add(new CountryModel
                    {
                        CountryName = countryData[i, 0],
                        CountryCode = countryData[i, 1],
                        FlagUrl = string.Format(FlagUrlFormat, countryData[i, 2])
                    });
                }
                countries = list;
            }
            return countries;
        }

        /// <summary>
        /// The country of that name, ignoring case; null when the name is unknown or null.
        /// </summary>
        public static CountryModel GetCountryModelByName(string name)
        {
            // Uses an ordinal, case-insensitive match on the full name. For example, ethiopia
            // finds Ethiopia with code 251, while a partial name such as Ethiop finds nothing.
            return GetCountries().FirstOrDefault(c => string.Equals(c.CountryName, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
