/*
 * Defines two enums with explicit integer values: a three-way validation outcome and a list of
 * tool menu entries.
 */
namespace BelroLia.UI.ViewModels
{
    public enum Validate
    {
        Valid = 0,
        OutOfRange = 1,
        ReadOnly = 2
    }

    /// <summary>
    /// Values run from 0 to 12 with no gaps.
    /// </summary>
    public enum ToolMenu
    {
        Home = 0,
        ConfigImportExport = 1,
        Scheduling = 2,
        Clock = 3,
        GID_Tester = 4,
        InputOffsets = 5,
        PI_Settings = 6,
        Diagnostic = 7,
        Startup = 8,
        NetworkIO = 9,
        Download = 10,
        A2L = 11,
        LogFile = 12
    }
}
