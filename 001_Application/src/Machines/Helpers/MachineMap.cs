/*
 * Maps machine DTOs from the API into Domain Machine entities through Machine.Factory, keyed by
 * the DTO id. One overload handles a user's own machines; the other handles customer machines and
 * also carries the server flag and the assigned user and group counts.
 */
using Application.Context;
using Application.Dto;
using Domain.Machine;

namespace Application.Machines.Helpers
{
    public static class MachineMap
    {
        public static Machine MapToDomain(this UserMachineDto model)
        {
            var machine = Machine.Factory.Create(model.Id);
            machine.DomainName = model.DNSDomainName;
            machine.IpAddress = model.Ip;
            machine.MachineName = model.Hostname;
            machine.IsPooled = model.IsPooled;
            machine.IsAzureJoined = model.IsAzureJoined;
            // Taken from the global ApplicationContext rather than the DTO, so every machine
            // mapped in a session gets the same value.
            machine.CanCreateShortcut = ApplicationContext.Instance.CanHaveTrustedDevice;
            machine.ReportedBy = model.ReportedBy;

            // Active state is applied through EnableMachine or DisableMachine rather than a
            // property, so every mapped machine passes through one of them.
            if (model.IsActive)
                machine.EnableMachine();
            else
                machine.DisableMachine();

            return machine;
        }

        public static Machine MapToDomain(this CustomerMachineDto model)
        {
            var machine = Machine.Factory.Create(model.Id);
            machine.DomainName = model.DNSDomainName;
            machine.MachineName = model.Hostname;
            machine.IpAddress = model.IP;
            machine.IsServer = model.IsServer;
            machine.AssignedUserCount = model.AssignedUserCount;
            machine.AssignedGroupCount = model.AssignedGroupCount;
            machine.IsPooled = model.IsPooled;
            machine.IsAzureJoined = model.IsAzureJoined;
            machine.CanCreateShortcut = ApplicationContext.Instance.CanHaveTrustedDevice;
            machine.ReportedBy = model.ReportedBy;

            if (model.IsActive)
                machine.EnableMachine();
            else
                machine.DisableMachine();

            return machine;
        }
    }
}
