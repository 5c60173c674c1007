/*
 * Exercises DeviceRepository as the in-memory store of one device: points of four kinds kept by
 * address, device name and state, alarms, users and the signed-in user. Most calls take an address
 * plus a kind string, so a wrong kind or an unheld address is expected to change nothing and to
 * read back as null or a default. Several setters act only after SetDeviceName has run.
 * ClearDevice empties the points and alarms but leaves the users and the state.
 */
using BelroLia.DataAccess.DeviceModel;
using BelroLia.Model.DataObjects;
using BelroLia.Model.Users;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;

namespace BelroLia.Tests.DataAccess
{
    public class DeviceRepositoryTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test case, so each test starts with
        /// an empty repository and no name carries over.
        /// </summary>
        private readonly DeviceRepository _repository = new DeviceRepository();

        [Fact]
        public void AnalogPointIsHeldAndChangedByAddress()
        {
            _repository.AddAnalogObj(new AnalogObj { Address = "24", PresentValue = "70.0", DataType = "Float", DecimalDigits = 1, EnglishUnits = "F", MetricUnits = "C", MinValue = "40", MaxValue = "90" });

            // The kind string "Analog" routes this write to the analog point at "24"; the other
            // kinds are reached the same way.
            _repository.UpdateValue("24", "71.5", "Analog");
            _repository.UpdateLabel("24", "SPACETEMP", "Analog");
            _repository.UpdateMinValue("24", "45");
            _repository.UpdateMaxValue("24", "85");

            AnalogObj point = _repository.GetAnalogObj("24");
            Assert.Equal("71.5", _repository.GetPresentValue("24", "Analog"));
            Assert.Equal(("SPACETEMP", "45", "85"), (point.Label, point.MinValue, point.MaxValue));
            // Data type, both units and decimal digits read back exactly as they were given when
            // the point was added.
            Assert.Equal(("Float", "F", "C", 1), (_repository.GetAnalogDataType("24"), _repository.GetAnalogEnglishUnits("24"), _repository.GetAnalogMetricUnits("24"), _repository.GetDecimalDigits("24")));
            // An address the device does not hold gives the documented defaults.
            Assert.Equal(("None", "", 1, null), (_repository.GetAnalogDataType("25"), _repository.GetAnalogEnglishUnits("25"), _repository.GetDecimalDigits("25"), _repository.GetAnalogObj("25")));
        }

        [Theory]
        [InlineData("Analog")]
        [InlineData("Binary")]
        [InlineData("Multistate")]
        [InlineData("String")]
        public void EachKindIsUpdatedAndRemovedOnlyThroughItsOwnType(string kind)
        {
            AddPoint(kind, "7");

            _repository.UpdateValue("7", "1", kind);
            // The wrong kind here is "Analog" for a string point and "String" for every other
            // kind. Neither this write nor the one to the unheld address "8" may disturb the "1"
            // written just before.
            _repository.UpdateValue("7", "2", kind == "String" ? "Analog" : "String");
            _repository.UpdateValue("8", "3", kind);
            Assert.Equal("1", _repository.GetPresentValue("7", kind));

            // After RemoveObject the same lookup reads null, so removal also goes by address and
            // kind.
            _repository.RemoveObject("7", kind);
            Assert.Null(_repository.GetPresentValue("7", kind));
        }

        [Fact]
        public void MultistateStatesAreReplaced()
        {
            _repository.AddMultistateObj(new MultistateObj { Address = "135", PresentValue = "0", States = new List<string> { "Off" } });

            // SetStates replaces the whole list rather than appending to it, and the object list
            // still holds one point, so no second point appears for the address.
            _repository.SetStates("135", new List<string> { "Off", "Auto" });

            Assert.Equal(new[] { "Off", "Auto" }, _repository.GetMultistateObj("135").States);
            Assert.Single(_repository.GetMultistateObjectList());
        }

        [Fact]
        public void VisibilityAndReadWriteChangeOnlyOnceTheDeviceHasAName()
        {
            _repository.AddStringObj(new StringObj { Address = "2", Visibility = true, ReadWrite = true });

            // Before any device name is set, both setters are expected to be ignored, leaving the
            // true values given when the point was added.
            _repository.SetVisibility("2", false, "String");
            _repository.SetReadWrite("2", false, "String");
            Assert.True(_repository.GetStringObj("2").Visibility && _repository.GetStringObj("2").ReadWrite);

            _repository.SetDeviceName("Unit_Vent");
            _repository.SetVisibility("2", false, "String");
            _repository.SetReadWrite("2", false, "String");
            Assert.False(_repository.GetStringObj("2").Visibility || _repository.GetStringObj("2").ReadWrite);
        }

        [Fact]
        public void AlarmsAreKeptOnlyForANamedDevice()
        {
            var alarms = new ObservableCollection<AlarmObj> { new AlarmObj { Code = 5, Description = "Condensate Overflow" } };

            // Without a device name the alarms are dropped. Once the device is named, Assert.Same
            // shows the repository keeps the very collection passed in, so later changes to that
            // collection show through GetAlarms.
            _repository.AddAlarms(alarms);
            Assert.Empty(_repository.GetAlarms());

            _repository.SetDeviceName("Unit_Vent");
            _repository.AddAlarms(alarms);
            Assert.Same(alarms, _repository.GetAlarms());
        }

        [Fact]
        public void DefaultUsersRiseInLevelAndAGuestIsSignedIn()
        {
            // The default users come in this order with levels 1, 2 and 4. The user signed in at
            // start has level 0, below all of them.
            Assert.Equal(new[] { ("Maintenance", 1), ("Technician", 2), ("Engineer", 4) },
                _repository.GetUsers().Select(u => (u.UserName, u.UserLevel)));
            Assert.Equal(0, _repository.GetCurrentUser().UserLevel);

            // Last() picks the Engineer, the highest level, and SetCurrentUser keeps that same
            // instance rather than a copy.
            User engineer = _repository.GetUsers().Last();
            _repository.SetCurrentUser(engineer);
            Assert.Same(engineer, _repository.GetCurrentUser());
        }

        [Fact]
        public void ClearDeviceEmptiesPointsAndAlarmsButKeepsUsersAndState()
        {
            _repository.SetDeviceName("DOAS_WSHP");
            _repository.SetDeviceState("Application");
            _repository.AddCommsProtocol("USB_Serial");
            AddPoint("Analog", "1");
            AddPoint("Multistate", "2");
            _repository.AddAlarms(new ObservableCollection<AlarmObj> { new AlarmObj { Code = 1 } });
            User engineer = _repository.GetUsers().Last();
            _repository.SetCurrentUser(engineer);

            // The name passed to ClearDevice replaces "DOAS_WSHP", while the state "Application"
            // set before it survives.
            _repository.ClearDevice("NULL");

            Assert.Equal(("NULL", "Application"), (_repository.GetDeviceName(), _repository.GetDeviceState()));
            Assert.Empty(_repository.GetAnalogObjectList());
            Assert.Empty(_repository.GetMultistateObjectList());
            Assert.Empty(_repository.GetAlarms());
            Assert.Equal(3, _repository.GetUsers().Count);
            Assert.Same(engineer, _repository.GetCurrentUser());
        }

        /// <summary>
        /// Adds a bare point of the given kind with the value "0"; any kind not matched, "String"
        /// included, falls to the string case.
        /// </summary>
        private void AddPoint(string kind, string address)
        {
            switch (kind)
            {
                case "Analog": _repository.AddAnalogObj(new AnalogObj { Address = address, PresentValue = "0" }); break;
                case "Binary": _repository.AddBinaryObj(new BinaryObj { Address = address, PresentValue = "0" }); break;
                case "Multistate": _repository.AddMultistateObj(new MultistateObj { Address = address, PresentValue = "0" }); break;
                default: _repository.AddStringObj(new StringObj { Address = address, PresentValue = "0" }); break;
            }
        }
    }
}
