/*
 * Tests DeviceDataService over a real DeviceRepository. On the service side, device name, state,
 * data type and object kind are enums, and they pass to the repository as their names. A fresh
 * repository reads back as the name NULL and the state None.
 */
using BelroLia.DataAccess.DeviceModel;
using BelroLia.Model.DataObjects;
using BelroLia.UI.DataServices;
using Xunit;

namespace BelroLia.Tests.UI
{
    public class DeviceDataServiceTests
    {
        private readonly DeviceDataService _service = new DeviceDataService(new DeviceRepository());

        [Fact]
        public void EnumsCrossToTheRepositoryAsTheirNames()
        {
            Assert.Equal((DeviceName.NULL, DeviceState.None), (_service.GetDeviceName(), _service.GetDeviceState()));

            _service.SetDeviceName(DeviceName.DOAS_WSHP);
            _service.SetDeviceState(DeviceState.BootLoader);
            Assert.Equal((DeviceName.DOAS_WSHP, DeviceState.BootLoader), (_service.GetDeviceName(), _service.GetDeviceState()));

            // ClearDevice takes no argument at this level and resets the name to NULL.
            _service.ClearDevice();
            Assert.Equal(DeviceName.NULL, _service.GetDeviceName());
        }

        [Fact]
        public void PresentValuesAreReadPerKind()
        {
            _service.AddAnalogObj(new AnalogObj { Address = "5", PresentValue = "1.5", DataType = "Float" });
            _service.AddMultistateObj(new MultistateObj { Address = "5", PresentValue = "2" });
            _service.AddStringObj(new StringObj { Address = "5", PresentValue = "UV" });

            // Three points share the address "5". The update is routed by kind, so only the
            // multistate value becomes "3", and the binary lookup reads null because no binary
            // point exists there.
            _service.UpdateValue("5", "3", ObjectType.Multistate);

            Assert.Equal(("1.5", "3", "UV", null), (_service.GetAnalogPV("5"), _service.GetMultistatePV("5"), _service.GetStringPV("5"), _service.GetBinaryPV("5")));
            // The stored "Float" parses back to DataTypes.Float, while an unheld address yields
            // DataTypes.None, the enum form of the repository's "None" default.
            Assert.Equal((DataTypes.Float, DataTypes.None), (_service.GetAnalogDataType("5"), _service.GetAnalogDataType("6")));
        }
    }
}
