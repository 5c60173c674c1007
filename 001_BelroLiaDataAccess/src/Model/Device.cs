using BelroLia.Model.DataObjects;
using BelroLia.Model.Users;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelroLia.Model
{
    /// <summary>
    /// The connected unit: its name and state, its points by kind, its alarm history and its users.
    /// A new device has every collection empty and a guest (level 0) signed in.
    /// </summary>
    public class Device
    {
        public string Name { get; set; }
        public string State { get; set; }
        public List<string> CommsProtocols { get; } = new List<string>();
        public List<AnalogObj> AnalogValues { get; } = new List<AnalogObj>();
        public List<BinaryObj> BinaryValues { get; } = new List<BinaryObj>();
        public List<MultistateObj> MultistateValues { get; } = new List<MultistateObj>();
        public List<StringObj> StringValues { get; } = new List<StringObj>();
        public ObservableCollection<AlarmObj> AlarmValues { get; set; } = new ObservableCollection<AlarmObj>();
        public List<User> Users { get; } = new List<User>();
        public User CurrentUser { get; set; } = new User { UserName = "Guest", Password = null, UserLevel = 0 };
    }
}
