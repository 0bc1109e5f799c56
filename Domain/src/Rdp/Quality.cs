/*
 * Session picture quality from Low 1 to High 3, each with a display label.
 */
using System.ComponentModel;

namespace Domain.Rdp
{
    public enum Quality
    {
        [Description("Low")]
        Low = 1,
        [Description("Medium")]
        Medium = 2,
        [Description("High")]
        High = 3,
    }
}
