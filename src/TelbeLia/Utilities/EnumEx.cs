using System;

namespace TelbeLia.Utilities
{
    /// <summary>
    /// Enums as texts: ToLangString gives the language text whose number is the member's value,
    /// ToFileString and FromFileString the form kept in the program's INI files.
    /// </summary>
    public static class EnumEx
    {
        // string.Empty when the language has no text for the value.
        public static string ToLangString(this Enum value)
        {
            return MPRAppTexts.GetText(Convert.ToInt32(value));
        }

        public static string ToFileString(this Enum value)
        {
            return value.ToString();
        }

        // Throws on text that names no member of the enum.
        public static object FromFileString(Type enumType, string text)
        {
            object value = Enum.Parse(enumType, text);
            if (!Enum.IsDefined(enumType, value))
                throw new ArgumentException("'" + text + "' is not a " + enumType.Name);
            return value;
        }
    }
}
