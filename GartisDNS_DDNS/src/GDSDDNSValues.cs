/*
 * Holds one DDNS configuration set as public settable properties, which XmlSerializer writes and
 * reads through the parameterless constructor; the eleven-argument constructor sets every property
 * at once, and IsValid checks the fields that an update call builds its query from.
 */
using System;

namespace GDS.Web
{
    /// <summary>
    /// One DDNS configuration set, as edited in the window and sent by the service.
    /// </summary>
    public class GDSDDNSValues
    {
        public string URL { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string Host { get; set; }
        public string IP { get; set; }
        public int Interval { get; set; }
        public string LastResponse { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// The sets made when no settings file exists carry default(DateTime) here, that is
        /// DateTime.MinValue.
        /// </summary>
        public DateTime LastUpdated { get; set; }
        public bool ServiceImmediateUpdate { get; set; }

        // Needed by XmlSerializer.
        public GDSDDNSValues()
        {
        }

        public GDSDDNSValues(string URL, string Username, string Password, string Domain, string Host, string IP,
                             int Interval, string LastResponse, bool Enabled, DateTime LastUpdated,
                             bool ServiceImmediateUpdate)
        {
            this.URL = URL;
            this.Username = Username;
            this.Password = Password;
            this.Domain = Domain;
            this.Host = Host;
            this.IP = IP;
            this.Interval = Interval;
            this.LastResponse = LastResponse;
            this.Enabled = Enabled;
            this.LastUpdated = LastUpdated;
            this.ServiceImmediateUpdate = ServiceImmediateUpdate;
        }

        /// <summary>
        /// True when everything the gateway needs is filled; IP is optional.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // string.IsNullOrEmpty treats null and "" alike, so a whitespace-only field still
                // counts as filled; IP is not checked, and an empty IP only drops the i parameter
                // from the update URL. Example: set 0 of the tests turns false once Domain is set
                // to "".
                return !string.IsNullOrEmpty(URL) && !string.IsNullOrEmpty(Username) &&
                       !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(Domain) &&
                       !string.IsNullOrEmpty(Host);
            }
        }
    }
}
