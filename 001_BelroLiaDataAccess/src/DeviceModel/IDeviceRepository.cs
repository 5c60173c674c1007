/*
 * Describes the store for a single device model: its name and state, its analog, binary,
 * multistate and string objects, its alarms and its users. Objects are fetched and edited by an
 * address string, and several methods also take an objType string next to the address.
 */
using BelroLia.Model;
using BelroLia.Model.DataObjects;
using BelroLia.Model.Users;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelroLia.DataAccess.DeviceModel
{
    public interface IDeviceRepository
    {
        void AddAnalogObj(AnalogObj obj);

        void AddBinaryObj(BinaryObj obj);

        void AddCommsProtocol(string protocol);

        void AddMultistateObj(MultistateObj obj);

        void AddStringObj(StringObj obj);

        void AddAlarms(ObservableCollection<AlarmObj> objs);

        string GetAnalogDataType(string address);

        AnalogObj GetAnalogObj(string address);

        ICollection<AnalogObj> GetAnalogObjectList();

        string GetAnalogEnglishUnits(string address);

        string GetAnalogMetricUnits(string address);

        BinaryObj GetBinaryObj(string address);

        int GetDecimalDigits(string address);

        string GetDeviceName();

        string GetDeviceState();

        MultistateObj GetMultistateObj(string address);
        
        ICollection<MultistateObj> GetMultistateObjectList();

        StringObj GetStringObj(string address);

        ICollection<StringObj> GetStringObjectList();

        void SetDeviceName(string name);

        void SetDeviceState(string state);

        void SetStates(string address, List<string> states);

        /// <summary>
        /// value, label and the min and max values are passed as strings, not as numbers.
        /// </summary>
        void UpdateValue(string address, string value, string objType);

        void UpdateLabel(string address, string label, string objType);

        void UpdateMinValue(string address, string minValue);

        void UpdateMaxValue(string address, string maxValue);

        string GetPresentValue(string address, string objType);

        void SetVisibility(string address, bool value, string objType);

        void SetReadWrite(string address, bool value, string objType);

        void RemoveObject(string address, string objType);

        /// <summary>
        /// Returns an ObservableCollection, the same type AddAlarms takes, so bound views can
        /// observe changes to it.
        /// </summary>
        ObservableCollection<AlarmObj> GetAlarms();

        void ClearDevice(string DefualtDevice);

        ICollection<User> GetUsers();

        /// <summary>
        /// The current user is set and read separately from the list returned by GetUsers.
        /// </summary>
        void SetCurrentUser(User user);

        User GetCurrentUser();
    }
}
