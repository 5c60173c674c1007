/*
 * Kinds of data object, paired with an address. None is zero, so it is the default value.
 */
namespace BelroLia.UI.DataServices
{
    public enum ObjectType
    {
        None,
        Analog,
        Binary,
        Multistate,
        String,
        Alarm
    }
}
