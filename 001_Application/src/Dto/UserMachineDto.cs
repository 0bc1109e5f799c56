/*
 * Machine entry in a user's own list. It has the same shape as the customer machine DTO without
 * the server flag and assignment counts, and it spells Ip differently.
 */
using System;
using Common.Enums;
using JetBrains.Annotations;

namespace Application.Dto
{
    /// <summary>
    ///     DTO class for user machines
    /// </summary>
    public class UserMachineDto
    {
        public Guid Id { get; set; }

        public string Hostname { get; set; }

        public string Ip { get; set; }

        /// <summary>
        /// Annotated CanBeNull, so readers must handle a missing DNS domain name.
        /// </summary>
        [CanBeNull]
        public string DNSDomainName { get; set; }

        public bool IsActive { get; set; }

        public bool IsPooled { get; set; }

        public bool IsAzureJoined { get; set; }

        public MachineOrigin ReportedBy { get; set; }
    }
}
