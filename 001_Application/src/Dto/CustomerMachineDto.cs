/*
 * Property bag for one machine in a customer's machine list. The UsedImplicitly annotation marks
 * all of its members as used without direct references in code.
 */
using System;
using Common.Enums;
using JetBrains.Annotations;

namespace Application.Dto
{
    /// <summary>
    ///     DTO class for customer machines
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class CustomerMachineDto
    {
        public Guid Id { get; set; }

        public string Hostname { get; set; }

        public string IP { get; set; }

        /// <summary>
        /// Annotated CanBeNull, so readers must handle a missing DNS domain name.
        /// </summary>
        [CanBeNull]
        public string DNSDomainName { get; set; }

        public bool IsServer { get; set; }

        public int AssignedUserCount { get; set; }

        public int AssignedGroupCount { get; set; }

        public bool IsActive { get; set; }

        public bool IsPooled { get; set; }

        public bool IsAzureJoined { get; set; }

        /// <summary>
        /// Records which MachineOrigin reported this machine.
        /// </summary>
        public MachineOrigin ReportedBy { get; set; }
    }
}
