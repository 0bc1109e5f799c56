/*
 * Enumerations for view filters, ordering and step state. Only Assigned and Kind carry Description
 * attributes, so EnumExtensions.GetDescription gives their display text. The other enums fall back
 * to their member names.
 */
using System.ComponentModel;

namespace Presentation.Core.Helpers
{
    public enum Assigned
    {
        [Description("My Computers")]
        My,
        [Description("All Computers")]
        All
    };
    public enum DataViewType
    {
        Machines,
        Apps,
        Domains
    }
    public enum EnterVerificationCodeStepViewState
    {
        NoneStep,
        FirstStep,
        SecondStep,
        ThirdStep
    }

    public enum Fields
    {
        RdpStatus,
        AppName,
        DnsName,
        Hostname,
        ResourceName,
        MachineType
    }

    public enum Kind
    {
        [Description("Pooled Computers")]
        Pooled,
        [Description("Non-Pooled Computers")]
        NonPooled,
        /// <summary>
        /// Kind.All and Assigned.All share the text "All Computers", so the description alone does
        /// not tell which enum a value came from.
        /// </summary>
        [Description("All Computers")]
        All
    };

    public enum OrderBy
    {
        Asc,
        Desc
    }
}
