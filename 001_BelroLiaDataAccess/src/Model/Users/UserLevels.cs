namespace BelroLia.Model.Users
{
    /// <summary>
    /// The password levels of the point tables: PW_MNGR 1, PW_TECH 2, PW_FACT 4. Level 0 is a guest.
    /// </summary>
    public enum UserLevels
    {
        Maintenance = 1,
        Technician = 2,
        Engineer = 4
    }
}
