namespace Manager.Models
{
    /// <summary>
    /// The access level that the probe grants, from read-only USER upwards.
    /// </summary>
    public enum AccessLevels
    {
        USER,
        ENGINEER,
        ADMIN,
        SERVICE,
        PRODUCTION
    };
}
