/*
 * Names device types. NULL is zero, so it is the default value.
 */
namespace BelroLia.UI.DataServices
{
    public enum DeviceName
    {
        NULL,
        Unit_Vent,
        DOAS_WSHP
    }
}
