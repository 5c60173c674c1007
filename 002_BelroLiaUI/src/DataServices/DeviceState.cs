/*
 * Device run states. None is zero, so it is the default value.
 */
namespace BelroLia.UI.DataServices
{
    public enum DeviceState
    {
        None,
        BootLoader,
        Application,
    }
}
