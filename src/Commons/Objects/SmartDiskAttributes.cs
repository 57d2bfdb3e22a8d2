namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// One SMART attribute of one disk, as the disk tool reports it.
    /// </summary>
    public class SmartDiskAttributes
    {
        public int AttributeID { get; set; }

        public long AttributeRawHi { get; set; }
    }
}
