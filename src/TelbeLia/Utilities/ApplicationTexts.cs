/*
 * Applies the chosen language's texts to dialogs and can collect dialog texts to write a new
 * language file. ReadDialogTexts loads one INI file. SetDialogTexts looks up the section named by
 * the form's full type name and hands its entries to GUITexts. AddDialogText collects pairs that
 * WriteDialogTexts writes out, one section per type name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using TelbeLia.Files;

namespace TelbeLia.Utilities
{
    /// <summary>
    /// The dialogs' texts of the current language: one INI section a dialog, named by the form's
    /// type, with one "control name=text" line a control ("$this" for the form's title).
    /// </summary>
    public class ApplicationTexts
    {
        /// <summary>
        /// The shared instance that dialogs use and that CultureSupport reads RightToLeft from.
        /// </summary>
        public static readonly ApplicationTexts Global = new ApplicationTexts();

        internal static string LangRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang");
        /// <summary>
        /// This starts at Lang\English next to the program. GetLangFilePath follows any change to
        /// it, but GetEnglishLangFilePath does not.
        /// </summary>
        internal static string LangFolder = Path.Combine(LangRoot, "English");

        public bool RightToLeft = false;

        private CfgFileParser m_dialogTexts = new CfgFileParser();
        private readonly List<KeyValuePair<string, GUITexts>> m_collected = new List<KeyValuePair<string, GUITexts>>();

        public static string GetLangFilePath(string name)
        {
            return Path.Combine(LangFolder, name);
        }

        public static string GetEnglishLangFilePath(string name)
        {
            return Path.Combine(Path.Combine(LangRoot, "English"), name);
        }

        // A missing file leaves the designer's texts on the dialogs.
        public void ReadDialogTexts(string path)
        {
            CfgFileParser texts = new CfgFileParser();
            // New texts replace the old ones only when the file loads, so a failed read keeps the
            // previous language.
            if (texts.OpenFile(path, FileMode.Open))
                m_dialogTexts = texts;
        }

        public void SetDialogTexts(Form form)
        {
            List<CfgFileParser.CfgEntry> texts = m_dialogTexts.GetData(form.GetType().ToString());
            if (texts != null)
                GUITexts.SetDialogTexts(form, texts);
        }

        public void AddDialogText(string typeName, GUITexts texts)
        {
            m_collected.Add(new KeyValuePair<string, GUITexts>(typeName, texts));
        }

        public void WriteDialogTexts(string path)
        {
            CfgFileParser file = new CfgFileParser();
            // Create empties the file, so every earlier text in it is lost.
            if (!file.OpenFile(path, FileMode.Create))
                throw new IOException("Cannot write " + path);
            foreach (KeyValuePair<string, GUITexts> dialog in m_collected)
            {
                foreach (CfgFileParser.CfgEntry text in dialog.Value.Texts)
                    file.SetData(dialog.Key, text.Name, text.Data);
            }
            file.SaveData();
        }
    }
}
