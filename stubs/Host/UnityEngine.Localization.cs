// Stand-in for Unity's Localization package: the game's selected language, which the host sets.
namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code;
    }

    public sealed class Locale
    {
        public LocaleIdentifier Identifier;
        public string LocaleName;

        public Locale(string code, string name)
        {
            Identifier = new LocaleIdentifier { Code = code };
            LocaleName = name;
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public sealed class InitializationOperationHandle
    {
        /// <summary>
        /// Always true in this stub, while Unity's handle completes only once localization has
        /// loaded.
        /// </summary>
        public bool IsDone = true;
    }

    public static class LocalizationSettings
    {
        public static InitializationOperationHandle InitializationOperation { get; } = new();

        public static Locale SelectedLocale = new("en", "English (en)");
    }
}
