/*
 * Reads and writes a form's translatable texts by reflection. GetDialogTexts stores the title
 * under "$this" and each non-empty Text of the form's component fields in Texts, keyed by field
 * name, and SetDialogTexts puts such a list back onto a form. Both go through TextHolders, which
 * keeps only fields holding a component with a writable string Text, so the names written out are
 * the same names looked up when reading in.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using TelbeLia.Files;

namespace TelbeLia.Utilities
{
    /// <summary>
    /// The texts of one dialog: its title and the Text of every control, menu item, list column
    /// and tray icon that the form holds in a field, named by that field.
    /// </summary>
    public class GUITexts
    {
        internal readonly List<CfgFileParser.CfgEntry> Texts = new List<CfgFileParser.CfgEntry>();

        public void GetDialogTexts(Form form)
        {
            // Clearing first makes a second call on another form replace the list instead of
            // mixing two dialogs' texts.
            Texts.Clear();
            Texts.Add(new CfgFileParser.CfgEntry { Name = "$this", Data = form.Text });
            foreach (KeyValuePair<string, object> holder in TextHolders(form))
            {
                // TextProperty cannot return null here, because TextHolders only keeps values for
                // which it found a writable Text.
                string text = (string)TextProperty(holder.Value).GetValue(holder.Value, null);
                if (!string.IsNullOrEmpty(text))
                    Texts.Add(new CfgFileParser.CfgEntry { Name = holder.Key, Data = text });
            }
        }

        internal static void SetDialogTexts(Form form, List<CfgFileParser.CfgEntry> texts)
        {
            Dictionary<string, object> holders = TextHolders(form);
            foreach (CfgFileParser.CfgEntry text in texts)
            {
                object holder;
                if (text.Name == "$this")
                    form.Text = text.Data;
                else if (holders.TryGetValue(text.Name, out holder))
                    TextProperty(holder).SetValue(holder, text.Data, null);
            }
        }

        private static Dictionary<string, object> TextHolders(Form form)
        {
            Dictionary<string, object> holders = new Dictionary<string, object>();
            foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Fields typed as a Form are left out, so another form's title is never taken as
                // one of this form's texts.
                if (!typeof(Component).IsAssignableFrom(field.FieldType) || typeof(Form).IsAssignableFrom(field.FieldType))
                    continue;
                object value = field.GetValue(form);
                if (value != null && TextProperty(value) != null)
                    holders[field.Name] = value;
            }
            return holders;
        }

        private static PropertyInfo TextProperty(object holder)
        {
            PropertyInfo text = holder.GetType().GetProperty("Text", typeof(string));
            return text != null && text.CanWrite ? text : null;
        }
    }
}
