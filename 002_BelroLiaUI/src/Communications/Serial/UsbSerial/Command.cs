/*
 * Internal set of command codes for the USB serial link. Idle has the value zero, so it is the
 * default value of any Command.
 */
namespace BelroLia.UI.Communications.Serial.UsbSerial
{
    internal enum Command
    {
        Idle,
        Connect,
        Ping,
        ReadNumeric,
        GetInfo,
        WriteNumeric,
        GetAlarms,
        ReadString,
        WriteString,
        ReadAfterWrite,
        Download,
        ResetToBoot,
        ResetToApp,
        FileXferReq,
        FileXferDone,
        GetGID,
        SetGID
    }
}
