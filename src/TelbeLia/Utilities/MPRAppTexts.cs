using System.IO;
using TelbeLia.Files;

namespace TelbeLia.Utilities
{
    /// <summary>
    /// The numbered texts of the current language: Lang/&lt;language&gt;/AlbumFTPUploaderTexts.txt,
    /// "[TEXTS]" lines "number=text" ("\n" stands for a line break) and "[SETTINGS] RightToLeft=1"
    /// for languages read from right to left.
    /// </summary>
    public static class MPRAppTexts
    {
        public const string TextsFileName = "AlbumFTPUploaderTexts.txt";

        private static CfgFileParser m_texts = new CfgFileParser();

        // Throws when the language's texts cannot be read.
        public static void Init(string langRoot, string language)
        {
            string folder = Path.Combine(langRoot, language);
            CfgFileParser texts = new CfgFileParser();
            if (!texts.OpenFile(Path.Combine(folder, TextsFileName), FileMode.Open))
                throw new FileNotFoundException("No language texts in " + folder);
            m_texts = texts;
            ApplicationTexts.LangRoot = langRoot;
            ApplicationTexts.LangFolder = folder;
            ApplicationTexts.Global.RightToLeft = texts.GetData("SETTINGS", "RightToLeft") == "1";
        }

        internal static string GetText(int id)
        {
            return m_texts.GetData("TEXTS", id.ToString()).Replace("\\n", "\n");
        }
    }
}
