using System;

namespace Domain.PublishedApp
{
    /// <summary>
    /// An application published from a machine pool. It is reached by its resource id.
    /// </summary>
    public class PublishedApp : IRemoteResource
    {
        public string Name { get; set; }

        public Guid ResourceId { get; set; }

        public Guid Id => ResourceId;

        public bool IsApplication => true;
    }
}
