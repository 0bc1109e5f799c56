/*
 * Short domain entry for the sign-in shortcut.
 */
using System;
using Application.Context;
using Newtonsoft.Json;

namespace Application.Dto
{
    /// <summary>
    ///     DTO class for the signin shortcut
    /// </summary>
    public class DomainShortDataDto
    {
        private static readonly string DefaultDomainName = "My Settings";
        /// <summary>
        /// Builds a new instance on every read, with UserId taken from ApplicationContext.Instance
        /// at that moment and the fixed default name; DomainId stays Guid.Empty.
        /// </summary>
        public static DomainShortDataDto UserData => new DomainShortDataDto
        {
            UserId = ApplicationContext.Instance.UserId,
            DnsName = DefaultDomainName
        };

        /// <summary>
        /// Serialized under the JSON name "Id".
        /// </summary>
        [JsonProperty("Id")] 
        public Guid DomainId { get; set; }

        public string DnsName { get; set; }

        /// <summary>
        /// UserId is kept out of the JSON.
        /// </summary>
        [JsonIgnore] 
        public Guid UserId { get; set; }
    }
}
