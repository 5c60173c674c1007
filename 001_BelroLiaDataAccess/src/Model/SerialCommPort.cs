namespace BelroLia.Model
{
    /// <summary>
    /// One USB serial port as listed from WMI: PortName is the full caption, e.g. "USB Serial Port
    /// (COM3)", PortNumber the part in brackets, e.g. "COM3", by which the flags are kept.
    /// </summary>
    public class SerialCommPort
    {
        public string PortName { get; set; }
        public string PortNumber { get; set; }
        public bool Connected { get; set; }
        public bool ResponseOk { get; set; }
    }
}
