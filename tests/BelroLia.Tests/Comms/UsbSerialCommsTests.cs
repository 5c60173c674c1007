/*
 * Tests of the USB serial communications, each run against a UnitLink that the test disposes at
 * its end. Most tests begin with ConnectAndLoadAsync, which connects, reads the model and version
 * GIDs and loads that version's table into link.Device. A test arms a wait with link.Next before
 * it sends a request through link.Comms, and awaits that wait after the call. It then checks the
 * Status carried by the event (1 for done, 2 for failed in these tests) and the values left in
 * link.Device. The boot-loader tests send a random image in 512-byte blocks and read acceptance
 * from the port's response flag.
 */
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.Startup;
using BelroLia.UI.UtilityFunctions;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace BelroLia.Tests.Comms
{
    public class UsbSerialCommsTests
    {
        /// <summary>
        /// Sent with every request and matched in the event filters, so only events raised for
        /// these requests end a wait; the ping test checks that it comes back as the ViewModel.
        /// </summary>
        private const string Tag = "TestViewModel";

        /// <summary>
        /// What MainViewModel does on connecting: model from GID 2, version from GID 123 (UV) or
        /// 98 (DOAS), then the table of that version from the folder Utilities names.
        /// </summary>
        private static async Task<string> ConnectAndLoadAsync(UnitLink link, DeviceName device = DeviceName.Unit_Vent)
        {
            int versionGid = device == DeviceName.DOAS_WSHP ? 98 : 123;
            var connected = link.Next<AfterConnection, ConnectEventArgs>();
            await link.ConnectAsync();
            // The connect event must carry the port the link connected on.
            Assert.Equal(link.HostPort, (await connected).PortNumber);

            // Both string objects exist before the reads; the values the reads bring pick the
            // table file and give the model name this method returns.
            link.Device.AddStringObj(new BelroLia.Model.DataObjects.StringObj { Address = "2" });
            link.Device.AddStringObj(new BelroLia.Model.DataObjects.StringObj { Address = versionGid.ToString() });
            var model = link.Next<ReadDone, ReadDoneEventArgs>(a => a.ViewModel == Tag);
            await link.Comms.GetGIDAsync(2, 0, Tag);
            Assert.Equal(1, (await model).Status);
            var version = link.Next<ReadDone, ReadDoneEventArgs>(a => a.ViewModel == Tag);
            await link.Comms.GetGIDAsync(versionGid, 0, Tag);
            Assert.Equal(1, (await version).Status);

            // Points the private static CSVDirectoryPath at the link's resources folder through
            // reflection, so GetCsvFile looks there; being static, the setting outlives the test.
            typeof(Utilities).GetField("CSVDirectoryPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, UnitLink.ResourcesFolder);
            string table = Utilities.GetCsvFile(device, link.Device.GetStringPV(versionGid.ToString()));
            string modelName = link.Device.GetStringPV("2");
            // The data service is cleared and given the chosen device before loading, so the table
            // fills an empty store; the test expects GetModelData to return null on a good load.
            link.Device.ClearDevice();
            link.Device.SetDeviceName(device);
            Assert.Null(await LoadGidTable.GetModelData(link.Device, table));
            return modelName;
        }

        /// <summary>
        /// Each row gives the table the link is built with, the device, and the model name expected
        /// from GID 2.
        /// </summary>
        [Theory]
        [InlineData("UV_GidTable_03.00.00.csv", DeviceName.Unit_Vent, "UV")]
        [InlineData("DW_GidTable_01.01.00.csv", DeviceName.DOAS_WSHP, "DOAS")]
        public async Task ConnectingFindsTheModelAndVersionAndLoadsTheirTable(string unitTable, DeviceName device, string model)
        {
            using var link = new UnitLink(unitTable);

            Assert.Equal(model, await ConnectAndLoadAsync(link, device));

            Assert.True(link.Ports.IsConnected(link.HostPort));
            Assert.Equal(DeviceState.Application, link.Device.GetDeviceState());
            // GID numbers come from the loaded table, and UNITSTATE must map to 135, which the
            // later tests use as a literal.
            Assert.Equal(135, GidData.GetGid("UNITSTATE"));
            Assert.Contains("Off Alarm", link.Device.GetMultistateObj("135").States);
            // A configuration file saved from the unit holds the model name its restore checks.
            Assert.True(link.Device.GetStringObj("2").Saved);
        }

        [Fact]
        public async Task ReadValuesOfEachTypeLandInTheDataService()
        {
            using var link = new UnitLink();
            await ConnectAndLoadAsync(link);
            string setpoint = GidData.GetGid("OCCCOOLINGSP").ToString();
            string count = GidData.GetGid("MBA2LNUMOFSENSORS").ToString();
            (string, string, string) unit = (link.Device.GetAnalogPV(setpoint), link.Device.GetAnalogPV(count), link.Device.GetMultistatePV("135"));
            // A float analog, an int analog and the multistate 135, so one read covers each
            // numeric type.
            Assert.Equal((DataTypes.Float, DataTypes.Int), (link.Device.GetAnalogDataType(setpoint), link.Device.GetAnalogDataType(count)));
            // Overwrites the kept values with 1.5, 9 and 99; the last check passes only if the
            // read brought the kept values back.
            link.Device.UpdateValue(setpoint, "1.5", ObjectType.Analog);
            link.Device.UpdateValue(count, "9", ObjectType.Analog);
            link.Device.UpdateValue("135", "99", ObjectType.Multistate);

            var done = link.Next<ReadDone, ReadDoneEventArgs>(a => a.ViewModel == Tag);
            await link.Comms.ReadNumericValueAsync(new[] { int.Parse(setpoint), int.Parse(count), 135 }, false, Tag);

            // AfterWrite is false for a read asked for on its own.
            Assert.Equal((1, false), ((await done).Status, (await done).AfterWrite));
            Assert.Equal(unit, (link.Device.GetAnalogPV(setpoint), link.Device.GetAnalogPV(count), link.Device.GetMultistatePV("135")));
        }

        [Fact]
        public async Task GetInfoBringsTheUnitsPresentValues()
        {
            using var link = new UnitLink();
            await ConnectAndLoadAsync(link);
            int setpoint = GidData.GetGid("OCCCOOLINGSP"), config = GidData.GetGid("BO1_CONFIG");
            (string, string) tableDefaults = (link.Device.GetAnalogPV(setpoint.ToString()), link.Device.GetMultistatePV(config.ToString()));
            // The write below puts 74.5 and 0 into the unit without saving to EEPROM.
            link.Device.UpdateValue(setpoint.ToString(), "74.5", ObjectType.Analog);
            link.Device.UpdateValue(config.ToString(), "0", ObjectType.Multistate);
            var written = link.Next<WriteDone, WriteDoneArgs>(a => a.ViewModel == Tag);
            await link.Comms.WriteNumericValueAsync(new[] { setpoint, config }, Tag, eeprom: false);
            Assert.Equal(1, (await written).Status);
            // Local values go back to the table defaults, so only GetParameterInfoAsync can bring
            // 74.5 and 0 back.
            link.Device.UpdateValue(setpoint.ToString(), tableDefaults.Item1, ObjectType.Analog);
            link.Device.UpdateValue(config.ToString(), tableDefaults.Item2, ObjectType.Multistate);

            await link.Comms.GetParameterInfoAsync(new[] { setpoint, config });
            // No event is awaited for GetParameterInfoAsync; the ping after it serves as the wait.
            await PingAsync(link);

            // The kept values were the table's defaults, 75.0 and 1, which differ from what the
            // unit now holds.
            Assert.Equal(("75.0", "1"), tableDefaults);
            Assert.Equal(("74.5", "0"), (link.Device.GetAnalogPV(setpoint.ToString()), link.Device.GetMultistatePV(config.ToString())));
            // State 0 of BO1_CONFIG is "Not Used", the state written above.
            Assert.Equal("Not Used", link.Device.GetMultistateObj(config.ToString()).States[0]);
        }

        [Fact]
        public async Task AWrittenSetpointIsVerifiedCommittedAndReadBack()
        {
            using var link = new UnitLink();
            await ConnectAndLoadAsync(link);
            int setpoint = GidData.GetGid("OCCCOOLINGSP");
            link.Device.UpdateValue(setpoint.ToString(), "74.5", ObjectType.Analog);

            var written = link.Next<WriteDone, WriteDoneArgs>(a => a.ViewModel == Tag);
            var readBack = link.Next<ReadDone, ReadDoneEventArgs>(a => a.ViewModel == Tag);
            // The write is asked to be checked, committed through the SAVEPARAMETERS GID and
            // stored in EEPROM; the read-back that follows has AfterWrite set.
            await link.Comms.WriteNumericValueAsync(new[] { setpoint }, Tag, true, GidData.GetGid("SAVEPARAMETERS"), eeprom: true);

            Assert.Equal(1, (await written).Status);
            Assert.True((await readBack).AfterWrite);
            // Changing the local value to 70 and reading again shows that 74.5 stayed in the unit.
            link.Device.UpdateValue(setpoint.ToString(), "70", ObjectType.Analog);
            var read = link.Next<ReadDone, ReadDoneEventArgs>(a => a.ViewModel == Tag);
            await link.Comms.ReadNumericValueAsync(new[] { setpoint }, false, Tag);
            await read;
            Assert.Equal("74.5", link.Device.GetAnalogPV(setpoint.ToString()));
        }

        [Fact]
        public async Task AWriteTheUnitRefusesFailsAndATransientWriteIsNotReadBack()
        {
            using var link = new UnitLink();
            await ConnectAndLoadAsync(link);
            int command = GidData.GetGid("KEYPADUNITCMD");
            // Sets the command to the index of its "Off" state, a value the unit takes.
            link.Device.UpdateValue(command.ToString(), link.Device.GetMultistateObj(command.ToString()).States.IndexOf("Off").ToString(), ObjectType.Multistate);
            int readBacks = 0;
            // This filter counts every tagged ReadDone in readBacks and is never awaited, so
            // readBacks still at 0 at the end shows that neither write was read back.
            var counter = link.Next<ReadDone, ReadDoneEventArgs>(a => a.ViewModel == Tag && ++readBacks > 1);

            var transient = link.Next<WriteDone, WriteDoneArgs>(a => a.ViewModel == Tag);
            // No save GID and eeprom false make this write transient.
            await link.Comms.WriteNumericValueAsync(new[] { command }, Tag, false, null, false);
            Assert.Equal(1, (await transient).Status);
            // A GID the unit doesn't hold makes it refuse the write.
            link.Device.AddAnalogObj(new BelroLia.Model.DataObjects.AnalogObj { Address = "999", PresentValue = "1", DataType = "Int" });
            var refused = link.Next<WriteDone, WriteDoneArgs>(a => a.ViewModel == Tag);
            await link.Comms.WriteNumericValueAsync(new[] { 999 }, Tag);

            // Status 2 marks the refused write.
            Assert.Equal(2, (await refused).Status);
            Assert.Equal(0, readBacks);
        }

        [Fact]
        public async Task AStringIsSetAndReadBack()
        {
            using var link = new UnitLink();
            await ConnectAndLoadAsync(link);
            string name = GidData.GetGid("DEVICENAME").ToString();
            link.Device.UpdateValue(name, "Room 12", ObjectType.String);

            var written = link.Next<WriteDone, WriteDoneArgs>(a => a.ViewModel == Tag);
            await link.Comms.SetGIDAsync(int.Parse(name), ObjectType.String, Tag, true);
            Assert.Equal(1, (await written).Status);
            // The local string is emptied first, so "Room 12" afterwards can only come from the
            // read.
            link.Device.UpdateValue(name, "", ObjectType.String);
            var read = link.Next<ReadDone, ReadDoneEventArgs>(a => a.ViewModel == Tag);
            await link.Comms.GetGIDAsync(int.Parse(name), 0, Tag);

            Assert.Equal(1, (await read).Status);
            Assert.Equal("Room 12", link.Device.GetStringPV(name));
        }

        [Fact]
        public async Task TheAlarmHistoryIsReadWithItsTexts()
        {
            // The codes 5 and 22 given here come back as the alarm history, each with its text
            // from the table.
            using var link = new UnitLink("UV_GidTable_03.00.00.csv", 5, 22);
            await ConnectAndLoadAsync(link);

            var done = link.Next<AlarmTableReadEvent>();
            await link.Comms.ReadAlarmValuesAsync();
            await done;

            Assert.Equal(new[] { (5, "Condensate Overflow"), (22, "Voltage Brownout") }, link.Device.GetAlarms().Select(a => (a.Code, a.Description)));
        }

        [Fact]
        public async Task APingSetsTheDeviceStateAndAnswersTheAskingScreen()
        {
            using var link = new UnitLink();
            await link.ConnectAsync();
            // The state is reset to None after connecting, so Application can only come from the
            // ping.
            link.Device.SetDeviceState(DeviceState.None);

            var done = link.Next<PingDone, PingDoneEventArgs>();
            await link.Comms.PingController(link.HostPort, Tag);

            Assert.Equal(Tag, (await done).ViewModel);
            Assert.Equal(DeviceState.Application, link.Device.GetDeviceState());
        }

        [Fact]
        public async Task TheUvBootLoaderTakesAGoodImageAndRefusesABadCrcTheDoasOneTakesAnImageWithoutCrc()
        {
            var crc = new CRCCheck();
            // 1300 bytes make three blocks of 512, 512 and 276 bytes.
            byte[] image = new byte[1300];
            new Random(7).NextBytes(image);
            // GetMessageCRC leaves out the last two bytes, so the sum taken before they are set
            // still matches; sum[0] is the low byte on little-endian machines.
            byte[] sum = BitConverter.GetBytes(crc.GetMessageCRC(image));
            image[^2] = sum[0];
            image[^1] = sum[1];
            using (var link = new UnitLink())
            {
                await EnterBootLoaderAsync(link);
                Assert.True(await DownloadsAsync(link, image));
                // Flipping the first byte breaks the CRC, and the UV boot loader refuses the
                // image.
                image[0] ^= 0xFF;
                Assert.False(await DownloadsAsync(link, image));
            }

            using var doas = new UnitLink("DW_GidTable_01.01.00.csv");
            await EnterBootLoaderAsync(doas);
            // The DOAS boot loader still takes the image whose CRC was broken above.
            Assert.True(await DownloadsAsync(doas, image));
        }

        private static async Task EnterBootLoaderAsync(UnitLink link)
        {
            await link.ConnectAsync();
            await link.Comms.ResetToBootLoaderAsync();
            // The state is checked only after the ping that follows the reset has been answered,
            // since the ping sets the device state.
            await PingAsync(link);
            Assert.Equal(DeviceState.BootLoader, link.Device.GetDeviceState());
        }

        /// <summary>
        /// Sends the image as DownloadViewModel does: request, 512-byte blocks, complete; true when
        /// the boot loader accepts the whole image.
        /// </summary>
        private static async Task<bool> DownloadsAsync(UnitLink link, byte[] image)
        {
            Assert.True(await SendsAccepted(link, () => link.Comms.DownloadRequestAsync()));
            // Block numbers start at 0 and are sent as a byte; 1300 bytes give blocks 0 to 2.
            for (int block = 0; block * 512 < image.Length; block++)
            {
                byte[] part = image.Skip(block * 512).Take(512).ToArray();
                Assert.True(await SendsAccepted(link, () => link.Comms.DownloadBlocksAsync(part, (byte)block)));
            }
            // The request and every block must be accepted; only the completion's result is
            // returned, so a bad CRC shows as false here.
            return await SendsAccepted(link, () => link.Comms.DownloadCompleteAsync(image));
        }

        /// <summary>
        /// Pings the unit and waits for the answer; queued behind a request, it shows when that
        /// request's answer has been handled.
        /// </summary>
        private static async Task PingAsync(UnitLink link)
        {
            var ping = link.Next<PingDone, PingDoneEventArgs>();
            await link.Comms.PingController(link.HostPort, Tag);
            await ping;
        }

        /// <summary>
        /// Clears the port's response flag, sends, and tells whether the unit accepted.
        /// </summary>
        private static async Task<bool> SendsAccepted(UnitLink link, Func<Task> send)
        {
            // Clearing the flag first means that a true afterwards can only come from this send's
            // answer.
            link.Ports.SetResponse(link.HostPort, false);
            await send();
            await PingAsync(link);
            return link.Ports.GetResponse(link.HostPort);
        }

        [Fact]
        public async Task ASilentUnitFailsTheConnection()
        {
            // Built with no table, the link gives the silent unit of this test.
            using var link = new UnitLink(table: null);
            var error = link.Next<DisconnectOnError>();

            // ConnectToDeviceAsync returns non-null on the failed connect, and DisconnectOnError
            // then leaves the port closed with one alert raised.
            Assert.NotNull(await link.Comms.ConnectToDeviceAsync(link.HostPort));
            await error;
            Assert.False(link.Ports.IsConnected(link.HostPort));
            Assert.Single(link.Alerts);
        }

        [Fact]
        public async Task AReadTheUnitLeavesUnansweredFails()
        {
            using var link = new UnitLink();
            await link.ConnectAsync();
            // The unit is stopped after connecting, so the read gets no answer and ReadDone comes
            // with Status 2.
            link.StopUnit();

            var read = link.Next<ReadDone, ReadDoneEventArgs>(a => a.ViewModel == Tag);
            await link.Comms.ReadNumericValueAsync(new[] { 135 }, false, Tag);

            Assert.Equal(2, (await read).Status);
        }

        [Fact]
        public void TheCrcCoversAllButTheLastTwoBytesAndOnlyLaterUvImagesCarryOne()
        {
            var crc = new CRCCheck();

            // The two trailing zero bytes sit in the CRC slot and are left out, so the sum covers
            // "123456789" alone.
            Assert.Equal(0x4B37, crc.GetMessageCRC(System.Text.Encoding.ASCII.GetBytes("123456789\0\0")));
            // The version check ignores folders and letter case and accepts UV 01.05 and later; UV
            // 01.04, DW images and names without a version are refused.
            Assert.True(crc.IsUV1_05OrLaterVersion("/firmware/UV_01.05.00.bin") && crc.IsUV1_05OrLaterVersion("uv_02.00.01.bin"));
            Assert.False(crc.IsUV1_05OrLaterVersion("UV_01.04.00.bin") || crc.IsUV1_05OrLaterVersion("DW_02.00.00.bin") || crc.IsUV1_05OrLaterVersion("UV.bin"));
        }
    }
}
