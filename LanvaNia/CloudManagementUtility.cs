/*
 * Keeps each service's signed-in account in the per-user settings and reads it back, looking the
 * setting up by the PropName member's name. It also gives the program's name and a file-name
 * helper. SetValue saves straight away, so each change lasts across runs with no separate save
 * call.
 */
using System;
using System.IO;
using System.Reflection;

namespace LanvaNia
{
    /// <summary>
    /// The signed-in account of each service, kept in the user's settings across runs, and small
    /// helpers the cloud fronts share.
    /// </summary>
    public static class CloudManagementUtility
    {
        /// <summary>
        /// Each member name must match a property of LanvaNia.Properties.Settings exactly, because
        /// GetValue and SetValue use name.ToString() as the settings key.
        /// </summary>
        public enum PropName
        {
            BoxEmailAddress,
            DropboxEmailAddress,
            EvernoteEmailAddress,
            GoogleEmailAddress,
            PersonalEmailAddress,
            BusinessEmailAddress
        }

        public static string ApplicationName
        {
            get
            {
                // The entry assembly can be null, for example when the process was started from
                // unmanaged code, so the app domain's friendly name is used instead.
                Assembly entry = Assembly.GetEntryAssembly();
                return entry != null ? entry.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
            }
        }

        public static string GetValue(PropName name)
        {
            return (string)Properties.Settings.Default[name.ToString()];
        }

        public static void SetValue(PropName name, string value)
        {
            Properties.Settings.Default[name.ToString()] = value;
            // Save writes every changed user-scoped setting, not only this one.
            Properties.Settings.Default.Save();
        }

        public static void ResetValue(PropName name, string value)
        {
            // This stores the given value in the same way as SetValue.
            SetValue(name, value);
        }

        public static string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }
    }
}
