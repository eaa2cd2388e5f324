/*
 * Tests the loading helpers mods rely on. These are the ModeDev switch read from the core config
 * file, and the Guard that disables dev or private plugins when it is off. They also cover file
 * lookup across the install's folders, asset bundles, icons and sounds embedded in the mod
 * assembly, and the translation table. Each test prepares a game root through Helpers.GameRoot
 * and, where needed, a world through the InWorld base, then checks the results and the log text.
 * Repeated loads of one resource return the cached object.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using LycansMods.Shared;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

namespace LycansMod.Tests
{
    /// <summary>Dev mode, file lookup, embedded assets and sounds, translations.</summary>
    public class LoadingTests : InWorld
    {
        /// <summary>
        /// This test assembly carries the embedded resources that the asset and sound tests read.
        /// </summary>
        private static readonly Assembly Mod = typeof(LoadingTests).Assembly;

        /// <summary>
        /// The attribute gives the plugin an identity, so it can be added as a component and
        /// switched off by Guard.
        /// </summary>
        [BepInPlugin("test.mod", "Test Mod", "1.0.0")]
        private sealed class TestPlugin : BaseUnityPlugin
        {
        }

        private static TestPlugin NewPlugin() => new GameObject("Plugin").AddComponent<TestPlugin>();

        [Fact]
        public void DevAndPrivateModsLoadOnlyWithModeDevAndAreOtherwiseListedAsSkipped()
        {
            Helpers.GameRoot("devmode-on", "# lycans\nModeDev = true\n");
            TestPlugin loaded = NewPlugin();
            // With ModeDev on, a plugin tagged dev stays enabled and is recorded as a loaded dev
            // mod.
            Assert.True(DevMode.Guard(loaded, "Test Dev On", "dev"));
            Assert.True(loaded.enabled);
            Assert.True(DevMode.IsLoadedDevMod("Test Dev On"));

            Helpers.GameRoot("devmode-off", "ModeDev = false\n");
            TestPlugin refused = NewPlugin(), other = NewPlugin();
            Assert.False(DevMode.Guard(refused, "Test Private Off", "private"));
            // The tag match is case-sensitive: "Dev" is not gated, so this plugin loads with
            // ModeDev off and is not listed as skipped.
            Assert.True(DevMode.Guard(other, "Test Other", "Dev"));

            Assert.False(refused.enabled);
            Assert.True(other.enabled);
            Assert.Contains("Test Private Off", DevMode.Skipped);
            Assert.DoesNotContain("Test Other", DevMode.Skipped);
        }

        [Fact]
        public void ModeDevIsReadFromItsLastWellFormedLineAndIsOffWithoutTheFile()
        {
            // The second line has two equals signs and is ignored, so the earlier TRUE wins, its
            // value read case-insensitively.
            Helpers.GameRoot("devmode-lines", "ModeDev = TRUE\nModeDev = false = x\n");
            Assert.True(DevMode.Enabled);
            // Spaces around the key and value are allowed; the last line says no, so the mode is
            // off.
            Helpers.GameRoot("devmode-lines", "ModeDev=true\n  ModeDev  =  no\n");
            Assert.False(DevMode.Enabled);
            Helpers.GameRoot("devmode-none", "ModeDev = true");
            // GameRoot wrote the text into this file, and deleting it shows that a missing file
            // means off.
            File.Delete(Path.Combine(Paths.ConfigPath, "lycans.core.cfg"));
            Assert.False(DevMode.Enabled);
        }

        [Fact]
        public void ResolveLooksInTheModFolderPluginsTheirSubfoldersTheGameRootThenBepInEx()
        {
            string root = Helpers.GameRoot("files", "");
            string modFile = Path.Combine(ModFiles.ModDirectory, "test-mod.txt");
            // Every name except the last sits in two places along the search order, so each result
            // shows which place is searched first.
            var files = new[]
            {
                modFile, Path.Combine(Paths.PluginPath, "test-mod.txt"), Path.Combine(Paths.PluginPath, "test-plugin.txt"),
                Path.Combine(Paths.PluginPath, "sub", "test-plugin.txt"), Path.Combine(Paths.PluginPath, "sub", "test-sub.txt"),
                Path.Combine(root, "test-sub.txt"), Path.Combine(root, "test-root.txt"), Path.Combine(Paths.BepInExRootPath, "test-root.txt"),
                Path.Combine(Paths.BepInExRootPath, "test-bepinex.txt"),
            };
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "");
            }
            try
            {
                // The first of each pair is expected: the mod folder before plugins, the plugins
                // root before its subfolder, the subfolder before the game root, and the game root
                // before BepInEx.
                Assert.Equal(new[] { files[0], files[2], files[4], files[6], files[8] },
                    new[] { "test-mod.txt", "test-plugin.txt", "test-sub.txt", "test-root.txt", "test-bepinex.txt" }.Select(ModFiles.Resolve));
                Assert.Null(ModFiles.Resolve("test-missing.txt"));
                // An existing absolute path comes back unchanged, and a missing absolute path
                // gives null instead of a search.
                Assert.Equal(files[6], ModFiles.Resolve(files[6]));
                Assert.Null(ModFiles.Resolve(Path.Combine(root, "test-missing.txt")));

                File.Delete(files[6]);
                // With the game-root copy gone, the BepInEx copy is the next match.
                Assert.Equal(files[7], ModFiles.Resolve("test-root.txt"));
            }
            finally
            {
                // The mod-folder copy is removed whatever the outcome, so it cannot answer later
                // lookups of the same name.
                File.Delete(modFile);
            }
        }

        [Fact]
        public void BundlesAndIconsLoadFromEmbeddedResourcesAndAreCached()
        {
            GameObject prefab = ModAssets.FirstPrefab(Mod, "items.bundle");
            // Asking for a type the bundle lacks returns null and logs the type together with the
            // bundle name.
            string log = Helpers.Logged(() => Assert.Null(ModAssets.FirstAsset<Sprite>(Mod, "items.bundle")));
            Sprite icon = ModAssets.Icon(Mod, "icon.png");

            Assert.Equal("Lantern", prefab.name);
            Assert.Same(prefab, ModAssets.FirstAsset<GameObject>(Mod, "items.bundle"));
            // Two calls return one instance, so the bundle is loaded once and cached.
            Assert.Same(ModAssets.Bundle(Mod, "items.bundle"), ModAssets.Bundle(Mod, "items.bundle"));
            Assert.Contains("Aucun Sprite dans items.bundle", log);
            // The icon texture keeps the image's 3 by 2 pixels.
            Assert.Equal((3, 2), (icon.texture.width, icon.texture.height));
            Assert.Same(icon, ModAssets.Icon(Mod, "icon.png"));
        }

        [Fact]
        public void ABundleAlreadyLoadedByAnotherModIsFoundByNameAndUnreadableResourcesGiveNull()
        {
            // A bundle loaded outside ModAssets; Bundle must return this very object when the name
            // matches.
            AssetBundle other = AssetBundle.LoadFromMemory(Encoding.UTF8.GetBytes("shared\nBarrel"));
            AssetBundle found = null;
            string log = Helpers.Logged(() =>
            {
                found = ModAssets.Bundle(Mod, "shared.bundle");
                Assert.Null(ModAssets.Bundle(Mod, "none.bundle"));
                Assert.Null(ModAssets.Icon(Mod, "broken.png"));
                Assert.Null(ModAssets.Icon(Mod, "none.png"));
            });

            Assert.Same(other, found);
            // Missing resources are looked up under the "LycansBundle." and "LycansIcon."
            // prefixes, as the logged names show.
            Assert.Contains("Ressource absente de la DLL : LycansBundle.none.bundle", log);
            Assert.Contains("Icône illisible : broken.png", log);
            Assert.Contains("Ressource absente de la DLL : LycansIcon.none.png", log);
        }

        [Fact]
        public void EmbeddedSoundsJoinTheSoundBankOnTheFirstSpawnedAndSplitSoundsAreCutAtSilences()
        {
            // The sounds are only queued here; they appear in the bank once the world has started.
            AudioBank.LoadEmbedded(Mod);
            string log = Helpers.Logged(() => Start(devMode: false));
            Dictionary<string, AudioClip> bank = AudioManager.Instance.soundBank.dictionary;

            Assert.Equal(new[] { "CALME", "CRIS_1", "CRIS_2", "PORTE" }, bank.Keys.OrderBy(k => k));
            // CRIS was cut at its silences into two parts of 960 samples each. CALME had no
            // segment and went in whole, and bruit.ogg could not be read.
            Assert.Equal((960, 960, 800), (bank["CRIS_1"].samples, bank["CRIS_2"].samples, bank["PORTE"].samples));
            float[] porte = new float[800];
            bank["PORTE"].GetData(porte, 0);
            // Samples 0 and 4 of PORTE must be 0.5 and -0.5, so the clip keeps its data and not
            // just its length.
            Assert.Equal((0.5f, -0.5f), (porte[0], porte[4]));
            Assert.Contains("« CALME » : aucun segment, son entier ajouté.", log);
            Assert.Contains("Lecture impossible de bruit.ogg : ", log);

            bank.Remove("PORTE");
            // A second spawn adds nothing, so the removed PORTE stays absent.
            World.Game.Spawned();
            Assert.False(bank.ContainsKey("PORTE"));
        }

        [Fact]
        public void TranslationsFollowTheChoiceThenTheGameLocaleThenTheSystemAndArePushedToTheGameTable()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            var saved = new List<string>();
            try
            {
                LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
                CultureInfo.CurrentUICulture = new CultureInfo("tr-TR");
                // The published choice "de" sets the language without being saved; only the later
                // SetLanguage calls reach the saver.
                Translations.PublishLanguageSetting("de", saved.Add);
                Translations.Add("test.hello", "Bonjour", "Hello", "Hallo", tr: "Merhaba");
                var table = LocalizationSettings.StringDatabase.GetTable("UI Text");
                // Get and the game's "UI Text" table both hold the German text.
                Assert.Equal(("Hallo", "Hallo"), (Translations.Get("test.hello"), table.GetEntry("test.hello").Value));

                // No Italian text was given, so English is used.
                Translations.SetLanguage("it");
                Assert.Equal(("Hello", "Hello"), (Translations.Get("test.hello"), table.GetEntry("test.hello").Value));
                // An empty choice becomes "auto". With the game on en and the system on tr-TR, it
                // resolves to tr.
                Translations.SetLanguage("");
                Assert.Equal(("auto", "tr"), (Translations.Choice, Translations.Language));
                Assert.Equal("Merhaba", table.GetEntry("test.hello").Value);
                Assert.Equal(new[] { "it", "auto" }, saved);

                // Under auto, moving the game locale to fr-FR switches the table to French.
                LocalizationSettings.SelectedLocale = Locale.CreateLocale("fr-FR");
                Assert.Equal("Bonjour", table.GetEntry("test.hello").Value);
                table.GetEntry("test.hello").Value = "reloaded by the game";
                // Starting the world pushes the texts again, overwriting what the game reloaded.
                Start(devMode: false);
                Assert.Equal("Bonjour", table.GetEntry("test.hello").Value);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
                LocalizationSettings.SelectedLocale = null;
                // Puts the static language state back for the other tests.
                Translations.SetLanguage("en");
            }
        }

        [Fact]
        public void TextsFallBackToEnglishThenFrenchAndUnknownChoicesAndLanguagesToDetection()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
                // The unknown choice "xx" is kept as Choice, while detection from ja-JP ends at
                // English.
                Translations.SetLanguage("xx");
                Assert.Equal(("xx", "en", false), (Translations.Choice, Translations.Language, Translations.IsFrench()));
                // An unknown key returns the key itself.
                Assert.Equal("test.unknown", Translations.Get("test.unknown"));
                // An empty English text falls back to the French one.
                Assert.Equal("Salut", Translations.Text("Salut", ""));

                Translations.SetLanguage("es");
                // Spanish is empty in this call, so English is used; in the next call the named es
                // text wins.
                Assert.Equal("Hi", Translations.Text("Salut", "Hi", "Hallo", ""));
                Assert.Equal("Hola", Translations.Text("Salut", "Hi", es: "Hola"));
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
                Translations.SetLanguage("en");
            }
        }
    }
}
