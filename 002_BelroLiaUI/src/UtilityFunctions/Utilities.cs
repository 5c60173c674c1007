/*
 * Holds application-wide static state and helpers: shared UI flags, alarm text lists, an NLog file
 * logger with an in-memory log list, log cleanup, small string helpers and lookup of versioned GID
 * table CSV files. The logger is configured by a static field initializer that depends on the path
 * fields declared before it. CSV lookups go through GetCsvPath, which fixes the folder on first
 * use. The version helpers match against AppVersion, which starts empty, and a version they do not
 * recognise falls back to the newest CSV found.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System;
using BelroLia.UI.Views.Services;
using System.Windows;
using BelroLia.UI.DataServices;
using System.Linq;
using BelroLia.Model.DataObjects;
using NLog;
using NLog.Targets;
using NLog.Layouts;
using Application = System.Windows.Application;
using NLog.Config;
using System.IO;

namespace BelroLia.UI.UtilityFunctions
{
    public static class Utilities
    {
        /// <summary>
        /// Logs, and the GID tables when no debugger is attached, live under the machine-wide
        /// application data folder, so all users of the machine share them.
        /// </summary>
        private static string ApplicationDataPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorritor Applied", "ServiceTools" );
        private static string ApplicationLogPath = Path.Combine(ApplicationDataPath, "Log");
        /// <summary>
        /// An empty value means the folder is not resolved yet; GetCsvPath fills it once and reuses
        /// it after that.
        /// </summary>
        private static string CSVDirectoryPath = "";
        public static List<int> GIDforTester = new List<int>();
        /// <summary>
        /// AddLogMessage appends to this list on the UI thread.
        /// </summary>
        public static List<LogObj> LogList = new List<LogObj>();

        public static bool UV_SetpointsPinned = false;
        public static bool UV_DiagnosticPinned = false;
        public static bool UV_NetworkPinned = false;
        public static bool UV_ConfigPinned = false;
        public static bool UV_InputOffsetsPinned = false;
        public static bool UV_PIsettingsPinned = false;

        public static bool DW_SetpointsPinned = false;
        public static bool DW_NetworkPinned = false;
        public static bool DW_DiagnosticPinned = false;
        public static bool DW_ConfigPinned = false;
        public static bool DW_InputOffsetsPinned = false;
        public static bool DW_PIsettingsPinned = false;

        public static bool NetworkSetpointsPinned = false;

        public static bool AlarmsPinned = false;

        public static bool NewVersion = false;

        public static int SavedState = 0;

        public static string CurrentScreen;
        /// <summary>
        /// The first entry of each alarm list is "No Alarm"; both lists are public and mutable.
        /// </summary>
        public static List<string> dw_alarms = new List<string>()
                    {
                        "No Alarm",
                        "High Dx Pressure",
                        "Low Dx Pressure",
                        "Low Suction Line Temp",
                        "Hydronic Coil Freeze",
                        "Emergency Shutdown",
                        "Change Dirty Filter",
                        "High Duct Static Press",
                        "Condensate Overflow",
                        "Low EWT Problem",
                        "Voltage Brownout",
                        "Low Leaving Coil Temp",
                        "High Discharge Air Temp",
                        "High Suction Superheat",
                        "Low Suction Superheat",
                        "High Discharge Ref Temp",
                        "High Condenser Sat Temp",
                        "Low Condenser Sat Temp",
                        "High Evap Sat Temp",
                        "Low Evap Sat Temp",
                        "High Cond Sat Temp 2",
                        "Low Cond Sat Temp 2",
                        "Preheat Warning",
                        "Space Temp / LWT Sensor",
                        "Discharge Ref Temp Sensor",
                        "Fan Sensor Fail",
                        "Suction Temp Sensor",
                        "Suction Press Sensor",
                        "Discharge Press Sensor",
                        "Indoor Humidity / OA Flow Sensor",
                        "Outside Humidity Sensor",
                        "Leaving Coil Temp Sensor",
                        "Outside Air Temp Sensor",
                        "Pressure Differential",
                        "Factory Config String",
                        "Fan Config Fault",
                        "EWT Sensor Warning",
                        "Phase Monitor Fault",
                        "Lockout Enable Fault",
                        "Discharge Air Temp Sensor",
                        "Defrost Alarm",
                        "Energy Recovery Problem",
                        "Energy Recovery Fault",
                        "Control Board HW Fault",
                        "Low DAT Fault"
                    };
        public static List<string> uv_alarms = new List<string>()
                    {
                        "No Alarm",
                        "Emergency Shutdown",
                        "Space Temp Sensor",
                        "High DX Pressure",
                        "DAT DX Low Limit",
                        "Condensate Overflow",
                        "IA Coil DX Temp Sensor",
                        "Outdoor Air Temp Sensor",
                        "Discharge Air Temp Sensor",
                        "OA Coil DX Temp Sensor",
                        "Water Coil DX Temp Sensor",
                        "Leaving Water Temp Sensor",
                        "Entering Water Temp Sensor",
                        "Space Humidity Sensor",
                        "Outdoor Humidity Sensor",
                        "Space CO2 Sensor",
                        "EWT Inadequate",
                        "Water Coil Freeze Fault",
                        "Low Suction Line Temp",
                        "Can't Cool",
                        "Can't Heat",
                        "Discharge Air Temp Low Limit",
                        "Voltage Brownout",
                        "High Voltage Problem",
                        "Change Dirty Filter",
                        "Low Outdoor Air Coil Temp",
                        "Return Temp Sensor",
                        "Factory Config String",
                        "Control Temp Fault",
                        "Configuration Issue",
                        "Control Board Hardware Fault",
                        "Modbus Communication Alarm",
                        "Server Fault",
                        "Server Problem",
                        "Server Warning",
                        "A2L Refrigerant Leak",
                        "A2L Refrigerant Sensor",
                        "Mitigation Board Communication Alarm"
                    };
        /// <summary>
        /// Static fields initialize in textual order, so this field must stay below
        /// ApplicationDataPath and ApplicationLogPath. If it were moved above them, GetLogger would
        /// run while the log path is still null, and Path.Combine would throw.
        /// </summary>
        private static Logger Log = GetLogger();
        /// <summary>
        /// Replaces the global NLog configuration with a single file target that writes one JSON
        /// object per entry, holding time, level and message, for every level from Trace up. The
        /// date in the file name starts a new file each day, and DeleteOldLogFiles later removes
        /// the old ones.
        /// </summary>
        private static Logger GetLogger()
        {
            var target = new FileTarget("logfile")
            {
                FileName = System.IO.Path.Combine(ApplicationLogPath, "log_${date:format=MM-dd-yyyy}.txt")
            };
            var layout = new JsonLayout();
            layout.Attributes.Add(new JsonAttribute("time", "${longdate}"));
            layout.Attributes.Add(new JsonAttribute("level", "${level:upperCase=true}"));
            layout.Attributes.Add(new JsonAttribute("message", "${message}"));
            target.Layout = layout;
            var rule = new LoggingRule("*", LogLevel.Trace, target);
            var config = new LoggingConfiguration();
            config.AddTarget("JSonTarget", target);
            config.LoggingRules.Add(rule);
            LogManager.Configuration = config;
            return LogManager.GetCurrentClassLogger();
        }
        /// <summary>
        /// Warning logs at Warn, Error and Exclamation both log at Error, and every other icon logs
        /// at Info, each with matching StatusIcon text. Dispatcher.Invoke runs the list append on
        /// the UI thread and blocks the caller until it finishes. This therefore needs a running
        /// WPF Application and must not be called from code the UI thread is waiting on.
        /// </summary>
        public static void AddLogMessage(string text, MessageIcon icon)
        {
            LogObj log = new LogObj();
            log.DateTime = DateTime.Now;
            log.Message = text;
            if (icon == MessageIcon.Warning)
            {
                Log.Warn(text);
                log.StatusIcon = "Warning";
            }
            else if (icon == MessageIcon.Error || icon == MessageIcon.Exclamation)
            {
                Log.Error(text);
                log.StatusIcon = "Error";
            }
            else
            {
                Log.Info(text);
                log.StatusIcon = "Info";
            }
            System.Windows.Application.Current.Dispatcher.Invoke(() => {
               LogList.Add(log);
            });
        }
        /// <summary>
        /// Deletes each file in the log folder whose creation or last-write time is more than one
        /// month old, so a file created over a month ago is removed even if it was written
        /// recently. A missing log folder raises DirectoryNotFoundException, which is an
        /// IOException, so it is logged; other exception types propagate.
        /// </summary>
        public static void DeleteOldLogFiles()
        {
            try
            {
                var dirFiles = Directory.GetFiles(ApplicationLogPath);
                var threshold = DateTime.Now.AddMonths(-1);
                foreach (var s in dirFiles)
                {
                    var file = new FileInfo(s);
                    if (file.CreationTime < threshold || file.LastWriteTime < threshold)
                    {
                        file.Delete();
                    }
                }
            }
            catch (IOException ex)
            {
                AddLogMessage("Error trying to delete file: " + ex.ToString(), MessageIcon.Error);
            }
            
        }
        /// <summary>
        /// Returns the text starting one character after the start of the last match. So "a/b/c"
        /// with "/" gives "c", while "x::y" with "::" gives ":y". Returns null when the delimiter
        /// is absent.
        /// </summary>
        public static string EndOfString(string str, string delimiter)
        {
            int pos = -1;
            pos = str.LastIndexOf(delimiter);
            if (pos != -1)
            {
                return str.Substring(pos + 1);
            }
            return null;
        }
        /// <summary>
        /// Returns the searched value itself when the list contains it and -1 otherwise; searching
        /// for 7 in {3, 7} returns 7.
        /// </summary>
        public static int FindListElement(List<int> list, int find)
        {
            int i = list.FindIndex(x => x == find);
            if (i != -1)
            {
                return list[i];
            }
            else
            {
                return i;
            }
        }
        /// <summary>
        /// Tries to open the file for reading with no sharing, and treats any IOException,
        /// including a missing file, as the file being open. The stream is closed in finally, so
        /// the check itself does not leave the file locked.
        /// </summary>
        public static bool IsFileOpen(string fileName)
        {
            FileStream stream = null;
            try
            {
                 stream = System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
            }
                catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Removes one character at the start of the last match, so "1.2.3" with "." gives "1.23";
        /// with a longer search string, only its first character is removed. The string is returned
        /// unchanged when there is no match.
        /// </summary>
        public static string RemoveCharacter(string str, string toRemove)
        {
            int pos = -1;
            pos = str.LastIndexOf(toRemove);
            if (pos != -1)
            {
                return str.Remove(pos, 1);
            }
            return str;
        }
        /// <summary>
        /// Drops the last numberChars characters, so "abc.csv" with 4 gives "abc". A count larger
        /// than the string's length makes the start negative, and Remove throws.
        /// </summary>
        public static string RemoveFromEnd(string str, int numberChars)
        {
            int pos = str.Length - numberChars;
            return str.Remove(pos, numberChars);
        }
        /// <summary>
        /// Cuts the string at the last match, dropping the match and everything after it:
        /// "table_01.csv" with "_" gives "table". The string is returned unchanged when there is no
        /// match.
        /// </summary>
        public static string RemoveEndOfString(string str, string find)
        {
            int pos = -1;
            pos = str.LastIndexOf(find);
            if (pos != -1)
            {
                return str.Substring(0, pos);
            }
            return str;
        }
        /// <summary>
        /// Extension method that strips every whitespace character anywhere in the string, so " 1 5
        /// " becomes "15"; a null input throws.
        /// </summary>
        public static string RemoveWhitespace(this string input)
        {
            return new string(input.ToCharArray()
                .Where(c => !Char.IsWhiteSpace(c))
                .ToArray());
        }

        public static string AppVersion = "";
        /// <summary>
        /// When a debugger is attached, the tables come from a Resources folder under the working
        /// directory instead of the application data folder. The choice is cached on the first
        /// call, so attaching a debugger later does not switch folders.
        /// </summary>
        private static string GetCsvPath()
        {
            if(CSVDirectoryPath == "")
            {
                CSVDirectoryPath = Utilities.ApplicationDataPath;
                if (Debugger.IsAttached)
                {
                    CSVDirectoryPath = Path.Combine(Environment.CurrentDirectory, "Resources");
                }
            
            }
            return CSVDirectoryPath;
        }

        /// <summary>
        /// Sorting the matching paths in descending string order puts the highest version first as
        /// long as every version part is zero-padded. For "UV_GidTable_01.05.01.csv", the text from
        /// the last underscore, without the underscore and extension, is "01.05.01". Any other
        /// device, or no matching file, returns an empty string.
        /// </summary>
        public static string GetLatestCsvVersion(DeviceName device)
        {
            string searchPattern;
            string[] filePaths;
            if (device == DeviceName.DOAS_WSHP)
            {
                searchPattern = "DW_GidTable_??.??.??.csv";
                filePaths = Directory.GetFiles(GetCsvPath(), searchPattern);
            }
            else if (device == DeviceName.Unit_Vent)
            {
                searchPattern = "UV_GidTable_??.??.??.csv";
                filePaths = Directory.GetFiles(GetCsvPath(), searchPattern);
            }
            else //something is wrong
            {
                return "";
            }

            if (filePaths.Count() != 0)
            {
                Array.Sort(filePaths, (a, b) => b.CompareTo(a));
                string newestFile = filePaths[0];
                return newestFile.Substring(newestFile.LastIndexOf("_")).Replace("_", "").Replace(".csv", "");
            }
            return "";
        }
        /// <summary>
        /// With a non-empty appVersion, returns the path whose name carries exactly that version,
        /// or null when no such file exists. With a null or empty appVersion, returns the newest
        /// table using the same descending sort as GetLatestCsvVersion. An unknown device, or no
        /// matching table file at all, returns an empty string. The exact comparison works because
        /// the expected name and the GetFiles results are built from the same folder path.
        /// </summary>
        public static string GetCsvFile(DeviceName device, string appVersion)
        {
            string searchPattern;
            string[] filePaths;
            string filename;
            if (device == DeviceName.DOAS_WSHP)
            {
                searchPattern = "DW_GidTable_??.??.??.csv";
                filePaths = Directory.GetFiles(GetCsvPath(), searchPattern);
                filename = Path.Combine(GetCsvPath(), "DW_GidTable_" + appVersion + ".csv");
            }
            else if (device == DeviceName.Unit_Vent)
            {
                searchPattern = "UV_GidTable_??.??.??.csv";
                filePaths = Directory.GetFiles(GetCsvPath(), searchPattern);
                filename = Path.Combine(GetCsvPath(), "UV_GidTable_" + appVersion + ".csv");
            }
            else //something is wrong
            {
                return "";
            }
            if (filePaths.Count() != 0)
            {
                if (appVersion != "" && appVersion != null)
                {
                    return filePaths.Where(f => f == filename).FirstOrDefault();
                }
                else
                {
                    Array.Sort(filePaths, (a, b) => b.CompareTo(a));
                    return filePaths[0];
                }
            }
            return "";
        }
        /// <summary>
        /// Matches by substring, so any AppVersion containing 01.00, 01.01 or 01.02 anywhere counts
        /// as unsupported; an empty AppVersion does not.
        /// </summary>
        public static bool IsUvVersionUnsupported()
        {
            if (AppVersion.Contains("01.00") || AppVersion.Contains("01.01") || AppVersion.Contains("01.02"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the running version to the table version it should load. The branches are tried in
        /// order using substring matching, and 01.05 maps to 01.05.00 unless the version contains
        /// 01.05.01. A version that matches no branch, such as 01.06 or an empty AppVersion, falls
        /// back to the newest Unit_Vent table on disk, or an empty string when there is none.
        /// </summary>
        public static string GetStableUvVersion()
        {
            string tableVersion = "";
            if (AppVersion.Contains("01.03"))
            {
                tableVersion = "01.03.00";
            }
            else if (AppVersion.Contains("01.04"))
            {
                tableVersion = "01.04.00";
            }
            else if (AppVersion.Contains("01.05"))
            {
                if (AppVersion.Contains("01.05.01"))
                {
                    tableVersion = "01.05.01";
                }
                else
                {
                    tableVersion = "01.05.00";
                }

            }
            else if (AppVersion.Contains("01.07"))
            {
                tableVersion = "01.07.00";
            }
            else if (AppVersion.Contains("02.00"))
            {
                tableVersion = "02.00.00";
            }
            else if (AppVersion.Contains("03.00"))
            {
                tableVersion = "03.00.00";
            }
            else
            {
                tableVersion = Utilities.GetLatestCsvVersion(DeviceName.Unit_Vent);
            }
            return tableVersion;
        }
        /// <summary>
        /// Versions containing 01.00 or 01.01 are pinned to those tables. Anything else, including
        /// an empty AppVersion, takes the newest DOAS_WSHP table, or an empty string when none
        /// exists.
        /// </summary>
        public static string GetStableDOASVersion()
        {
            string tableVersion = "";
            if (AppVersion.Contains("01.00"))
            {
                tableVersion = "01.00.00";
            }
            else if (AppVersion.Contains("01.01"))
            {
                tableVersion = "01.01.00";
            }
            else
            {
                tableVersion = Utilities.GetLatestCsvVersion(DeviceName.DOAS_WSHP);
            }
            return tableVersion;
        }
    }
}
