/*
 * A remote machine as a connectable resource: the factory sets only its id, and the setters fill
 * in the rest. Name reads MachineName, and IsApplication is always false, which sets a machine
 * apart from a published app under IRemoteResource. IsActive can be switched both ways, but
 * IsConnected can only be turned on, by Connect.
 */
using System;
using Common.Enums;

namespace Domain.Machine
{
    /// <summary>
    /// A remote machine whose desktop the user can open. Its name is the host name.
    /// </summary>
    public class Machine : IRemoteResource
    {
        public static class Factory
        {
            public static Machine Create(Guid id)
            {
                // Every other value keeps its default: null strings, false flags and zero counts.
                return new Machine { Id = id };
            }
        }

        public Guid Id { get; set; }

        /// <summary>
        /// Read on each access, so a null MachineName gives a null Name.
        /// </summary>
        public string Name => MachineName;

        public bool IsApplication => false;

        public string DomainName { get; set; }

        public string IpAddress { get; set; }

        public string MachineName { get; set; }

        public bool IsPooled { get; set; }

        public bool IsAzureJoined { get; set; }

        public bool CanCreateShortcut { get; set; }

        public MachineOrigin ReportedBy { get; set; }

        public bool IsServer { get; set; }

        public int AssignedUserCount { get; set; }

        public int AssignedGroupCount { get; set; }

        public bool IsActive { get; set; }

        public bool IsConnected { get; private set; }

        public void EnableMachine()
        {
            IsActive = true;
        }

        public void DisableMachine()
        {
            IsActive = false;
        }

        public void Connect()
        {
            IsConnected = true;
        }
    }
}
