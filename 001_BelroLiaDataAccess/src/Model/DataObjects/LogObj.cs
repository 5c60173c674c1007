using System;

namespace BelroLia.Model.DataObjects
{
    /// <summary>
    /// One line of the program's log. StatusIcon is "Info", "Warning" or "Error"; Level holds the
    /// image the log screen shows for it.
    /// </summary>
    public class LogObj
    {
        public DateTime DateTime { get; set; }
        public string Message { get; set; }
        public string StatusIcon { get; set; }
        public object Level { get; set; }
    }
}
