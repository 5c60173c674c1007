/*
 * Adapts the device repository to the UI's types. Each public method forwards to one repository
 * call. Enums go in as their names, and names coming back are parsed into enums. Device name,
 * device state and analog data type go through Parse, so a name the enum does not hold becomes a
 * fallback value instead of an exception. All four present-value getters share one repository call
 * and are told apart by the ObjectType name. The service keeps no state beyond the repository it
 * was given.
 */
using BelroLia.DataAccess.DeviceModel;
using BelroLia.Model.DataObjects;
using BelroLia.Model.Users;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelroLia.UI.DataServices
{
    /// <summary>
    /// The device repository seen through the program's enums: device name, device state, object
    /// kind, protocol and data type cross to the repository as their names.
    /// </summary>
    public class DeviceDataService : IDeviceDataService
    {
        /// <summary>
        /// Every public method reads or writes through this repository, so what it holds is what
        /// the UI sees.
        /// </summary>
        private readonly IDeviceRepository _deviceRepository;

        public DeviceDataService(IDeviceRepository deviceRepository)
        {
            _deviceRepository = deviceRepository;
        }

        public void AddAnalogObj(AnalogObj obj) => _deviceRepository.AddAnalogObj(obj);

        public void AddBinaryObj(BinaryObj obj) => _deviceRepository.AddBinaryObj(obj);

        /// <summary>
        /// The protocol crosses as Protocols.ToString(), which is its member name, or its number
        /// for a value outside the enum.
        /// </summary>
        public void AddCommsProtocol(Protocols protocol) => _deviceRepository.AddCommsProtocol(protocol.ToString());

        public void AddMultistateObj(MultistateObj obj) => _deviceRepository.AddMultistateObj(obj);

        public void AddStringObj(StringObj obj) => _deviceRepository.AddStringObj(obj);

        public void AddAlarms(ObservableCollection<AlarmObj> objs) => _deviceRepository.AddAlarms(objs);

        /// <summary>
        /// If the stored name is not a DataTypes member, or is null, the result is DataTypes.None.
        /// Matching is case-sensitive, so a name that differs only in case also falls back.
        /// </summary>
        public DataTypes GetAnalogDataType(string address) => Parse(_deviceRepository.GetAnalogDataType(address), DataTypes.None);

        public AnalogObj GetAnalogObj(string address) => _deviceRepository.GetAnalogObj(address);

        public ICollection<AnalogObj> GetAnalogObjectList() => _deviceRepository.GetAnalogObjectList();

        /// <summary>
        /// The four present-value getters share GetPresentValue. The ObjectType name, "Analog"
        /// here, tells the repository which kind of object to look up.
        /// </summary>
        public string GetAnalogPV(string address) => _deviceRepository.GetPresentValue(address, ObjectType.Analog.ToString());

        public string GetAnalogEnglishUnits(string address) => _deviceRepository.GetAnalogEnglishUnits(address);

        public string GetAnalogMetricUnits(string address) => _deviceRepository.GetAnalogMetricUnits(address);

        public BinaryObj GetBinaryObj(string address) => _deviceRepository.GetBinaryObj(address);

        public string GetBinaryPV(string address) => _deviceRepository.GetPresentValue(address, ObjectType.Binary.ToString());

        public int GetDecimalDigits(string address) => _deviceRepository.GetDecimalDigits(address);

        /// <summary>
        /// Falls back to DeviceName.NULL, the name ClearDevice writes, so a cleared device and an
        /// unreadable name read the same.
        /// </summary>
        public DeviceName GetDeviceName() => Parse(_deviceRepository.GetDeviceName(), DeviceName.NULL);

        /// <summary>
        /// Falls back to DeviceState.None. A2LViewModel only starts its first read when this
        /// returns DeviceState.Application, so an unknown state skips that read.
        /// </summary>
        public DeviceState GetDeviceState() => Parse(_deviceRepository.GetDeviceState(), DeviceState.None);

        public MultistateObj GetMultistateObj(string address) => _deviceRepository.GetMultistateObj(address);

        public ICollection<MultistateObj> GetMultistateObjectList() => _deviceRepository.GetMultistateObjectList();

        public string GetMultistatePV(string address) => _deviceRepository.GetPresentValue(address, ObjectType.Multistate.ToString());

        public StringObj GetStringObj(string address) => _deviceRepository.GetStringObj(address);

        public ICollection<StringObj> GetStringObjectList() => _deviceRepository.GetStringObjectList();

        public string GetStringPV(string address) => _deviceRepository.GetPresentValue(address, ObjectType.String.ToString());

        /// <summary>
        /// The name is stored as the enum member's name, and GetDeviceName parses it back.
        /// </summary>
        public void SetDeviceName(DeviceName name) => _deviceRepository.SetDeviceName(name.ToString());

        public void SetDeviceState(DeviceState state) => _deviceRepository.SetDeviceState(state.ToString());

        public void SetStates(string address, List<string> states) => _deviceRepository.SetStates(address, states);

        public ObservableCollection<AlarmObj> GetAlarms() => _deviceRepository.GetAlarms();

        /// <summary>
        /// The value crosses as a string for every object kind. The kind's name picks which object
        /// the address belongs to.
        /// </summary>
        public void UpdateValue(string address, string value, ObjectType objType) => _deviceRepository.UpdateValue(address, value, objType.ToString());

        public void UpdateLabel(string address, string label, ObjectType objType) => _deviceRepository.UpdateLabel(address, label, objType.ToString());

        public void UpdateMinValue(string address, string minValue) => _deviceRepository.UpdateMinValue(address, minValue);

        public void UpdateMaxValue(string address, string maxValue) => _deviceRepository.UpdateMaxValue(address, maxValue);

        public void SetVisibility(string address, bool value, ObjectType objType) => _deviceRepository.SetVisibility(address, value, objType.ToString());

        public void SetReadWrite(string address, bool value, ObjectType objType) => _deviceRepository.SetReadWrite(address, value, objType.ToString());

        public void RemoveObject(string address, ObjectType objType) => _deviceRepository.RemoveObject(address, objType.ToString());

        /// <summary>
        /// Passes DeviceName.NULL's name, the same value GetDeviceName falls back to.
        /// </summary>
        public void ClearDevice() => _deviceRepository.ClearDevice(DeviceName.NULL.ToString());

        public ICollection<User> GetUsers() => _deviceRepository.GetUsers();

        public void SetCurrentUser(User user) => _deviceRepository.SetCurrentUser(user);

        public User GetCurrentUser() => _deviceRepository.GetCurrentUser();

        /// <summary>
        /// A name the enum does not hold, or none, gives the fallback.
        /// </summary>
        private static T Parse<T>(string name, T fallback) where T : struct, Enum
        {
            // This TryParse overload is case-sensitive and also accepts digit strings, so "3"
            // parses to (T)3. Null or an unmatched name gives the fallback.
            return Enum.TryParse(name, out T value) ? value : fallback;
        }
    }
}
