/*
 * State of one sentry host: its name, version, last response time and online flag, with camel-case
 * JSON names.
 */
using System;
using Newtonsoft.Json;

namespace Application.Dto
{
    public class Sentry
    {
        [JsonProperty("hostName")]
        public string HostName { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("lastResponse")]
        public DateTimeOffset LastResponse { get; set; }

        [JsonProperty("isOnline")]
        public bool IsOnline { get; set; }
    }
}
