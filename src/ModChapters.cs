namespace LycansMods.Shared
{
    // Chapitres du codex : un mod rattache ses sections à un chapitre
    // (ModConfigSection.Chapter) et peut ajouter du texte riche (Wiki).
    public static class ModChapters
    {
        public const string Roles = "roles";
        public const string Potions = "potions";
        public const string Items = "items";
        public const string World = "world";
        public const string Rules = "rules";
        public const string Players = "players";

        // Chapitre des sections natives.
        public const string NativeGroup = "native";

        // Ordre des chapitres : les rôles d'abord, en fin les joueurs.
        public static readonly string[] All = { Roles, Potions, Items, World, Rules, Players };
    }
}
