/*
 * Reads a comma-separated GID table and fills the device data service with one analog, multistate
 * or string object for each usable row, also recording each row's label and number in GidData.
 * GetModelData clears GidData, skips the header line and picks an object type from each row's data
 * type column. ConvertUnits turns a unit code into English and metric labels, and GetStates splits
 * an enumeration's state list. The method returns null on success and a message when the file is
 * missing, locked or fails with an I/O error.
 */
using BelroLia.UI.DataServices;
using BelroLia.UI.UtilityFunctions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Documents;

namespace BelroLia.UI.Startup
{
    public static class LoadGidTable
    {
        /// <summary>
        /// Columns are read by fixed position: 0 is the address, 1 the label, 2 the data type, 3
        /// the unit code, 4 the read level and 5 the write level. Columns 6 and 7 hold range or
        /// digit fields, 8 the minimum, 9 the maximum, 10 the present and default value, 14 the
        /// saved flag and 17 the enumeration states. Rows are split on every comma with no quoting,
        /// so a field containing a comma shifts every later column. Only IOException is caught, so
        /// a parse failure in any row reaches the caller.
        /// </summary>
        public static async Task<string> GetModelData(IDeviceDataService deviceDataService, string fileName)
        {
            string msg = null;
            var file = new System.IO.FileInfo(fileName);
            try
            {
                // IsFileOpen tries an exclusive open, so a file that another program holds sends
                // control to the error message instead of being read.
                if (System.IO.File.Exists(fileName) && Utilities.IsFileOpen(fileName) == false)
                {
                    // Clearing first keeps GIDs from a previously loaded table out of the new one.
                    if (GidData.GetCount() != 0)
                    {
                        GidData.ClearData();
                    }
                    using (var sr = new System.IO.StreamReader(System.IO.File.OpenRead(fileName)))
                    {
                        //throw away header line of file
                        await sr.ReadLineAsync();
                        while (!sr.EndOfStream)
                        {
                            string line = await sr.ReadLineAsync();
                            string[] values = line.Split(',');
                            // Placeholder rows labelled OPEN, RESERVED or RETIRED, and any label
                            // containing DUPLICATE, are skipped entirely. The label is upper-cased
                            // before comparison, so letter case in the file does not matter.
                            if (values[1].ToUpper() != "OPEN" && values[1].ToUpper() != "RESERVED" && values[1].ToUpper() != "RETIRED" && !values[1].ToUpper().Contains("DUPLICATE"))
                            {
                                // Every kept row is recorded here, even one whose type matches no
                                // case below and so produces no data object.
                                GidData.AddGid(values[1].ToUpper(), int.Parse(values[0]));
                                switch (values[2])
                                {
                                    // A numeric row becomes a float when column 6 is greater than
                                    // 1, taking its decimal digits from column 7; otherwise it
                                    // becomes an integer with zero decimal digits. For example, 2
                                    // in column 6 and 1 in column 7 gives a float shown with one
                                    // digit.
                                    case "DT_NUM":
                                        //decimal
                                        if (int.Parse(values[6]) > 1)
                                        {
                                            // Column 5 sets the write level: PW_RO gives -1 and
                                            // makes the object read-only, PW_MNGR gives 1, PW_TECH
                                            // 2, PW_FACT 4 and anything else 0. Column 4 sets the
                                            // read level by the same mapping, without the
                                            // read-only case. Present and default values both come
                                            // from column 10, and whitespace is stripped from the
                                            // numeric fields.
                                            deviceDataService.AddAnalogObj(new Model.DataObjects.AnalogObj
                                            {
                                                Address = values[0],
                                                DataType = DataTypes.Float.ToString(),
                                                PresentValue = Utilities.RemoveWhitespace(values[10]),
                                                MinValue = Utilities.RemoveWhitespace(values[8]),
                                                MaxValue = Utilities.RemoveWhitespace(values[9]),
                                                DefaultValue = Utilities.RemoveWhitespace(values[10]),
                                                DecimalDigits = int.Parse(values[7]),
                                                ReadWrite = values[5].ToUpper() != "PW_RO" ? true : false,
                                                WriteLevel = values[5].ToUpper() == "PW_RO" ? -1 : values[5].ToUpper() == "PW_MNGR" ? 1 : values[5].ToUpper() == "PW_TECH" ? 2 : values[5].ToUpper() == "PW_FACT" ? 4 : 0,
                                                ReadLevel = values[4].ToUpper() == "PW_MNGR" ? 1 : values[4].ToUpper() == "PW_TECH" ? 2 : values[4].ToUpper() == "PW_FACT" ? 4 : 0,
                                                EnglishUnits = ConvertUnits(values[3], false),
                                                MetricUnits = ConvertUnits(values[3], true),
                                                Visibility = true,
                                                Saved = int.Parse(values[14]) > 0,
                                                Label = values[1].ToUpper()
                                            });
                                        }
                                        else
                                        {
                                            //integer
                                            deviceDataService.AddAnalogObj(new Model.DataObjects.AnalogObj
                                            {
                                                Address = values[0],
                                                DataType = DataTypes.Int.ToString(),
                                                PresentValue = Utilities.RemoveWhitespace(values[10]),
                                                MinValue = Utilities.RemoveWhitespace(values[8]),
                                                MaxValue = Utilities.RemoveWhitespace(values[9]),
                                                DefaultValue = Utilities.RemoveWhitespace(values[10]),
                                                DecimalDigits = 0,
                                                ReadWrite = values[5].ToUpper() != "PW_RO" ? true : false,
                                                WriteLevel = values[5].ToUpper() == "PW_RO" ? -1 : values[5].ToUpper() == "PW_MNGR" ? 1 : values[5].ToUpper() == "PW_TECH" ? 2 : values[5].ToUpper() == "PW_FACT" ? 4 : 0,
                                                ReadLevel = values[4].ToUpper() == "PW_MNGR" ? 1 : values[4].ToUpper() == "PW_TECH" ? 2 : values[4].ToUpper() == "PW_FACT" ? 4 : 0,
                                                EnglishUnits = ConvertUnits(values[3], false),
                                                MetricUnits = ConvertUnits(values[3], true),
                                                Visibility = true,
                                                Saved = int.Parse(values[14]) > 0,
                                                Label = values[1].ToUpper()
                                            });
                                        }
                                        break;
                                    // An enumeration's MaxValue is column 7 minus column 6, so a
                                    // range of 0 to 3 gives "3". Its state names come from column
                                    // 17, separated by semicolons.
                                    case "DT_ENUM":
                                        deviceDataService.AddMultistateObj(new Model.DataObjects.MultistateObj
                                        {
                                            Address = values[0],
                                            PresentValue = Utilities.RemoveWhitespace(values[10]),
                                            MaxValue = (int.Parse(Utilities.RemoveWhitespace(values[7])) - int.Parse(Utilities.RemoveWhitespace(values[6]))).ToString(),
                                            ReadWrite = values[5].ToUpper() != "PW_RO" ? true : false,
                                            WriteLevel = values[5].ToUpper() == "PW_RO" ? -1 : values[5].ToUpper() == "PW_MNGR" ? 1 : values[5].ToUpper() == "PW_TECH" ? 2 : values[5].ToUpper() == "PW_FACT" ? 4 : 0,
                                            ReadLevel = values[4].ToUpper() == "PW_MNGR" ? 1 : values[4].ToUpper() == "PW_TECH" ? 2 : values[4].ToUpper() == "PW_FACT" ? 4 : 0,
                                            States = GetStates(values[17]),
                                            Visibility = true,
                                            Saved = int.Parse(values[14]) > 0,
                                            Label = values[1].ToUpper()
                                        });
                                        break;
                                    // String rows take their length from the inclusive range in
                                    // columns 6 and 7, so 10 to 25 gives 16 characters, while
                                    // DT_TEXT80 rows are fixed at 80. The present value keeps its
                                    // whitespace, unlike the numeric fields.
                                    case "DT_STRING":
                                    case "DT_TEXT80":
                                        deviceDataService.AddStringObj(new Model.DataObjects.StringObj
                                        {
                                            Address = values[0],
                                            PresentValue = values[10],
                                            ReadWrite = values[5].ToUpper() != "PW_RO" ? true : false,
                                            WriteLevel = values[5].ToUpper() == "PW_RO" ? -1 : values[5].ToUpper() == "PW_MNGR" ? 1 : values[5].ToUpper() == "PW_TECH" ? 2 : values[5].ToUpper() == "PW_FACT" ? 4 : 0,
                                            ReadLevel = values[4].ToUpper() == "PW_MNGR" ? 1 : values[4].ToUpper() == "PW_TECH" ? 2 : values[4].ToUpper() == "PW_FACT" ? 4 : 0,
                                            MaxLength = values[2] == "DT_STRING" ? int.Parse(values[7]) - int.Parse(values[6]) + 1 : 80,
                                            Visibility = true,
                                            Saved = int.Parse(values[14]) > 0,
                                            Label = values[1].ToUpper()
                                        });
                                        break;

                                }
                            }
                        }
                    }
                }
                else
                {
                    // A missing file and a locked file produce the same message, because both fail
                    // the single check above.
                    msg = "Was unable to load data model because " + fileName + " does not exist or is being accessed by another program.";
                }
            }
            catch (System.IO.IOException ex)
            {
                // Returning the exception text instead of throwing lets the caller show why
                // loading stopped; objects added before the failure stay in the data service.
                msg = ex.Message;
            }
            // Null tells the caller the load succeeded.
            return msg;
        }

        /// <summary>
        /// Maps a table unit code to a display label, with si choosing the metric label.
        /// Temperature, relative temperature, pressure, BTU, flow, water column and length have
        /// separate English and metric labels; for example, U_PRESS gives PSI or kPa. The other
        /// known codes give the same label either way. An unknown code, including an empty column,
        /// yields an empty string.
        /// </summary>
        private static string ConvertUnits(string units, bool si)
        {
            string ret = "";
            switch (units)
            {
                case "U_TEMP":
                    if (si == false) {
                        ret = "F";
                    }
                    else
                    {
                        ret = "C";
                    }
                    break;
                case "U_PCT":
                    ret = "%";
                    break;
                case "U_HOUR":
                    ret = "hr";
                    break;
                case "U_MIN":
                    ret = "min";
                    break;
                case "U_PPM":
                    ret = "ppm";
                    break; 
                case "U_PRESS":
                    if (si == false)
                    {
                        ret = "PSI";
                    }
                    else
                    {
                        ret = "kPa";
                    }
                    break;
                case "U_SEC":
                    ret = "sec";
                    break;
                case "U_BTU":
                    if (si == false)
                    {
                        ret = "BTU";
                    }
                    else
                    {
                        ret = "J/kg";
                    }
                    break;
                case "U_RELTEMP":
                    if (si == false)
                    {
                        ret = "F";
                    }
                    else
                    {
                        ret = "C";
                    }
                    break;
                case "U_LVLT":
                    ret = "V";
                    break;
                case "U_HVLT":
                    ret = "VAC";
                    break;
                case "U_COUNT":
                    ret = "ct";
                    break;
                case "U_FLOW":
                    if (si == false)
                    {
                        ret = "CFM";
                    }
                    else
                    {
                        ret = "LPS";
                    }
                    break;
                case "U_H2O":
                    if (si == false)
                    {
                        ret = "in";
                    }
                    else
                    {
                        ret = "cm";
                    }
                    break;
                case "U_LEN_FT":
                    if (si == false)
                    {
                        ret = "ft";
                    }
                    else
                    {
                        ret = "m";
                    }
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Splits on semicolons and keeps every token in file order, including empty ones. So
        /// "Off;On" gives two states, and an empty column gives a single empty state.
        /// </summary>
        private static List<string> GetStates(string states)
        {
            List<string> ret = new List<string>();
            string[] tokens = states.Split(';');
            foreach (string token in tokens)
            {
                ret.Add(token);
            }
            return ret;
        }
    }
}
