/*
 * Customer-side JSON view of a published app: it maps the inherited pooled group name from
 * "resourceName" instead of "name", and adds an active flag, a domain and counts of assigned
 * groups and users.
 */
using Application.PublishedApps.Models;
using Newtonsoft.Json;

namespace Application.Apps.Models
{
    public class CustomerPublishedAppDto : PublishedAppDto
    {
        [JsonProperty("appName")]
        public override string Name { get; set; }

        [JsonProperty("resourceName")]
        public override string PooledGroupName { get; set; }

        public bool IsActive { get; set; }

        [JsonProperty("domain")]
        public string DomainName { get; set; }
        
        [JsonProperty("assignedGroupCount")]
        public int NumberOfGroups { get; set; }

        [JsonProperty("assignedUserCount")]
        public int NumberOfUsers { get; set; }
    }
}
