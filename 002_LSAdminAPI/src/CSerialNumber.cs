using System;
using System.Collections.Generic;

namespace LSAdminAPI
{
    /// <summary>
    /// A serial number as the server reports it. MaintenanceExtenders is never assigned by
    /// convertSerialNumber, only filled, so it starts empty.
    /// </summary>
    public class CSerialNumber
    {
        public uint ID { get; set; }
        public string SerialNumber { get; set; }
        public int NumLicenses { get; set; }
        public Products Product { get; set; }
        public SerialNumberTypes Type { get; set; }
        public bool Enabled { get; set; }
        public bool Expired { get; set; }
        public bool Evaluation { get; set; }
        public int Version { get; set; }
        public DateTime SerialNumberDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public List<string> MaintenanceExtenders { get; } = new List<string>();
    }
}
