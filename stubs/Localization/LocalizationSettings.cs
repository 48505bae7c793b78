// Stand-in for UnityEngine.Localization.Settings (Unity Localization): LocalizationSettings, the
// available locales and the string database. One locale is available, English ("en"), which is the
// project locale and selected until the game selects another; initialisation and table loading
// complete at once since the game's tables are not here.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings
    {
        private static readonly LocalizationSettings Instance = new LocalizationSettings();
        private static Locale selectedLocale;

        private LocalizationSettings()
        {
        }

        public static event Action<Locale> SelectedLocaleChanged;

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation =>
            new AsyncOperationHandle<LocalizationSettings>(Instance);

        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider(new Locale("en"));

        public static Locale ProjectLocale => AvailableLocales.Locales.Find(x => x.Identifier.Code == "en");

        public static Locale SelectedLocale
        {
            get => selectedLocale ?? ProjectLocale;
            set
            {
                if (ReferenceEquals(value, SelectedLocale))
                {
                    return;
                }
                selectedLocale = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
    }

    public class LocalesProvider
    {
        internal LocalesProvider(params Locale[] locales)
        {
            Locales = new List<Locale>(locales);
        }

        public List<Locale> Locales { get; }
    }

    public class LocalizedStringDatabase
    {
        internal LocalizedStringDatabase()
        {
        }

        // No table is here to load, so preloading is done at once.
        public AsyncOperationHandle PreloadTables(IList<TableReference> tableReferences, Locale locale = null) =>
            new AsyncOperationHandle(null);

        public AsyncOperationHandle<IList<StringTable>> GetAllTables(Locale locale = null) =>
            new AsyncOperationHandle<IList<StringTable>>(new List<StringTable>());
    }
}
