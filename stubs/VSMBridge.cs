// Stand-in for the macOS login-items bridge (VSMBridge), which is not available here. It keeps
// the login items as the lines of LoginItems.txt in the user's application-data folder instead of
// registering them with macOS.
using System;
using System.Collections.Generic;
using System.IO;

namespace VSMBridge
{
    public static class XCode
    {
        private static string ItemsPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LoginItems.txt"); }
        }

        public static void AddToLoginItems(string path)
        {
            List<string> items = ReadItems();
            if (!items.Contains(path))
                items.Add(path);
            File.WriteAllLines(ItemsPath, items.ToArray());
        }

        public static void RemoveFromLoginItems(string path)
        {
            List<string> items = ReadItems();
            items.Remove(path);
            File.WriteAllLines(ItemsPath, items.ToArray());
        }

        private static List<string> ReadItems()
        {
            return File.Exists(ItemsPath) ? new List<string>(File.ReadAllLines(ItemsPath)) : new List<string>();
        }
    }
}
