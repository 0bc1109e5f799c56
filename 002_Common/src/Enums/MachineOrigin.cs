namespace Common.Enums
{
    /// <summary>
    /// Which agent reported a machine.
    /// </summary>
    public enum MachineOrigin
    {
        Sentry = 0,
        ControlUp = 1,
    }
}
