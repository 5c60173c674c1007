/*
 * Tests LoadGidTable.GetModelData, which reads a CSV table of points into a DeviceDataService and
 * into GidData, a static map from labels to numbers. Each row becomes a point of the kind its type
 * column names, carrying units, limits, access levels and states. A null return means the load
 * succeeded, while a failure comes back as a message string. GidData is static and shared, so the
 * missing-file test clears and seeds it itself before checking.
 */
using BelroLia.DataAccess.DeviceModel;
using BelroLia.UI.DataServices;
using BelroLia.UI.Startup;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace BelroLia.Tests.UI
{
    public class LoadGidTableTests : IDisposable
    {
        /// <summary>
        /// A unique temporary path for each test instance; the missing-file test relies on this
        /// path never being written.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "belrolia-table-" + Guid.NewGuid().ToString("N") + ".csv");
        private readonly DeviceDataService _device = new DeviceDataService(new DeviceRepository());

        /// <summary>
        /// Builds an 18-column CSV line, padding any column past those given with an empty string,
        /// so every row matches the width of the header.
        /// </summary>
        private static string Row(params string[] columns)
        {
            var row = new string[18];
            Array.Fill(row, "");
            columns.CopyTo(row, 0);
            return string.Join(",", row);
        }

        [Fact]
        public async Task RowsBecomePointsOfTheirKindWithLevelsAndStates()
        {
            File.WriteAllLines(_file, new[]
            {
                "GID,Label,Type,Units,Read,Write,C6,C7,Min,Max,Default,,,,Saved,,,States",
                Row("24", "spacetemp", "DT_NUM", "U_TEMP", "PW_ALL", "PW_RO", "2", "1", "40", "100", " 72.5", "", "", "", "0"),
                Row("30", "OCCCOOLINGSP", "DT_NUM", "U_PCT", "PW_TECH", "PW_MNGR", "0", "0", "0", "100", "50", "", "", "", "1"),
                Row("135", "UNITSTATE", "DT_ENUM", "U_NONE", "PW_ALL", "PW_FACT", "0", "2", "", "", "1", "", "", "", "0", "", "", "Off;Auto;Off Alarm"),
                Row("2", "MODELNAME", "DT_STRING", "U_NONE", "PW_ALL", "PW_RO", "10", "25", "", "", "UV", "", "", "", "0"),
                Row("9", "ACTIVEALARMS", "DT_TEXT80", "U_NONE", "PW_MNGR", "PW_RO", "0", "0", "", "", "", "", "", "", "0"),
                Row("40", "RESERVED", "DT_NUM", "U_NONE", "PW_ALL", "PW_RO", "0", "0", "0", "1", "0", "", "", "", "0"),
                Row("41", "DUPLICATE_SPACETEMP", "DT_NUM", "U_NONE", "PW_ALL", "PW_RO", "0", "0", "0", "1", "0", "", "", "", "0"),
                Row("42", "BOARDTYPE", "DT_BITS", "U_NONE", "PW_ALL", "PW_RO", "0", "0", "0", "1", "0", "", "", "", "0"),
            });

            Assert.Null(await LoadGidTable.GetModelData(_device, _file));

            // For row 24 the label is upper-cased, and " 72.5" loses its leading space to become
            // the present value. The row also reads as Float with one decimal digit and as F and C
            // units. Row 30, with zeros in both unnamed numeric columns, reads as Int with no
            // decimal digits.
            var temp = _device.GetAnalogObj("24");
            Assert.Equal(("SPACETEMP", "72.5", DataTypes.Float, 1, "F", "C"), (temp.Label, temp.PresentValue, _device.GetAnalogDataType("24"), temp.DecimalDigits, temp.EnglishUnits, temp.MetricUnits));
            // A write column of PW_RO gives ReadWrite false and a write level of -1, and a read
            // column of PW_ALL gives level 0. For row 30, PW_MNGR writes at level 1 and PW_TECH
            // reads at level 2, and the 1 in the Saved column sets Saved.
            Assert.Equal((false, -1, 0), (temp.ReadWrite, temp.WriteLevel, temp.ReadLevel));
            var setpoint = _device.GetAnalogObj("30");
            Assert.Equal((DataTypes.Int, 0, true, 1, 2, true), (_device.GetAnalogDataType("30"), setpoint.DecimalDigits, setpoint.ReadWrite, setpoint.WriteLevel, setpoint.ReadLevel, setpoint.Saved));
            var state = _device.GetMultistateObj("135");
            // DT_ENUM makes a multistate point whose MaxValue "2" is the last index of its three
            // states. PW_FACT gives write level 4, and the States column splits on semicolons.
            Assert.Equal(("2", 4), (state.MaxValue, state.WriteLevel));
            Assert.Equal(new[] { "Off", "Auto", "Off Alarm" }, state.States);
            // The expected lengths, 16 for DT_STRING and 80 for DT_TEXT80, differ from the 10 and
            // 25 in the row's unnamed columns.
            Assert.Equal((16, 80), (_device.GetStringObj("2").MaxLength, _device.GetStringObj("9").MaxLength));
            // Placeholder rows are skipped; a row of another type keeps its label without a point.
            Assert.False(GidData.Contains("RESERVED") || GidData.Contains("DUPLICATE_SPACETEMP"));
            // GetGid returns 0 for a label the table never held.
            Assert.Equal((42, 0), (GidData.GetGid("BOARDTYPE"), GidData.GetGid("NOSUCHPOINT")));
            Assert.Null(_device.GetAnalogObj("42"));
        }

        [Fact]
        public async Task AMissingFileLeavesTheLoadedTableAndSaysSo()
        {
            // A failed load must leave the entries already in GidData in place, which this seeded
            // entry shows.
            GidData.ClearData();
            GidData.AddGid("UNITSTATE", 135);

            // _file is never written in this test, so the call returns a message instead of null.
            string message = await LoadGidTable.GetModelData(_device, _file);

            Assert.Contains("does not exist", message);
            Assert.Equal(135, GidData.GetGid("UNITSTATE"));
        }

        public void Dispose()
        {
            // Runs after each test; File.Delete does nothing when the file was never created, as
            // in the missing-file test.
            File.Delete(_file);
        }
    }
}
