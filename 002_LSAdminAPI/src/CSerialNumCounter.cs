namespace LSAdminAPI
{
    /// <summary>
    /// How many licences of one serial number (SNID) a pool holds.
    /// </summary>
    public class CSerialNumCounter
    {
        public CSerialNumCounter(uint snID, int count)
        {
            SNID = snID;
            Count = count;
        }

        public uint SNID { get; set; }
        public int Count { get; set; }
    }
}
