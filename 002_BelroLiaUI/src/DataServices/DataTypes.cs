/*
 * Tags the numeric type of a value. None is zero, so it is the default.
 */
namespace BelroLia.UI.DataServices
{
    public enum DataTypes
    {
        None,
        Float,
        Int,
        Uint
    }
}
