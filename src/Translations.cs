using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace LycansMods.Shared
{
    /// <summary>
    /// Textes en six langues.
    ///
    /// La langue est celle choisie explicitement ; à défaut, le français si le
    /// jeu est en français, sinon celle du système si elle est prise en charge,
    /// sinon l'anglais.
    /// </summary>
    /// <remarks>
    /// Les phrases ajoutées par <see cref="Add"/> sont écrites dans la table
    /// Localization <c>UI Text</c> du jeu, dans la langue courante.
    /// </remarks>
    public static class Translations
    {
        /// <summary>
        /// Clés des données rangées dans l'AppDomain.
        /// </summary>
        /// <remarks>
        /// Tous les mods qui embarquent cette classe tournent dans le même
        /// domaine et partagent ainsi les mêmes phrases et la même langue.
        /// </remarks>
        private const string EntriesKey = "lycans.mods.translations.entries6";
        /// <summary>
        /// The presence of this flag, not its value, marks that the domain-wide event handlers were
        /// attached, so later mods that embed this class skip attaching them again.
        /// </summary>
        private const string InstalledKey = "lycans.mods.translations.installed6";
        private const string OverrideKey = "lycans.mods.translations.language";
        private const string SetterKey = "lycans.mods.translations.languagesetter";

        /// <summary>Codes dans l'ordre des colonnes des tables de phrases.</summary>
        public static readonly string[] Languages = { "fr", "en", "de", "es", "tr", "it" };

        /// <summary>Noms affichés, dans le même ordre que <see cref="Languages"/>.</summary>
        public static readonly string[] LanguageNames = { "Français", "English", "Deutsch", "Español", "Türkçe", "Italiano" };

        /// <summary>
        /// Ajoute une phrase aux textes du jeu.
        /// Le français et l'anglais sont requis ; une autre langue omise
        /// retombe sur l'anglais.
        /// </summary>
        public static void Add(string key, string fr, string en, string de = null, string es = null, string tr = null, string it = null)
        {
            // Columns follow the order of Languages (fr, en, de, es, tr, it). Adding the same key
            // again replaces all six texts, including any that are now left null.
            Entries()[key] = new string[] { fr, en, de, es, tr, it };
            // Handlers are installed on the first Add, so a mod that only calls Get or Text never
            // subscribes to game events.
            EnsureInstalled();
            // Pushes at once in case the table is already loaded, and again later from the event
            // handlers if it is not.
            TryPush();
        }

        /// <summary>Texte de la phrase dans la langue courante, ou la clé si elle est inconnue.</summary>
        public static string Get(string key)
        {
            string[] texts;
            // An unknown key returns the key itself, so a missing line shows up as its key rather
            // than as an empty string.
            return Entries().TryGetValue(key, out texts) ? Pick(texts) : key;
        }

        /// <summary>
        /// Texte fixe pour les endroits qui écrivent directement dans une vue.
        /// Une phrase manquante retombe sur l'anglais, puis sur le français.
        /// </summary>
        public static string Text(string fr, string en, string de = null, string es = null, string tr = null, string it = null)
        {
            return Pick(new string[] { fr, en, de, es, tr, it });
        }

        /// <summary>
        /// English and French are always filled in (that is how the mod's texts
        /// are written), so only the other ones can be omitted.
        /// </summary>
        private static string Pick(string[] texts)
        {
            // Language always returns one of the Languages codes, so the index is the matching
            // column, for example "tr" gives 4.
            int index = Array.IndexOf(Languages, Language);
            string text = index >= 0 && index < texts.Length ? texts[index] : null;
            // A null or empty text falls back to the English column, then to French. For example,
            // an Italian call with only fr and en given returns en.
            if (string.IsNullOrEmpty(text)) text = texts[1];
            return string.IsNullOrEmpty(text) ? texts[0] : text;
        }

        /// <summary>Vrai en français. Sert les rares messages en deux langues seulement.</summary>
        public static bool IsFrench()
        {
            return Language == "fr";
        }

        /// <summary>« auto », ou la langue choisie.</summary>
        public static string Choice
        {
            get { return AppDomain.CurrentDomain.GetData(OverrideKey) as string ?? "auto"; }
        }

        /// <summary>
        /// Resolves <see cref="Choice"/>: an explicit supported choice wins,
        /// otherwise French when the game's locale is French, otherwise the
        /// system language when it is German, Spanish, Turkish or Italian,
        /// otherwise English.
        /// </summary>
        public static string Language
        {
            get
            {
                string choice = Choice;
                // Only a supported code counts as an explicit choice. "auto" or any other value
                // falls through to detection.
                if (Array.IndexOf(Languages, choice) >= 0) return choice;

                string locale = GameLocale();
                // GameLocale returns "" when no locale can be read, so this test is false and
                // detection moves on to the system language.
                if (locale.StartsWith("fr", StringComparison.OrdinalIgnoreCase)) return "fr";

                switch (Application.systemLanguage)
                {
                    case SystemLanguage.German: return "de";
                    case SystemLanguage.Spanish: return "es";
                    case SystemLanguage.Turkish: return "tr";
                    case SystemLanguage.Italian: return "it";
                    default: return "en";
                }
            }
        }

        /// <summary>
        /// Stores the chosen language (empty means « auto »), hands it to the
        /// published setter, then rewrites the texts in the game's table.
        /// </summary>
        public static void SetLanguage(string choice)
        {
            // The stored value is never null or empty, so Choice reads back "auto" rather than an
            // empty string.
            AppDomain.CurrentDomain.SetData(OverrideKey, string.IsNullOrEmpty(choice) ? "auto" : choice);
            (AppDomain.CurrentDomain.GetData(SetterKey) as Action<string>)?.Invoke(Choice);
            // Rewrites every pushed line so the game's table switches to the new language without
            // a reload.
            TryPush();
        }

        /// <summary>
        /// Publie la fonction qui enregistre la langue choisie, ainsi que la
        /// langue de départ. Un choix vide vaut « auto ».
        /// </summary>
        public static void PublishLanguageSetting(string initial, Action<string> save)
        {
            AppDomain.CurrentDomain.SetData(SetterKey, save);
            // Setting the initial choice here does not call the setter, so the starting value is
            // not saved back.
            AppDomain.CurrentDomain.SetData(OverrideKey, string.IsNullOrEmpty(initial) ? "auto" : initial);
            TryPush();
        }

        private static string GameLocale()
        {
            try
            {
                Locale locale = LocalizationSettings.SelectedLocale;
                // A missing locale or a null code both give "", which callers can test with
                // StartsWith without a null check.
                return locale != null ? locale.Identifier.Code ?? "" : "";
            }
            catch
            {
                // Any failure reading the Localization settings, for example before they are
                // ready, is treated as an unknown locale.
                return "";
            }
        }

        /// <summary>
        /// S'abonne une seule fois par domaine au changement de langue du jeu
        /// et à l'apparition du GameManager.
        /// </summary>
        private static void EnsureInstalled()
        {
            if (AppDomain.CurrentDomain.GetData(InstalledKey) != null) return;
            // The flag is set before subscribing, so a second call that arrives after this point
            // cannot add the handlers twice.
            AppDomain.CurrentDomain.SetData(InstalledKey, true);

            // The handlers call this copy's TryPush, which reads the shared domain entries, so
            // lines added later by other mods are pushed as well.
            LocalizationSettings.SelectedLocaleChanged += _ => TryPush();
            // The original runs first, so the push happens after the GameManager has finished
            // spawning.
            On.GameManager.Spawned += (orig, self) => { orig(self); TryPush(); };
        }

        /// <summary>
        /// Publie nos lignes dans la table du jeu. Si elle n'est pas encore
        /// prête, on réessaie au prochain événement.
        /// </summary>
        private static void TryPush()
        {
            try
            {
                StringTable table = LocalizationSettings.StringDatabase.GetTable("UI Text");
                // If the table is missing, the push is skipped without a log entry. The next
                // locale change or GameManager spawn will try again.
                if (table == null) return;

                foreach (KeyValuePair<string, string[]> entry in Entries())
                {
                    // The table may have been reloaded since the last push, so
                    // every line is rewritten each time.
                    string text = Pick(entry.Value);
                    StringTableEntry existing = table.GetEntry(entry.Key);
                    // A key that already exists in the game's table has its text replaced,
                    // including keys this class did not add.
                    if (existing != null) existing.Value = text;
                    else table.AddEntry(entry.Key, text);
                }
            }
            catch (Exception e)
            {
                // Failures are logged only as a warning, because any later event retries the whole
                // push.
                Log.Warning("[Translations] Table « UI Text » pas encore prête : " + e.Message);
            }
        }

        private static Dictionary<string, string[]> Entries()
        {
            // The "as" cast yields null if the slot is empty or holds another type. In either case
            // a fresh dictionary replaces it.
            Dictionary<string, string[]> entries = AppDomain.CurrentDomain.GetData(EntriesKey) as Dictionary<string, string[]>;
            if (entries == null)
            {
                entries = new Dictionary<string, string[]>();
                AppDomain.CurrentDomain.SetData(EntriesKey, entries);
            }
            return entries;
        }
    }
}
