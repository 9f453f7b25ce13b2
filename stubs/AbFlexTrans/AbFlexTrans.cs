// Stand-in for the outside library AbFlexTrans (language choice and lookup): finds the language
// files in the "Languages" folder beside the application, and stores the chosen language in the
// application's SettingsKeeper.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using AbSettingsKeeper;

namespace AbFlexTrans
{
    public class AbFlexTrans
    {
        private const string LANGUAGE_ENTRY = "Language";
        private const string FALLBACK_CULTURE = "en";

        /// <summary>Every language file found, ordered by file name.</summary>
        public List<LanguageInfo> AllLanguages { get; private set; }

        public AbFlexTrans()
        {
            AllLanguages = new List<LanguageInfo>();
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");
            if (!Directory.Exists(dir))
                return;
            string[] files = Directory.GetFiles(dir, "*.lang");
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
                AllLanguages.Add(new LanguageInfo(file));
        }

        /// <summary>The stored language, or null when none is stored or its file is gone.</summary>
        public LanguageInfo GetLanguage(SettingsKeeper settings)
        {
            return Find(settings.GetValue(LANGUAGE_ENTRY, ""));
        }

        /// <summary>The language of the user's culture, else English, else the first one found.</summary>
        public LanguageInfo GetBestLanguageAutoGuess()
        {
            LanguageInfo language = Find(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) ?? Find(FALLBACK_CULTURE);
            return language ?? (AllLanguages.Count > 0 ? AllLanguages[0] : null);
        }

        public void SaveLanguage(SettingsKeeper settings, LanguageInfo language)
        {
            settings.SetEntry(LANGUAGE_ENTRY, language.LanguageCultureName);
        }

        private LanguageInfo Find(string cultureName)
        {
            return AllLanguages.Find(l => string.Equals(l.LanguageCultureName, cultureName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
