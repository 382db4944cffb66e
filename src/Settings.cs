/*
 * Wraps the application's generated Properties.Settings.Default store in static helpers that carry
 * scalar options as string key/value pairs and keep per-lens entries in StringCollections. Scalar
 * values go out through RetrieveSettings, which turns booleans and integers into text, and come
 * back through SetSettings or SetSettingForKey, which parse them again; both use the same fourteen
 * keys, so a dictionary read out can be written straight back. Lens entries are strings that begin
 * with the lens name and ';', and are found, replaced or appended by that prefix. Changes stay in
 * memory until WriteSettings saves them. Most failures are swallowed and show up as an empty
 * string, null, false or a partial dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Prefs
{
    public class Settings
    {

        /// <summary>
        /// Builds a fresh dictionary on each call. When FirstRun is set, it first calls Upgrade,
        /// clears the flag and saves, so that step runs only until a save succeeds. A failure there
        /// is ignored and reading goes on.
        /// </summary>
        public static Dictionary<string, string> RetrieveSettings()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            try
            {
                if (Properties.Settings.Default.FirstRun)
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.FirstRun = false;
                    Settings.WriteSettings();
                }

            }
            catch
            {
                // do nothing   
            }

            // If one property read throws, adding stops at that key. The caller then gets a
            // partial dictionary holding only the earlier keys, not an exception.
            try
            {
                settings.Add("FocusInFineString", Properties.Settings.Default.FocusInFineString);
                settings.Add("FocusInCourseString", Properties.Settings.Default.FocusInCourseString);
                settings.Add("FocusOutFineString", Properties.Settings.Default.FocusOutFineString);
                settings.Add("FocusOutCourseString", Properties.Settings.Default.FocusOutCourseString);
                settings.Add("ApertureOpenString", Properties.Settings.Default.ApertureOpenString);
                settings.Add("ApertureCloseString", Properties.Settings.Default.ApertureCloseString);
                settings.Add("DistanceUnits", Properties.Settings.Default.DistanceUnits);
                // bool.ToString gives "True" or "False", and integers give decimal text.
                // SetSettingForKey parses both forms back with Convert.
                settings.Add("RememberWindowPosition", Properties.Settings.Default.RememberWindowPosition.ToString());
                settings.Add("ExtendedBaudSearch", Properties.Settings.Default.ExtendedBaudSearch.ToString());
                settings.Add("AutoSearchOnStart", Properties.Settings.Default.AutoSearchOnStart.ToString());
                settings.Add("ApertureSpeed", Properties.Settings.Default.ApertureSpeed.ToString());
                settings.Add("WindowPositionX", Properties.Settings.Default.WindowPositionX.ToString());
                settings.Add("WindowPositionY", Properties.Settings.Default.WindowPositionY.ToString());
                settings.Add("WindowState", Properties.Settings.Default.WindowState.ToString());
            }
            catch
            {
                // do nothing   
            }
            return settings;
        }

        /// <summary>
        /// Returns null when reading the property fails, so callers have to check for null as well
        /// as for an empty collection.
        /// </summary>
        public static StringCollection RetrievePortsToIgnore()
        {
            try
            {
                return Properties.Settings.Default.PortsToIgnore;
            }
            catch 
            {
                return null;
            }
        }

        public static StringCollection RetrieveDistanceStopsCollection()
        {
            try
            {
                return Properties.Settings.Default.DistanceStops;
            }
            catch
            {
                return null;
            }
        }

        public static StringCollection RetrieveFocusPresetsCollection()
        {
            try
            {
                return Properties.Settings.Default.FocusPresets;
            }
            catch
            {
                return null;
            }
        }

        public static StringCollection RetrieveAperturePresetsCollection()
        {
            try
            {
                return Properties.Settings.Default.AperturePresets;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Both outputs are set to null first. If the second read throws, focus keeps the
        /// collection it already got and aperture stays null.
        /// </summary>
        public static void RetrievePresetCollections(out StringCollection focus, out StringCollection aperture)
        {
            focus = null;
            aperture = null;
            try
            {
                focus = Properties.Settings.Default.FocusPresets;
                aperture = Properties.Settings.Default.AperturePresets;
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Saves everything that the Set and Store methods changed in memory. Any exception is
        /// turned into a false result.
        /// </summary>
        public static bool WriteSettings()
        {
            try
            {
                Properties.Settings.Default.Save();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unknown keys fall through the switch in SetSettingForKey and change nothing. This method
        /// does not save.
        /// </summary>
        public static void SetSettings(Dictionary<string, string> settings)
        {
            if (settings == null)
                return;

            foreach (String key in settings.Keys)
            {
                // The lookup always finds the key, because the key comes from the same dictionary.
                // A null value becomes "": string settings are set to "", while Convert fails on
                // "" for bool and int settings, so those keep their old value.
                SetSettingForKey(key, GetSettingForKey(settings, key));
            }
        }

        /// <summary>
        /// A null argument leaves the stored list unchanged. The new list is held in memory until
        /// WriteSettings is called.
        /// </summary>
        public static void SetPortsToIgnore(StringCollection ports)
        {
            if (ports == null)
                return;

            Properties.Settings.Default.PortsToIgnore = ports;
        }

        public static bool AreLensParmsStored(string lens_name)
        {
            StringCollection dist_stops = Properties.Settings.Default.DistanceStops;
            if (dist_stops == null)
                return false;
            for (int i = 0; i < dist_stops.Count; i++)
            {
                // The first entry whose text begins with lens_name and the ';' that starts the
                // parameters counts as that lens's entry, so a lens whose name only begins another
                // lens's name does not match it. Entries keep the order in which they were added.
                if (dist_stops[i].StartsWith(lens_name + ";"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// When no entry matches, lens_name + parms_string is appended, and the collection is
        /// created first if it is null. The entry can only be matched again if parms_string starts
        /// with ';'. For example, lens "50mm" with ";1;2" is stored as "50mm;1;2".
        /// </summary>
        public static void StoreFocusPreset(string lens_name, string parms_string)
        {
            StringCollection focus_presets = Properties.Settings.Default.FocusPresets;
            if (focus_presets != null)
            {
                for (int i = 0; i < focus_presets.Count; i++)
                {
                    if (focus_presets[i].StartsWith(lens_name + ";"))
                    {
                        // Replaces the first entry whose text begins with lens_name and ';', so each
                        // lens keeps one focus preset. The change stays in memory until
                        // WriteSettings saves it.
                        Properties.Settings.Default.FocusPresets[i] = lens_name + parms_string;
                        return;
                    }
                }
            }
            if (focus_presets == null)
            {
                Properties.Settings.Default.FocusPresets = new StringCollection();
            }
            Properties.Settings.Default.FocusPresets.Add(lens_name + parms_string);
        }

        /// <summary>
        /// Works like StoreFocusPreset but on AperturePresets, with the same need for parms_string
        /// to begin with ';'.
        /// </summary>
        public static void StoreAperturePreset(string lens_name, string parms_string)
        {
            StringCollection ap_presets = Properties.Settings.Default.AperturePresets;
            if (ap_presets != null)
            {
                for (int i=0; i<ap_presets.Count; i++)
                {
                    if (ap_presets[i].StartsWith(lens_name + ";"))
                    {
                        // Replaces the first entry whose text begins with lens_name and ';', so each
                        // lens keeps one aperture preset. The change stays in memory until
                        // WriteSettings saves it.
                        Properties.Settings.Default.AperturePresets[i] = lens_name + parms_string;
                        return;
                    }
                }
            }
            if (ap_presets == null)
            {
                Properties.Settings.Default.AperturePresets = new StringCollection();
            }
            Properties.Settings.Default.AperturePresets.Add(lens_name + parms_string);
        }

        /// <summary>
        /// Uses AreLensParmsStored to choose between replacing and appending. The replace path then
        /// searches again with the same prefix test to find the index. A new entry is lens_name +
        /// parms_string, so parms_string should begin with ';' for later lookups to match it.
        /// </summary>
        public static void StoreLensParms(string lens_name, string parms_string)
        {
            StringCollection dist_stops = Properties.Settings.Default.DistanceStops;
            if (AreLensParmsStored(lens_name))
            {
                for (int i = 0; i < dist_stops.Count; i++)
                {
                    if (dist_stops[i].StartsWith(lens_name + ";"))
                    {
                        Properties.Settings.Default.DistanceStops[i] = lens_name + parms_string;
                        return;
                    }
                }
                return;
            }
            if (dist_stops == null)
            {
                Properties.Settings.Default.DistanceStops = new StringCollection();
            }
            Properties.Settings.Default.DistanceStops.Add(lens_name + parms_string);
        }

        /// <summary>
        /// Whatever value parms_string holds on entry is overwritten in both paths.
        /// Substring(lens_name.Length) keeps the leading ';': with the stored entry "50mm;1;2" and
        /// lens "50mm", the result is ";1;2". When no entry matches, the result is "" and false.
        /// </summary>
        public static bool RetrieveLensParms(string lens_name, ref string parms_string)
        {
            if (AreLensParmsStored(lens_name))
            {
                StringCollection dist_stops = Properties.Settings.Default.DistanceStops;
                for (int i = 0; i < dist_stops.Count; i++)
                {
                    if (dist_stops[i].StartsWith(lens_name + ";"))
                    {
                        parms_string = dist_stops[i].Substring(lens_name.Length);
                        break;
                    }
                }
                return true;
            }
            parms_string = "";
            return false;
        }

        /// <summary>
        /// Replaces the whole DistanceStops collection rather than merging into it. A null argument
        /// is ignored.
        /// </summary>
        public static void SetDistanceStopsCollection(StringCollection distance_stops)
        {
            if (distance_stops == null)
                return;

            Properties.Settings.Default.DistanceStops = distance_stops;
        }

        /// <summary>
        /// Reads every setting through RetrieveSettings on each call, so it may also run the
        /// first-run step. It returns "" for a null key, an unknown key, or a key left out because
        /// reading failed.
        /// </summary>
        public static string GetSettingForKey(string key)
        {
            if (key == null)
                return "";

            string ret = "";
            Dictionary<string, string> settings = Settings.RetrieveSettings();
            if (settings.TryGetValue(key, out ret))
            {
                return ret;
            }
            return "";
        }

        /// <summary>
        /// Looks only in the given dictionary and does not touch the store. It returns "" when the
        /// key is missing or either argument is null.
        /// </summary>
        private static string GetSettingForKey(Dictionary<string, string> settings, string key)
        {
            if (settings == null || key == null)
                return "";

            string ret = "";
            if (settings.TryGetValue(key, out ret))
            {
                return ret;
            }
            return "";
        }

        /// <summary>
        /// A null key or value does nothing, and an unknown key matches no case. A parse failure is
        /// caught, so the previous value stays: for example, "WindowPositionX" with "abc" throws
        /// FormatException and nothing changes.
        /// </summary>
        public static void SetSettingForKey(string key, string setting) 
        {
            if (key == null || setting == null)
                return;

            try
            {
                switch (key)
                {
                    case "FocusInFineString":
                        Properties.Settings.Default.FocusInFineString = setting;
                        break;
                    case "FocusInCourseString":
                        Properties.Settings.Default.FocusInCourseString = setting;
                        break;
                    case "FocusOutFineString":
                        Properties.Settings.Default.FocusOutFineString = setting;
                        break;
                    case "FocusOutCourseString":
                        Properties.Settings.Default.FocusOutCourseString = setting;
                        break;
                    case "ApertureOpenString":
                        Properties.Settings.Default.ApertureOpenString = setting;
                        break;
                    case "ApertureCloseString":
                        Properties.Settings.Default.ApertureCloseString = setting;
                        break;
                    case "DistanceUnits":
                        Properties.Settings.Default.DistanceUnits = setting;
                        break;
                    case "RememberWindowPosition":
                        // Convert.ToBoolean accepts "true" and "false" in any letter case. Text
                        // such as "1" or "yes" throws and is ignored.
                        Properties.Settings.Default.RememberWindowPosition = Convert.ToBoolean(setting);
                        break;
                    case "ExtendedBaudSearch":
                        Properties.Settings.Default.ExtendedBaudSearch = Convert.ToBoolean(setting);
                        break;
                    case "AutoSearchOnStart":
                        Properties.Settings.Default.AutoSearchOnStart = Convert.ToBoolean(setting);
                        break;
                    case "ApertureSpeed":
                        // Text outside the Int32 range, such as "99999999999", raises
                        // OverflowException. The catch below absorbs it, so ApertureSpeed keeps
                        // its previous value.
                        Properties.Settings.Default.ApertureSpeed = Convert.ToInt32(setting);
                        break;
                    case "WindowPositionX":
                        Properties.Settings.Default.WindowPositionX = Convert.ToInt32(setting);
                        break;
                    case "WindowPositionY":
                        Properties.Settings.Default.WindowPositionY = Convert.ToInt32(setting);
                        break;
                    case "WindowState":
                        Properties.Settings.Default.WindowState = Convert.ToInt32(setting);
                        break;
                }
            }
            catch
            {
                // do nothing
            }
        }
    }
}
