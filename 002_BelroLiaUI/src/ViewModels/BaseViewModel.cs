/*
 * Shared base for view models that show device data points. The constructor stores the injected
 * device, serial comms, dialog and event services, starts with empty point lists, and loads the
 * current user and device name. Subclasses fill the analog, multistate and string lists. They then
 * call SetObjectReadWriteVisibility to gate each point by the user's level, and
 * SubscribeValueChanged so any PresentValue edit sets HasChanges. CreatePointList turns point
 * names into GIDs and records them in the active-point dictionary. Most loops report exceptions
 * through the message dialog service instead of letting them propagate.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelroLia.Model.DataObjects;
using BelroLia.Model.Users;
using BelroLia.UI.DataServices;
using BelroLia.UI.Views.Services;
using Prism.Events;

namespace BelroLia.UI.ViewModels
{

    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        protected ISerialCommsDataService _commsDataService;
        protected IDeviceDataService _deviceDataService;
        protected IEventAggregator _eventAggregator;
        protected IMessageDialogService _messageDialogService;
        /// <summary>
        /// Keys are point names and values are their GIDs. CreatePointList fills it when this
        /// dictionary is passed by ref.
        /// </summary>
        protected Dictionary<string, int> _activePoints;

        /// <summary>
        /// All three lists start empty in the constructor. InitialLoadCheck scans only the analog
        /// list.
        /// </summary>
        protected List<AnalogObj> _analogObjList;
        protected List<MultistateObj> _multistateObjList;
        protected List<StringObj> _stringObjList;

        User _currentUser;
        public User CurrentUser
        {
            get { return _currentUser; }
            set
            {
                _currentUser = value;
                OnPropertyChanged(nameof(CurrentUser));
            }
        }


        /// <summary>
        /// The setter raises PropertyChanged only on an actual change, so repeated PresentValue
        /// edits notify once until the flag is cleared.
        /// </summary>
        protected bool _hasChanges;
        public virtual bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                if (_hasChanges != value)
                {
                    _hasChanges = value;
                    OnPropertyChanged(nameof(HasChanges));
                }
            }
        }

        /// <summary>
        /// Unlike HasChanges, this setter raises PropertyChanged on every assignment, even when the
        /// value is the same.
        /// </summary>
        protected bool _hasErrors;
        public virtual bool HasErrors
        {
            get { return _hasErrors; }
            set
            {
                _hasErrors = value;
                OnPropertyChanged(nameof(HasErrors));
            }
        }

        private string _unitType;
        public string UnitType
        {
            get { return _unitType; }
            set
            {
                _unitType = value;
                OnPropertyChanged(nameof(UnitType));
            }
        }

        /// <summary>
        /// The device data service is called right away, so it must be non-null and ready when the
        /// view model is built. If GetDeviceName returns null, the ToString call throws.
        /// </summary>
        public BaseViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService, IMessageDialogService messageDialogService, IEventAggregator eventAggregator)
        {
            _deviceDataService = deviceDataService;
            _commsDataService = serialCommsDataService;
            _eventAggregator = eventAggregator;
            _messageDialogService = messageDialogService;

            _analogObjList = new List<AnalogObj>();
            _multistateObjList = new List<MultistateObj>();
            _stringObjList = new List<StringObj>();
            _activePoints = new Dictionary<string, int>();
            CurrentUser = _deviceDataService.GetCurrentUser();
            UnitType = _deviceDataService.GetDeviceName().ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// For each object, WriteLevel -1 means always read-only; otherwise the object is writable
        /// when UserLevel &gt;= WriteLevel. It is visible when UserLevel &gt;= ReadLevel. Example:
        /// UserLevel 2, WriteLevel 3, ReadLevel 1 gives read-only but visible. A null currentUser
        /// throws inside each try and is reported once per non-empty list.
        /// </summary>
        protected void SetObjectReadWriteVisibility(User currentUser, List<AnalogObj> analogObjects = null, List<MultistateObj> multistateObjects = null, List<StringObj> stringObjects = null)
        {
            if (analogObjects != null && analogObjects.Count > 0)
            {
                try
                {
                    // An exception here skips the remaining analog objects, but the multistate and
                    // string lists are still processed afterwards.
                    foreach (var analogObj in analogObjects)
                    {
                        //setting read/write
                        if (analogObj.WriteLevel == -1)
                        {
                            _deviceDataService.SetReadWrite(analogObj.Address, false, ObjectType.Analog);
                        }
                        else if (currentUser.UserLevel >= analogObj.WriteLevel)
                        {
                            _deviceDataService.SetReadWrite(analogObj.Address, true, ObjectType.Analog);
                        }
                        else
                        {
                            _deviceDataService.SetReadWrite(analogObj.Address, false, ObjectType.Analog);
                        }

                        //setting vis
                        if (currentUser.UserLevel >= analogObj.ReadLevel)
                        {
                            _deviceDataService.SetVisibility(analogObj.Address, true, ObjectType.Analog);
                        }
                        else
                        {
                            _deviceDataService.SetVisibility(analogObj.Address, false, ObjectType.Analog);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    _messageDialogService.ShowAlertDialog(e.Message, "Read Write Visibility Setting Error for an Analog Object", MessageIcon.Error);
                }
            }

            if (multistateObjects != null && multistateObjects.Count > 0)
            {
                try
                {
                    // Same level rules as the analog loop, applied with ObjectType.Multistate.
                    foreach (var multistateObj in multistateObjects)
                    {
                        //setting read/write
                        if (multistateObj.WriteLevel == -1)
                        {
                            _deviceDataService.SetReadWrite(multistateObj.Address, false, ObjectType.Multistate);
                        }
                        else if (currentUser.UserLevel >= multistateObj.WriteLevel)
                        {
                            _deviceDataService.SetReadWrite(multistateObj.Address, true, ObjectType.Multistate);
                        }
                        else
                        {
                            _deviceDataService.SetReadWrite(multistateObj.Address, false, ObjectType.Multistate);
                        }

                        //setting vis
                        if (currentUser.UserLevel >= multistateObj.ReadLevel)
                        {
                            _deviceDataService.SetVisibility(multistateObj.Address, true, ObjectType.Multistate);
                        }
                        else
                        {
                            _deviceDataService.SetVisibility(multistateObj.Address, false, ObjectType.Multistate);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    _messageDialogService.ShowAlertDialog(e.Message, "Read Write Visibility Setting Error for a Multistate Object", MessageIcon.Error);
                }
            }

            if (stringObjects != null && stringObjects.Count > 0)
            {
                try
                {
                    // Same level rules as the analog loop, applied with ObjectType.String.
                    foreach (var stringObj in stringObjects)
                    {
                        //setting read/write
                        if (stringObj.WriteLevel == -1)
                        {
                            _deviceDataService.SetReadWrite(stringObj.Address, false, ObjectType.String);
                        }
                        else if (currentUser.UserLevel >= stringObj.WriteLevel)
                        {
                            _deviceDataService.SetReadWrite(stringObj.Address, true, ObjectType.String);
                        }
                        else
                        {
                            _deviceDataService.SetReadWrite(stringObj.Address, false, ObjectType.String);
                        }

                        //setting vis
                        if (currentUser.UserLevel >= stringObj.ReadLevel)
                        {
                            _deviceDataService.SetVisibility(stringObj.Address, true, ObjectType.String);
                        }
                        else
                        {
                            _deviceDataService.SetVisibility(stringObj.Address, false, ObjectType.String);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    _messageDialogService.ShowAlertDialog(e.Message, "Read Write Visibility Setting Error for a String Object", MessageIcon.Error);
                }

            }
        }

        /// <summary>
        /// C# events allow duplicate handlers, so subscribing the same list twice makes
        /// PresentValueChanged run twice per change. Pair each call with UnsubscribeValueChanged on
        /// the same lists.
        /// </summary>
        protected void SubscribeValueChanged(List<AnalogObj> analogObjs = null, List<MultistateObj> multistateObjs = null, List<StringObj> stringObjs = null)
        {
            try
            {
                if (analogObjs != null && analogObjs.Count > 0)
                {
                    foreach (var analogObj in analogObjs)
                    {
                        analogObj.PropertyChanged += PresentValueChanged;
                    }
                }

                if (multistateObjs != null && multistateObjs.Count > 0)
                {
                    foreach (var multistateObj in multistateObjs)
                    {
                        multistateObj.PropertyChanged += PresentValueChanged;
                    }
                }

                if (stringObjs != null && stringObjs.Count > 0)
                {
                    foreach (var stringObj in stringObjs)
                    {
                        stringObj.PropertyChanged += PresentValueChanged;
                    }
                }
            }
            catch (System.Exception e)
            {
                _messageDialogService.ShowAlertDialog(e.Message, "Unsubscribe Value Change Event Error", MessageIcon.Error);
            }

        }

        /// <summary>
        /// Each -= removes one matching handler instance. Objects that were never subscribed are
        /// left unchanged without error.
        /// </summary>
        protected void UnsubscribeValueChanged(List<AnalogObj> analogObjs = null, List<MultistateObj> multistateObjs = null, List<StringObj> stringObjs = null)
        {
            try
            {
                if (analogObjs != null && analogObjs.Count > 0)
                {
                    foreach (var analogObj in analogObjs)
                    {
                        analogObj.PropertyChanged -= PresentValueChanged;
                    }
                }

                if (multistateObjs != null && multistateObjs.Count > 0)
                {
                    foreach (var multistateObj in multistateObjs)
                    {
                        multistateObj.PropertyChanged -= PresentValueChanged;
                    }
                }

                if (stringObjs != null && stringObjs.Count > 0)
                {
                    foreach (var stringObj in stringObjs)
                    {
                        stringObj.PropertyChanged -= PresentValueChanged;
                    }
                }
            }
            catch (System.Exception e)
            {
                _messageDialogService.ShowAlertDialog(e.Message, "Unsubscribe Value Change Event Error", MessageIcon.Error);
            }
        }

        /// <summary>
        /// Only PresentValue changes count. Other property notifications from a data object, such
        /// as HasError, do not mark the view as changed. The flag is only ever set here;
        /// ShowChangesSaved clears it.
        /// </summary>
        protected void PresentValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DataObj.PresentValue))
            {
                HasChanges = true;
            }
        }

        /// <summary>
        /// Names that GidData does not know are skipped silently. Dictionary.Add throws
        /// ArgumentException if a name is already in activeList, so feeding the same name twice
        /// into one dictionary throws. Example: with ["A","B"] where only A is known, the method
        /// returns [gid of A] and activeList gains A.
        /// </summary>
        protected List<int> CreatePointList(List<string> list, ref Dictionary<string, int> activeList)
        {
            List<int> intList = new List<int>();

            foreach (string item in list)
            {
                if (GidData.Contains(item))
                {
                    var gid = GidData.GetGid(item);
                    activeList.Add(item, gid);
                    intList.Add(gid);
                }
            }

            return intList;
        }

        /// <summary>
        /// Reads the user again from the device service. Setting CurrentUser raises PropertyChanged
        /// so bound views refresh. Subclasses can override this to do more on sign-out.
        /// </summary>
        protected virtual void OnSignOut()
        {
            CurrentUser = _deviceDataService.GetCurrentUser();
        }

        /// <summary>
        /// HasErrors is reset first, then set by the first analog object with HasError. Only one
        /// warning is shown per call because the loop breaks. The return value is always false, so
        /// callers must read HasErrors to learn the outcome.
        /// </summary>
        protected bool InitialLoadCheck(string screenName)
        {
            HasErrors = false;
            foreach ( var analogObj in _analogObjList)
            {
                if (analogObj.HasError)
                {
                    HasErrors = true;
                    _messageDialogService.ShowAlertDialog($"Value loaded from unit controller for GID {analogObj.Address} is invalid or out of range. Please check all fields on the {screenName} screen.", "Alert", MessageIcon.Warning);
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// The success dialog is shown before HasChanges is cleared, so the flag stays true while
        /// the dialog is open.
        /// </summary>
        protected void ShowChangesSaved()
        {
            _messageDialogService.ShowAlertDialog("Your changes have been successfully saved!", "Success", MessageIcon.Information);
            HasChanges = false;
        }

        /// <summary>
        /// The view name goes into the dialog title and the exception message into the body.
        /// </summary>
        protected void ShowDataPointExceptionMessage(string viewName, System.Exception e)
        {
            _messageDialogService.ShowAlertDialog(e.Message, $"{viewName} - A Data Point has an incorrect GID generating an exception", MessageIcon.Error);
        }

        /// <summary>
        /// Address 0 means no linked multistate point and yields an empty string. Otherwise the
        /// point's present value is parsed as an integer and used as an index into States. For
        /// example, PV "2" returns States[2]. A non-numeric PV or an out-of-range index throws, and
        /// nothing here catches it.
        /// </summary>
        protected string GetMultistateObjString(int msmAddress)
        {
            if (msmAddress == 0) return "";
            
            var obj = _deviceDataService.GetMultistateObj(msmAddress.ToString());
            return obj.States[int.Parse(_deviceDataService.GetMultistatePV(msmAddress.ToString()))];
        }
    }
}
