namespace IXVEVO.SupportFramework.Localization
{
    /// <summary>
    /// Texts of the app's string table in the current UI language.
    /// </summary>
    public class Translations
    {
        public static Translations Instance { get; } = new Translations();

        /// <summary>
        /// An unknown key gives the key back.
        /// </summary>
        public string GetTranslationFromKey(string key)
        {
            return ObvoFen.Properties.Resources.ResourceManager.GetString(key) ?? key;
        }
    }
}
