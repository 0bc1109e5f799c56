/*
 * Compression for redirected video, with display labels; High is 0, so an unset value reads as
 * High.
 */
using System.ComponentModel;

namespace Domain.Rdp
{
    public enum RedirectedVideoCompression
    {
        [Description("High compression")]
        High = 0,
        [Description("Medium compression")]
        Medium = 1,
        [Description("Low compression")]
        Low = 2,
    }
}
