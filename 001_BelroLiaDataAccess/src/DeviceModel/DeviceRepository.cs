/*
 * Keeps an in-memory model of one device in a single static Device field that every
 * DeviceRepository instance shares. The model holds the device's name, state, communication
 * protocols, analog, binary, multistate and string data objects, alarms and users. The constructor
 * replaces that shared Device and seeds three default users, so constructing another repository
 * discards whatever the earlier ones stored. Lookups match the Address exactly with
 * FirstOrDefault, so when addresses repeat, only the first matching object is read, changed or
 * removed. Methods taking objType pick a collection by the strings "Analog", "Binary",
 * "Multistate" and "String" and ignore any other value.
 */
using BelroLia.Model;
using BelroLia.Model.DataObjects;
using BelroLia.Model.Users;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BelroLia.DataAccess.DeviceModel
{
    /// <summary>
    /// Repository over one shared Device; all reads and writes go through the static field below
    /// rather than per-instance state.
    /// </summary>
    public class DeviceRepository : IDeviceRepository
    {
        /// <summary>
        /// Static, so every instance of the repository sees and mutates the same Device.
        /// Reassigning it anywhere affects all callers at once.
        /// </summary>
        private static Device device;

        #region Constructor

        /// <summary>
        /// Order matters: the Device must exist before CreateDefaultUsers adds to its Users
        /// collection. Because the field is static, this resets data stored through any other
        /// instance.
        /// </summary>
        public DeviceRepository()
        {
            device = new Device();

            CreateDefaultUsers();
        }
        #endregion

        #region IDeviceRepository Implementation

        #region Device Data Methods

        /// <summary>
        /// Creates a Device on demand if none exists, so the name is never written to a null
        /// reference.
        /// </summary>
        public void SetDeviceName(string name)
        {
            if (device == null)
                device = new Device();

            device.Name = name;
        }

        /// <summary>
        /// Returns null rather than throwing when no Device exists; callers must handle a null
        /// name.
        /// </summary>
        public string GetDeviceName()
        {
            if (device != null)
                return device.Name;
            else
                return null;
        }

        /// <summary>
        /// Same lazy-create pattern as SetDeviceName; the state is stored as a free-form string.
        /// </summary>
        public void SetDeviceState(string state)
        {
            if (device == null)
                device = new Device();

            device.State = state;
        }

        public string GetDeviceState()
        {
            if (device != null)
                return device.State;
            else
                return null;
        }

        /// <summary>
        /// Unlike the other add methods, this does not create a Device, and it adds only when
        /// CommsProtocols is non-null; otherwise the protocol is dropped without notice.
        /// </summary>
        public void AddCommsProtocol(string protocol)
        {
            if (device != null && device.CommsProtocols != null)
                device.CommsProtocols.Add(protocol);
        }
        #endregion

        #region Analog Object Methods
        /// <summary>
        /// Appends without checking for an existing Address, so duplicates can be added; later
        /// lookups by that address then only reach the first one.
        /// </summary>
        public void AddAnalogObj(AnalogObj obj)
        {
            if (device == null)
                device = new Device();

            device.AnalogValues.Add(obj);
        }

        /// <summary>
        /// The Count check short-circuits the search on an empty list. Both that case and a missing
        /// address return null.
        /// </summary>
        public AnalogObj GetAnalogObj(string address)
        {
            if (device != null && device.AnalogValues.Count > 0)
                return device.AnalogValues.Where(c => c.Address == address).FirstOrDefault();
            else
                return null;
        }

        /// <summary>
        /// Returns the device's AnalogValues collection, or null only when no Device exists.
        /// </summary>
        public ICollection<AnalogObj> GetAnalogObjectList()
        {
            if (device != null)
                return device.AnalogValues;
            else
                return null;
        }

        /// <summary>
        /// Falls back to the string "None" both when the list is empty and when no object has the
        /// address. For example, asking for "AI9" when only "AI1" exists returns "None".
        /// </summary>
        public string GetAnalogDataType(string address)
        {
            if (device != null && device.AnalogValues.Count > 0)
            {
                var obj = device.AnalogValues.Where(c => c.Address == address).FirstOrDefault();
                // The match is searched a second time here; both searches return the same first
                // match, so the result equals obj.DataType.
                if (obj != null)
                    return device.AnalogValues.Where(c => c.Address == address).FirstOrDefault().DataType;
                else
                    return "None";
            }
            else
                return "None";
        }

        /// <summary>
        /// The null-conditional plus ?? turns a missing object and a null EnglishUnits alike into
        /// an empty string, so callers never get null.
        /// </summary>
        public string GetAnalogEnglishUnits(string address)
        {
            if (device != null && device.AnalogValues.Count > 0)
                return device.AnalogValues.Where(c => c.Address == address).FirstOrDefault()?.EnglishUnits ?? "";
            else
                return "";
        }
        /// <summary>
        /// Mirrors GetAnalogEnglishUnits for MetricUnits, with the same empty-string fallback.
        /// </summary>
        public string GetAnalogMetricUnits(string address)
        {
            if (device != null && device.AnalogValues.Count > 0)
                return device.AnalogValues.Where(c => c.Address == address).FirstOrDefault()?.MetricUnits ?? "";
            else
                return "";
        }

        /// <summary>
        /// Stores the limit as the given string with no parsing or range check; an unknown address
        /// or empty list leaves everything unchanged.
        /// </summary>
        public void UpdateMinValue(string address, string minValue)
        {
            if (device != null && device.AnalogValues.Count > 0)
            {
                AnalogObj analog = device.AnalogValues.Where(c => c.Address == address).FirstOrDefault();
                if (analog != null)
                    analog.MinValue = minValue;
            }
        }
        /// <summary>
        /// Same rules as UpdateMinValue; nothing compares the new maximum against the stored
        /// minimum.
        /// </summary>
        public void UpdateMaxValue(string address, string maxValue)
        {
            if (device != null && device.AnalogValues.Count > 0)
            {
                AnalogObj analog = device.AnalogValues.Where(c => c.Address == address).FirstOrDefault();
                if (analog != null)
                    analog.MaxValue = maxValue;
            }
        }
        /// <summary>
        /// Defaults to 1 decimal digit when the list is empty or the address is not found. For
        /// example, an empty AnalogValues list gives 1, while a match with DecimalDigits 3 gives 3.
        /// </summary>
        public int GetDecimalDigits(string address)
        {
            if (device != null && device.AnalogValues.Count > 0)
                return device.AnalogValues.Where(c => c.Address == address).FirstOrDefault()?.DecimalDigits ?? 1;
            else
                return 1;
        }
        #endregion

        #region BinaryObject Methods
        /// <summary>
        /// Lazy-creates the Device, then appends without a duplicate-address check.
        /// </summary>
        public void AddBinaryObj(BinaryObj obj)
        {
            if (device == null)
                device = new Device();

            device.BinaryValues.Add(obj);
        }

        /// <summary>
        /// Returns null for an empty list or an unknown address.
        /// </summary>
        public BinaryObj GetBinaryObj(string address)
        {
            if (device != null && device.BinaryValues.Count > 0)
                return device.BinaryValues.Where(c => c.Address == address).FirstOrDefault();
            else
                return null;
        }
        #endregion

        #region Multistate Object Methods
        /// <summary>
        /// Same add pattern as the analog and binary adders.
        /// </summary>
        public void AddMultistateObj(MultistateObj obj)
        {
            if (device == null)
                device = new Device();

            device.MultistateValues.Add(obj);
        }

        /// <summary>
        /// First multistate object with the exact address, or null.
        /// </summary>
        public MultistateObj GetMultistateObj(string address)
        {
            if (device != null && device.MultistateValues.Count > 0)
                return device.MultistateValues.Where(c => c.Address == address).FirstOrDefault();
            else
                return null;
        }

        /// <summary>
        /// Returns MultistateValues, or null only when no Device exists.
        /// </summary>
        public ICollection<MultistateObj> GetMultistateObjectList()
        {
            if (device != null)
                return device.MultistateValues;
            else
                return null;
        }

        /// <summary>
        /// Assigns the given list to the matched object's States; no match leaves every object
        /// unchanged.
        /// </summary>
        public void SetStates(string address, List<string> states)
        {
            if (device != null && device.MultistateValues.Count > 0)
            {
                MultistateObj multistate = device.MultistateValues.Where(c => c.Address == address).FirstOrDefault();
                if (multistate != null)
                    multistate.States = states;
            }
        }
        #endregion

        #region StringBinary Object Methods
        /// <summary>
        /// Lazy-creates the Device before appending, like the other add methods.
        /// </summary>
        public void AddStringObj(StringObj obj)
        {
            if (device == null)
                device = new Device();

            device.StringValues.Add(obj);
        }

        /// <summary>
        /// First string object with the exact address, or null.
        /// </summary>
        public StringObj GetStringObj(string address)
        {
            if (device != null && device.StringValues.Count > 0)
                return device.StringValues.Where(c => c.Address == address).FirstOrDefault();
            else
                return null;
        }

        /// <summary>
        /// Returns StringValues, or null only when no Device exists.
        /// </summary>
        public ICollection<StringObj> GetStringObjectList()
        {
            if (device != null)
                return device.StringValues;
            else
                return null;
        }
        #endregion

        #region Alarm Methods

        /// <summary>
        /// Replaces the whole alarm collection rather than merging into it. It does so only once
        /// the device has a non-null Name; before that the call is ignored.
        /// </summary>
        public void AddAlarms(ObservableCollection<AlarmObj> objs)
        {
            if (device != null && device.Name != null)
                device.AlarmValues = objs;
        }

        /// <summary>
        /// Reads device directly with no null check, unlike the other getters.
        /// </summary>
        public ObservableCollection<AlarmObj> GetAlarms()
        {
            return device.AlarmValues;
        }
        #endregion

        #region Update Methods
        /// <summary>
        /// Dispatches on objType to one of the four collections and sets PresentValue on the first
        /// match. The value is stored as a string without conversion, and no Name is required,
        /// unlike SetVisibility and SetReadWrite.
        /// </summary>
        public void UpdateValue(string address, string value, string objType)
        {
            if (device != null)
            {
                switch (objType)
                {
                    // The case labels are compared exactly, so "analog" or "Analogs" falls through
                    // the switch and nothing is updated.
                    case "Analog":
                        if (device.AnalogValues.Count > 0)
                        {
                            var obj = device.AnalogValues.Where(c => c.Address == address).FirstOrDefault();
                            if (obj != null)
                                obj.PresentValue = value;
                        }
                        break;
                    case "Binary":
                        if (device.BinaryValues.Count > 0)
                        {
                            var obj = device.BinaryValues.Where(c => c.Address == address).FirstOrDefault();
                            if (obj != null)
                                obj.PresentValue = value;
                        }
                        break;
                    case "Multistate":
                        if (device.MultistateValues.Count > 0)
                        {
                            var obj = device.MultistateValues.Where(c => c.Address == address).FirstOrDefault();
                            if (obj != null)
                                obj.PresentValue = value;
                        }
                        break;
                    case "String":
                        if (device.StringValues.Count > 0)
                        {
                            var obj = device.StringValues.Where(c => c.Address == address).FirstOrDefault();
                            if (obj != null)
                                obj.PresentValue = value;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Same dispatch and matching rules as UpdateValue, but writes Label instead of
        /// PresentValue.
        /// </summary>
        public void UpdateLabel(string address, string label, string objType)
        {
            if (device != null)
            {
                switch (objType)
                {
                    case "Analog":
                        if (device.AnalogValues.Count > 0)
                        {
                            var obj = device.AnalogValues.Where(c => c.Address == address).FirstOrDefault();
                            if (obj != null)
                                obj.Label = label;
                        }
                        break;
                    case "Binary":
                        if (device.BinaryValues.Count > 0)
                        {
                            var obj = device.BinaryValues.Where(c => c.Address == address).FirstOrDefault();
                            if (obj != null)
                                obj.Label = label;
                        }
                        break;
                    case "Multistate":
                        if (device.MultistateValues.Count > 0)
                        {
                            var obj = device.MultistateValues.Where(c => c.Address == address).FirstOrDefault();
                            if (obj != null)
                                obj.Label = label;
                        }
                        break;
                    case "String":
                        if (device.StringValues.Count > 0)
                        {
                            var obj = device.StringValues.Where(c => c.Address == address).FirstOrDefault();
                            if (obj != null)
                                obj.Label = label;
                        }
                        break;
                }
            }
        }
        #endregion

        #region Get Methods
        /// <summary>
        /// Returns the PresentValue of the first object with the address in the chosen collection.
        /// Each case breaks out on an empty list or no match, reaching the shared null return.
        /// </summary>
        public string GetPresentValue(string address, string objType)
        {
            if (device != null)
            {
                switch (objType)
                {
                    case "Analog":
                        if (device.AnalogValues.Count > 0)
                        {
                            var obj = device.AnalogValues.Where(c => c.Address == address).FirstOrDefault();
                            if (obj != null)
                                return obj.PresentValue;
                        }
                        break;
                    case "Binary":
                        if (device.BinaryValues.Count > 0)
                        {
                            var obj = device.BinaryValues.Where(c => c.Address == address).FirstOrDefault();
                            if (obj != null)
                                return obj.PresentValue;
                        }
                        break;
                    case "Multistate":
                        if (device.MultistateValues.Count > 0)
                        {
                            var obj = device.MultistateValues.Where(c => c.Address == address).FirstOrDefault();
                            if (obj != null)
                                return obj.PresentValue;
                        }
                        break;
                    case "String":
                        if (device.StringValues.Count > 0)
                        {
                            var obj = device.StringValues.Where(c => c.Address == address).FirstOrDefault();
                            if (obj != null)
                                return obj.PresentValue;
                        }
                        break;
                }
            }
            // Also reached for an unrecognised objType or a missing Device, so null does not tell
            // these cases apart.
            return null;
        }
        #endregion

        #region Set Methods
        /// <summary>
        /// Requires the device to have a Name before changing anything. The lookup skips the Count
        /// check used elsewhere; FirstOrDefault on an empty list simply gives null, which the null
        /// test handles.
        /// </summary>
        public void SetVisibility(string address, bool value, string objType)
        {
            if (device != null && device.Name != null)
            {
                switch (objType)
                {
                    case "Analog":
                        var aObj = device.AnalogValues.Where(c => c.Address == address).FirstOrDefault();
                        if (aObj != null)
                            aObj.Visibility = value;
                        break;
                    case "Binary":
                        var bObj = device.BinaryValues.Where(c => c.Address == address).FirstOrDefault();
                        if (bObj != null)
                            bObj.Visibility = value;
                        break;
                    case "Multistate":
                        var bmObj = device.MultistateValues.Where(c => c.Address == address).FirstOrDefault();
                        if (bmObj != null)
                            bmObj.Visibility = value;
                        break;
                    case "String":
                        var sObj = device.StringValues.Where(c => c.Address == address).FirstOrDefault();
                        if (sObj != null)
                            sObj.Visibility = value;
                        break;
                }
            }
        }


        /// <summary>
        /// Same guard and dispatch as SetVisibility, setting ReadWrite on the first matching
        /// object.
        /// </summary>
        public void SetReadWrite(string address, bool value, string objType)
        {
            if (device != null && device.Name != null)
            {
                switch (objType)
                {
                    case "Analog":
                        var aObj = device.AnalogValues.Where(c => c.Address == address).FirstOrDefault();
                        if (aObj != null)
                            aObj.ReadWrite = value;
                        break;
                    case "Binary":
                        var bObj = device.BinaryValues.Where(c => c.Address == address).FirstOrDefault();
                        if (bObj != null)
                            bObj.ReadWrite = value;
                        break;
                    case "Multistate":
                        var bmObj = device.MultistateValues.Where(c => c.Address == address).FirstOrDefault();
                        if (bmObj != null)
                            bmObj.ReadWrite = value;
                        break;
                    case "String":
                        var sObj = device.StringValues.Where(c => c.Address == address).FirstOrDefault();
                        if (sObj != null)
                            sObj.ReadWrite = value;
                        break;
                }
            }
        }
        #endregion

        #region Remove Methods
        /// <summary>
        /// Removes at most one object, the first with the address. The inner device null checks
        /// repeat the outer one.
        /// </summary>
        public void RemoveObject(string address, string objType)
        {
            if (device != null)
            {
                switch (objType)
                {
                    case "Analog":
                        if (device != null && device.AnalogValues.Count > 0)
                            device.AnalogValues.Remove(device.AnalogValues.Where(c => c.Address == address).FirstOrDefault());
                        break;
                    case "Binary":
                        if (device != null && device.BinaryValues.Count > 0)
                            device.BinaryValues.Remove(device.BinaryValues.Where(c => c.Address == address).FirstOrDefault());
                        break;
                    case "Multistate":
                        if (device != null && device.MultistateValues.Count > 0)
                            device.MultistateValues.Remove(device.MultistateValues.Where(c => c.Address == address).FirstOrDefault());
                        break;
                    case "String":
                        if (device != null && device.StringValues.Count > 0)
                            device.StringValues.Remove(device.StringValues.Where(c => c.Address == address).FirstOrDefault());
                        break;
                }
            }
        }

        /// <summary>
        /// Empties the data, alarm and protocol collections and renames the device to the given
        /// default. Users and CurrentUser are left as they were, so the seeded users survive.
        /// </summary>
        public void ClearDevice(string DefaultDevice)
        {
            device.AnalogValues.Clear();
            device.BinaryValues.Clear();
            device.MultistateValues.Clear();
            device.StringValues.Clear();
            device.AlarmValues.Clear();
            device.CommsProtocols.Clear();
            device.Name = DefaultDevice;
        }
        #endregion

        #region Users
        /// <summary>
        /// Returns the device's Users collection, including the three seeded in the constructor.
        /// </summary>
        public ICollection<User> GetUsers()
        {
            if (device != null)
                return device.Users;
            else
                return null;
        }

        /// <summary>
        /// Accepts any User, including one not in the Users collection or null; nothing checks
        /// membership.
        /// </summary>
        public void SetCurrentUser(User user)
        {
            if (device != null)
                device.CurrentUser = user;

        }

        /// <summary>
        /// Null until SetCurrentUser is called, unless Device sets a CurrentUser itself.
        /// </summary>
        public User GetCurrentUser()
        {
            if (device != null)
                return device.CurrentUser;
            else
                return null;
        }

        /// <summary>
        /// Adds one user per level, Maintenance, Technician and Engineer, with each password passed
        /// through User.ConvertToSecureString. Called from the constructor, so every new repository
        /// adds these three to the fresh Device.
        /// </summary>
        private void CreateDefaultUsers()
        {
            device.Users.Add(new User
            {
                UserName = "Maintenance",
                Password = User.ConvertToSecureString("<MAINTENANCE_PASSWORD>"),
                UserLevel = (int)UserLevels.Maintenance
            });
            device.Users.Add(new User
            {
                UserName = "Technician",
                Password = User.ConvertToSecureString("<TECHNICIAN_PASSWORD>"),
                UserLevel = (int)UserLevels.Technician
            });
            device.Users.Add(new User
            {
                UserName = "Engineer",
                Password = User.ConvertToSecureString("<ENGINEER_PASSWORD>"),
                UserLevel = (int)UserLevels.Engineer
            });
        }
        #endregion

        #endregion
    }
}
