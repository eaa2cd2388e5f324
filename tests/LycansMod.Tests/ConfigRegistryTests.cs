/*
 * Checks ModConfigRegistry. A mod's builder chain records the section's metadata and fields, and
 * each field reads and writes the mod's own value as a float and formats it for display. Sections
 * are listed sorted by name, a repeated name keeps the first registration, and info sections are
 * always on.
 */
using System.Linq;
using LycansMods.Shared;
using Xunit;

namespace LycansMod.Tests
{
    public class ConfigRegistryTests
    {
        /// <summary>
        /// English is set so that Format and Wiki pick the English texts, such as No for false.
        /// </summary>
        public ConfigRegistryTests() => Translations.SetLanguage("en");

        [Fact]
        public void ARegisteredModListsItsFieldsAndTheyReadAndWriteThroughTheMod()
        {
            bool on = true;
            int count = 2, mode = 0;
            float speed = 1.5f;
            ModConfigRegistry.RegisterMod("Lycans Registry Test", () => true, v => { })
                .Chapter(ModChapters.Roles, "intro")
                .Wiki("texte", "text")
                .InGroup("group")
                .ForRole("wolf")
                .AddBool("On", () => on, v => on = v)
                .AddInt("Count", () => count, v => count = v, 0, 5)
                .AddFloat("Speed", () => speed, v => speed = v, 0f, 3f)
                .AddChoice("Mode", new[] { "Calm", "Wild" }, () => mode, v => mode = v);

            ModConfigSection section = ModConfigRegistry.Sections.Single(s => s.ModName == "Lycans Registry Test");
            // The display name drops the Lycans prefix.
            Assert.Equal("Registry Test", section.DisplayName);
            // Wiki keeps the second text, which is the English one under the language set above.
            Assert.Equal(new object[] { ModChapters.Roles, "intro", "text", "group", "wolf", false },
                new object[] { section.ChapterId, section.Description, section.WikiText, section.Group, section.RoleKey, section.IsInfo });

            ModConfigField[] fields = section.Fields.ToArray();
            Assert.Equal(new[] { ModConfigFieldType.Bool, ModConfigFieldType.Int, ModConfigFieldType.Float, ModConfigFieldType.Choice }, fields.Select(f => f.Type));
            // Every field reads as a float: the bool as 1, and the choice as its index.
            Assert.Equal(new[] { 1f, 2f, 1.5f, 0f }, fields.Select(f => f.GetRaw()));
            fields[0].SetRaw(0f);
            // 2.6 rounds to 3 for the int field.
            fields[1].SetRaw(2.6f);
            fields[2].SetRaw(2.25f);
            fields[3].SetRaw(1f);
            Assert.Equal((false, 3, 2.25f, 1), (on, count, speed, mode));
            Assert.Equal(new[] { "No", "3", "2.25", "Wild" }, fields.Select(f => f.Format(f.GetRaw())));
            // A choice ranges over its option indices, 0 to 1 for two options.
            Assert.Equal((0f, 1f), (fields[3].Min, fields[3].Max));
        }

        [Fact]
        public void SectionsAreSortedAndARepeatedNameKeepsTheFirstRegistration()
        {
            bool first = false;
            ModConfigRegistry.RegisterMod("Zz Sort B", () => first, v => first = v);
            ModConfigRegistry.RegisterMod("Zz Sort A", () => true, null);
            // The repeated name keeps the first section, so its getter and setter stay in force;
            // the Flag added here still ends up among its fields.
            ModConfigRegistry.RegisterMod("Zz Sort B", () => true, v => { }).AddBool("Flag", () => true, v => { });

            var names = ModConfigRegistry.Sections.Select(s => s.ModName).Where(n => n.StartsWith("Zz Sort")).ToArray();
            ModConfigSection b = ModConfigRegistry.Sections.Single(s => s.ModName == "Zz Sort B");
            b.SetEnabled(true);

            Assert.Equal(new[] { "Zz Sort A", "Zz Sort B" }, names);
            Assert.True(first);
            Assert.True(b.GetEnabled());
            Assert.Single(b.Fields);
            // With no Chapter call, the section falls under Rules.
            Assert.Equal(ModChapters.Rules, b.ChapterId);
        }

        [Fact]
        public void AnInfoSectionIsAlwaysOnAndHasNoSetter()
        {
            ModConfigSection info = ModConfigRegistry.RegisterInfo("Zz Info");

            Assert.True(ModConfigRegistry.Sections.Single(s => s.ModName == "Zz Info").IsInfo);
            Assert.True(info.GetEnabled());
            // An info section has no enable setter at all.
            Assert.Null(info.SetEnabled);
        }

        [Fact]
        public void FormatFallsBackToTheIndexOutsideTheOptions()
        {
            ModConfigSection section = ModConfigRegistry.RegisterMod("Zz Format", () => true, v => { })
                .AddChoice("Mode", new[] { "Calm" }, () => 0, v => { });
            ModConfigField field = section.Fields[0];

            // An index outside the option list formats as the plain number.
            Assert.Equal("4", field.Format(4f));
            Assert.Equal("-1", field.Format(-1f));
        }
    }
}
