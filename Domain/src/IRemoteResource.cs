using System;

namespace Domain
{
    /// <summary>
    /// Something the user can connect to: a machine's desktop or a published application.
    /// </summary>
    public interface IRemoteResource
    {
        Guid Id { get; }

        string Name { get; }

        bool IsApplication { get; }
    }
}
