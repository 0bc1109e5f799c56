using System;
using Common.Enums;

namespace Domain.CustomerDomain
{
    /// <summary>
    /// One of a service provider's customer domains, with its counts.
    /// </summary>
    public class CustomerDomain
    {
        public Guid Id { get; set; }

        public string DomainName { get; set; }

        public int UsersCount { get; set; }

        public int MachinesCount { get; set; }

        public int ApplicationsCount { get; set; }

        public bool IsAppPublishingEnabled { get; set; }

        public DomainOrigin DomainOrigin { get; set; }

        public bool HasSentries { get; set; }
    }
}
