/*
 * There is only one member, so the default Protocols value is USB_Serial.
 */
namespace BelroLia.UI.DataServices
{
    public enum Protocols
    {
        USB_Serial
    }
}
