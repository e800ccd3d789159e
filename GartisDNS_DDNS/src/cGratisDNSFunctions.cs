/*
 * Keeps the configuration sets as one XML-serialized list in a file under the common application
 * data folder, and sends a set to its DDNS gateway. LoadSettings either replaces the caller's list
 * or copies only LastUpdated and LastResponse into it. SaveLastResponse and SaveUpdateTime each
 * read the whole file, change one set and write the whole list back, so they change what is
 * stored, not unsaved edits. Every store method catches exceptions and reports them as false plus
 * a message through errorText, while UpdateToGratisDNS lets them propagate. When no file exists,
 * reads get ten default sets, which are not written until a save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace GDS.Web
{
    /// <summary>
    /// The settings store shared by the window and the service, and the update call to the DDNS gateway.
    /// </summary>
    public static class cGratisDNSFunctions
    {
        /// <summary>
        /// The window writes this file and the service, another process, reads it.
        /// </summary>
        public static readonly string SettingsFile =
            Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                      "GartisDNS_DDNS"), "settings.xml");

        /// <summary>
        /// One serializer for List&lt;GDSDDNSValues&gt;, built once and reused by every read and
        /// write, so the file's root element is the list itself.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(List<GDSDDNSValues>));

        /// <summary>
        /// With JustDynamic false, values may be null because it is replaced. With true it must
        /// hold a list, and sets are paired by index up to the shorter count, so 10 edited and 3
        /// stored sets refresh only sets 0 to 2; a null list then throws inside the try and gives
        /// false.
        /// </summary>
        public static bool LoadSettings(ref List<GDSDDNSValues> values, bool JustDynamic, ref string errorText)
        {
            try
            {
                List<GDSDDNSValues> stored = ReadSettings();
                if (!JustDynamic)
                {
                    values = stored;
                    return true;
                }

                // Only the values that an update changes are refreshed; the others stay as edited.
                for (int i = 0; i < values.Count && i < stored.Count; i++)
                {
                    values[i].LastUpdated = stored[i].LastUpdated;
                    values[i].LastResponse = stored[i].LastResponse;
                }
                return true;
            }
            catch (Exception ex)
            {
                // errorText is written only on failure; a successful call leaves whatever the
                // caller put there.
                errorText = ex.Message;
                return false;
            }
        }

        public static bool SaveSettings(List<GDSDDNSValues> values, ref string errorText)
        {
            try
            {
                WriteSettings(values);
                return true;
            }
            catch (Exception ex)
            {
                errorText = ex.Message;
                return false;
            }
        }

        public static bool SaveLastResponse(int index, string response, ref string errorText)
        {
            return ChangeStoredSet(index, set => set.LastResponse = response, ref errorText);
        }

        public static bool SaveUpdateTime(int index, DateTime time, ref string errorText)
        {
            return ChangeStoredSet(index, set => set.LastUpdated = time, ref errorText);
        }

        /// <summary>
        /// Reads the file, changes the one set and writes it back.
        /// </summary>
        private static bool ChangeStoredSet(int index, Action<GDSDDNSValues> change, ref string errorText)
        {
            try
            {
                List<GDSDDNSValues> stored = ReadSettings();
                // The index points into the stored list; out of range it throws
                // ArgumentOutOfRangeException, caught below. With no file, the ten defaults are
                // changed and all ten are written.
                change(stored[index]);
                WriteSettings(stored);
                return true;
            }
            catch (Exception ex)
            {
                errorText = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Sends the set to its gateway URL and keeps the answer in LastResponse. A failed request throws.
        /// </summary>
        public static void UpdateToGratisDNS(int index, ref List<GDSDDNSValues> values)
        {
            GDSDDNSValues set = values[index];
            StringBuilder url = new StringBuilder(set.URL);
            url.Append(set.URL.Contains("?") ? "&" : "?");
            url.Append("u=").Append(Uri.EscapeDataString(set.Username));
            url.Append("&p=").Append(Uri.EscapeDataString(set.Password));
            url.Append("&d=").Append(Uri.EscapeDataString(set.Domain));
            url.Append("&h=").Append(Uri.EscapeDataString(set.Host));
            if (!string.IsNullOrEmpty(set.IP))
            {
                url.Append("&i=").Append(Uri.EscapeDataString(set.IP));
            }

            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                // DownloadString throws WebException when the gateway can't be reached or answers
                // with an error status, whereas a refusal sent as a normal page becomes
                // LastResponse. The answer stays in the caller's list; storing it is left to
                // SaveLastResponse.
                set.LastResponse = client.DownloadString(url.ToString());
            }
        }

        private static List<GDSDDNSValues> ReadSettings()
        {
            if (!File.Exists(SettingsFile))
            {
                // Nothing saved yet: the ten sets that the window starts with.
                List<GDSDDNSValues> defaults = new List<GDSDDNSValues>();
                for (int i = 0; i <= 9; i++)
                {
                    // Each default is disabled, has empty account fields (so IsValid is false), an
                    // Interval of 576 and LastUpdated at DateTime.MinValue.
                    defaults.Add(new GDSDDNSValues("https://ssl.gratisdns.dk/ddns.phtml", "", "", "", "", "", 576, "",
                                                   false, default(DateTime), false));
                }
                return defaults;
            }

            using (FileStream stream = File.OpenRead(SettingsFile))
            {
                // A file that is not a valid serialized list makes Deserialize throw
                // InvalidOperationException, which the public methods turn into false.
                return (List<GDSDDNSValues>) _serializer.Deserialize(stream);
            }
        }

        private static void WriteSettings(List<GDSDDNSValues> values)
        {
            // Creates the folder on the first save; File.Create truncates an existing file, so the
            // new list replaces the old one entirely.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            using (FileStream stream = File.Create(SettingsFile))
            {
                _serializer.Serialize(stream, values);
            }
        }
    }
}
