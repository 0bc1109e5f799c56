using System;
using Common.Enums;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Application.Dto
{
    /// <summary>
    ///     DTO class for customer domains
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class CustomerDomainDto
    {
        /// <summary>
        ///     The domain id.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        ///     The domain name.
        /// </summary>
        [JsonProperty("dnsName")]
        public string DomainName { get; set; }

        /// <summary>
        ///     Users count in this domain.
        /// </summary>
        [JsonProperty("usersCount")]
        public int UsersCount { get; set; }

        /// <summary>
        ///     Machines count in this domain.
        /// </summary>
        [JsonProperty("machinesCount")]
        public int MachinesCount { get; set; }

        /// <summary>
        ///     Applications count in this domain.
        /// </summary>
        [JsonProperty("applicationsCount")]
        public int ApplicationsCount { get; set; }

        /// <summary>
        ///     Indicates if app publishing is enabled.
        /// </summary>
        [JsonProperty("isAppPublishingEnabled")]
        public bool IsAppPublishingEnabled { get; set; }

        /// <summary>
        ///     Indicates if domain is synced with AzureAd.
        /// </summary>
        [Obsolete("Use DomainOrigin instead.")]
        [JsonProperty("isAzureAdEnabled")]
        public bool IsAzureAdEnabled { get; set; }

        /// <summary>
        ///     Indicates domain origin
        /// </summary>
        [JsonProperty("origin")]
        public DomainOrigin DomainOrigin { get; set; }

        /// <summary>
        ///     Sentries that assigned with this domain.
        ///     null by default.
        /// </summary>
        [CanBeNull]
        [JsonProperty("sentries")]
        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public Sentry[] Sentries { get; set; }
    }
}
