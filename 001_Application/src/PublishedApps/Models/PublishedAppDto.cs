/*
 * A published app as received in JSON: resource id, app name, pooled group name read from "name",
 * and an icon decoded by Base64Converter. The virtual names let subclasses remap their JSON keys.
 */
using System;
using Application.Converters;
using AutoMapper;
using Newtonsoft.Json;

namespace Application.PublishedApps.Models
{
    public class PublishedAppDto
    {
        public Guid ResourceId { get; set; }

        [JsonProperty("appName")]
        public virtual string Name { get; set; }

        [JsonProperty("name")]
        public virtual string PooledGroupName { get; set; }

        [JsonConverter(typeof(Base64Converter))]
        [IgnoreMap]
        public byte[] Icon { get; set; }
    }
}
