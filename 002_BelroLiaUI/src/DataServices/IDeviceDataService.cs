/*
 * Defines the store of device data. Analog, binary, multistate and string objects are each added
 * whole and then reached by a string address. The store also holds alarms, the device name and
 * state, the comms protocol, and a user list with a current user. Reads and writes go through
 * strings, so present values, units and limits cross this boundary as text. Methods that act on an
 * address of any kind take an ObjectType to say which kind of object it is.
 */
using BelroLia.Model.DataObjects;
using BelroLia.Model.Users;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelroLia.UI.DataServices
{
    public interface IDeviceDataService
    {
        void AddAnalogObj(AnalogObj obj);           
        void AddBinaryObj(BinaryObj obj);           
        void AddCommsProtocol(Protocols protocol);          
        void AddMultistateObj(MultistateObj obj);           
        void AddStringObj(StringObj obj);   
        void AddAlarms(ObservableCollection<AlarmObj> objs);
        DataTypes GetAnalogDataType(string address);        
        AnalogObj GetAnalogObj(string address);     
        ICollection<AnalogObj> GetAnalogObjectList();
        string GetAnalogPV(string address);
        string GetAnalogEnglishUnits(string address);
        string GetAnalogMetricUnits(string address);
        BinaryObj GetBinaryObj(string address);           
        string GetBinaryPV(string address);
        int GetDecimalDigits(string address);
        DeviceName GetDeviceName();
        DeviceState GetDeviceState();
        MultistateObj GetMultistateObj(string address);     
        ICollection<MultistateObj> GetMultistateObjectList();
        string GetMultistatePV(string address);
        StringObj GetStringObj(string address);
        ICollection<StringObj> GetStringObjectList();
        string GetStringPV(string address);
        void SetDeviceName(DeviceName name);
        void SetDeviceState(DeviceState state);                
        void SetStates(string address, List<string> states);
        ObservableCollection<AlarmObj> GetAlarms();
        /// <summary>
        /// The value arrives as text for every object kind; GetAnalogDataType reports how an analog
        /// address holds it.
        /// </summary>
        void UpdateValue(string address, string value, ObjectType objType);    
        void UpdateLabel(string address, string label, ObjectType objType);
        /// <summary>
        /// Unlike UpdateValue, the limit setters take no ObjectType and are given only an address.
        /// </summary>
        void UpdateMinValue(string address, string minValue);
        void UpdateMaxValue(string address, string maxValue);
        void SetVisibility(string address, bool value, ObjectType objType);
        void SetReadWrite(string address, bool value, ObjectType objType);
        void RemoveObject(string address, ObjectType objType);
        void ClearDevice();
        ICollection<User> GetUsers();
        void SetCurrentUser(User user);
        User GetCurrentUser();
    }
}
