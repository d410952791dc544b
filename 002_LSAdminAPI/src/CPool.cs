using System.Collections.Generic;

namespace LSAdminAPI
{
    /// <summary>
    /// A licence pool. SerialNumbers starts empty, because convertPool reads its Count.
    /// </summary>
    public class CPool
    {
        public uint ID { get; set; }
        public string Name { get; set; }
        public Products Product { get; set; }
        public List<CSerialNumCounter> SerialNumbers { get; set; } = new List<CSerialNumCounter>();
    }
}
