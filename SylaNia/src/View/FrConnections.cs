/*
 * Lists the devices associated with one role, input or output, chosen by the "IsInput" fragment
 * argument, and lets the user manage them from menus. The list and the role's running flag are
 * bound to the devices view model through AndroidBinding, so the view follows its change
 * notifications. The power item toggles the role's manager on a BackgroundWorker under a modal
 * spinner, then saves both running flags to preferences. The contacts item asks the Firebase
 * client for registered numbers, guarded by a one-shot timer that cancels the search after five
 * seconds, and the add item picks from the Bluetooth device list.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Firebase.Database;
using libInterfaces.ViewModel;
using Android.App;
using Android.Content;
using Android.Bluetooth;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Common;
using SylaNia.AppLayer;
using libWPC.ViewModel;


namespace SylaNia.View
{
    public class FrConnections : FrBase
    {
        #region Attributes
        /// <summary>
        /// Timeout in milliseconds for the registered-contacts search; used as the timer interval.
        /// </summary>
        private const double _searchContactsTime = 5000;
        private IMenuItem _switchConnections;
        private ListView _devices;
        /// <summary>
        /// One non-cancellable spinner dialog shared by the manager switch and the contacts search;
        /// each sets its title before showing it.
        /// </summary>
        private AlertDialog _progress;
        private FirebaseClient _fireClient;
        private System.Timers.Timer _timer;
        /// <summary>
        /// True shows and edits input associations, false output; set once from the arguments in
        /// OnCreate.
        /// </summary>
        private bool _isInput = true;
        #endregion

        #region Properties
        /// <summary>
        /// Mirrors the running state through the switch menu item's icon, so it can be bound to the
        /// view model flag; it reads that flag, which the icon shows.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return (_isInput) ? _vmMain.DevicesVM.IsInputRunning : _vmMain.DevicesVM.IsOutputRunning;
            }
            set
            {
                // The binding can push a value before the options menu exists; the icon is then
                // set from the view model in OnCreateOptionsMenu instead.
                if (_switchConnections != null)
                {
                    _switchConnections.SetIcon((value) ? Resource.Drawable.PowerConnectionOn : Resource.Drawable.PowerConnectionOff);
                }
            }
        }
        #endregion

        #region Constructor
        public FrConnections()
            : base()
        {
            _menuId = Resource.Menu.ConnectionsMenu;
            HasOptionsMenu = true;
            _timer = new System.Timers.Timer(_searchContactsTime);
            // One shot: the timer fires once per Start, and CheckRegisteredContacts starts it
            // again for each search.
            _timer.AutoReset = false;
            // Elapsed is raised on a thread-pool thread, not the UI thread, which is why the
            // handler posts its dialog with RunOnUiThread.
            _timer.Elapsed += On_Timer_Elapsed;
        }
        #endregion

        #region Activity Methods
        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // A missing key defaults to the input role.
            _isInput = Arguments.GetBoolean("IsInput", true);
            // The Firebase client is taken from the application object rather than created per
            // fragment.
            _fireClient = (Activity.Application as WPCApp).FireClient;
        }
        #endregion

        #region Fragment Methods
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Android.Views.View inflatedView = inflater.Inflate(Resource.Layout.ConnectionsLayout, container, false);
            _devices = inflatedView.FindViewById<ListView>(Resource.Id.DevicesList);
            _devices.ChoiceMode = ChoiceMode.Multiple;
            _devices.ItemClick += On_Devices_ItemClick;
            // Status rows are hooked as the list adds and removes child views, so each row
            // recolors itself whenever its status text changes.
            _devices.ChildViewAdded += On_Devices_ChildViewAdded;
            _devices.ChildViewRemoved += On_Devices_ChildViewRemoved;
            ClassAdapter<VMDevice> adapter = new ClassAdapter<VMDevice>(Activity, Resource.Layout.DeviceRow);
            adapter.AddBinding("Name", Android.Resource.Id.Text1, "Text");
            adapter.AddBinding("TypeTranslatedString", Resource.Id.DeviceType, "Text");
            // The status column shows the role's own status string, which UpdateStatusColor later
            // parses back into a ConnectionStatus.
            adapter.AddBinding((_isInput) ? "StatusInputString" : "StatusOutputString", Resource.Id.DeviceStatus, "Text");
            _devices.Adapter = adapter;
            // Enables the long-press menu built in OnCreateContextMenu for list rows.
            RegisterForContextMenu(_devices);
            AlertDialog.Builder progressBuilder = new AlertDialog.Builder(Activity);
            ProgressBar progressBar = new ProgressBar(Activity);
            progressBar.Indeterminate = true;
            progressBuilder.SetView(progressBar);
            _progress = progressBuilder.Create();
            // The user cannot dismiss the spinner; only the switch-completed, numbers-updated and
            // timeout handlers close it.
            _progress.SetCancelable(false);
            string vmRunningProperty = (_isInput) ? "IsInputRunning" : "IsOutputRunning";
            // Binds the role's running flag to IsRunning, whose setter swaps the power icon.
            _bindings.Add(new AndroidBinding(Activity, _vmMain.DevicesVM, vmRunningProperty, string.Empty, this, "IsRunning"));
            string vmPropertyList = (_isInput) ? "AssociatedInputDevices" : "AssociatedOutputDevices";
            // Binds the role's associated device list to the list view's Adapter property, so list
            // changes in the view model reach the rows.
            _bindings.Add(new AndroidBinding(Activity, _vmMain.DevicesVM, vmPropertyList, string.Empty, _devices, "Adapter"));
            
            return inflatedView;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            // The icon is set from the current state here because IsRunning skips the icon while
            // the menu item is still null; InvalidateOptionsMenu after a switch brings execution
            // back here.
            bool isRunning = (_isInput) ? _vmMain.DevicesVM.IsInputRunning : _vmMain.DevicesVM.IsOutputRunning;
            _switchConnections = menu.FindItem(Resource.Id.SwitchConnectionsMnu);
            _switchConnections.SetIcon((isRunning) ? Resource.Drawable.PowerConnectionOn : Resource.Drawable.PowerConnectionOff);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                #region Basic case's
                case Android.Resource.Id.Home:
                    Activity.Finish();
                    (Activity as FBase).ShowActivity(typeof(FMain));
                    break;
                case Resource.Id.SwitchConnectionsMnu:
                    _progress.SetTitle((_isInput) ? WPCStrings.General.UpdatingInputManager : WPCStrings.General.UpdatingOutputManager);
                    _progress.Show();
                    BackgroundWorker bw = new BackgroundWorker();
                    // The manager switch runs off the UI thread; only the completion handler
                    // touches preferences, the menu and the spinner.
                    bw.DoWork += (senderT, eT) => { SwitchManager(); };
                    bw.RunWorkerCompleted += On_Manager_Switched;
                    bw.RunWorkerAsync();
                    break;
                case Resource.Id.CheckRegisteredUsersMnu:
                    // An unauthenticated user is offered phone-number registration first; the
                    // contacts search only runs once the client reports an authenticated user.
                    if (!_fireClient.IsUserAuthenticated)
                    {
                        AlertDialog.Builder dialogRegister = new AlertDialog.Builder(Activity);
                        dialogRegister.SetTitle(WPCStrings.General.AppTitle);
                        dialogRegister.SetMessage(WPCStrings.General.NotRegisteredPhoneNumber);
                        dialogRegister.SetPositiveButton(WPCStrings.General.OK, On_DialogRegister_Click);
                        dialogRegister.SetNegativeButton(WPCStrings.General.Cancel, (s, e) => { });
                        dialogRegister.Show();
                    }
                    else
                    {
                        Android.Content.PM.Permission cPermission = ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.ReadContacts);
                        if (cPermission != Android.Content.PM.Permission.Granted)
                        {
                            // Request code 0; the answer arrives in OnRequestPermissionsResult,
                            // which starts the search when no result is denied.
                            RequestPermissions(new string[] { Android.Manifest.Permission.ReadContacts }, 0);
                        }
                        else
                        {
                            CheckRegisteredContacts();
                        }
                    }
                    break;
                case Resource.Id.AddMnu:
                    // DefaultAdapter is null on devices without Bluetooth, so both a missing and a
                    // disabled adapter block adding.
                    if ((BluetoothAdapter.DefaultAdapter == null) || (!BluetoothAdapter.DefaultAdapter.IsEnabled))
                    {
                        Toast.MakeText(Activity, WPCStrings.General.NoBluetoothNoAdd, ToastLength.Short).Show();
                    }
                    else
                    {
                        AlertDialog.Builder dialogAdd = new AlertDialog.Builder(Activity);
                        dialogAdd.SetTitle(Resource.String.select_device);
                        (Activity.Application as WPCApp).LoadBluetoothDevices();
                        dialogAdd.SetItems(_vmMain.DevicesVM.BluetoothDevices.ToArray(), On_ListAddDevice_Click);
                        Activity.RunOnUiThread(() => dialogAdd.Show());
                    }
                    break;
                    #endregion

            }
            // Every item, including ones not matched above, is reported as handled.
            return true;
        }

        public override void OnCreateContextMenu(IContextMenu menu, Android.Views.View view, IContextMenuContextMenuInfo menuInfo)
        {
            AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;
            // info.Position indexes the same role list the adapter is bound to, so the header
            // shows the long-pressed device's name.
            string title = (_isInput) ? _vmMain.DevicesVM.AssociatedInputDevices.ElementAt(info.Position).Name : _vmMain.DevicesVM.AssociatedOutputDevices.ElementAt(info.Position).Name;
            menu.SetHeaderTitle(title);
            string[] menuItems = Resources.GetStringArray(Resource.Array.ConnectionsContextMenu);
            for (int i = 0; i < menuItems.Length; i++)
            {
                // Each item's id equals its position in the ConnectionsContextMenu array;
                // OnContextItemSelected acts only on id 0.
                menu.Add(0, i, i, menuItems[i]);
            }
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            // Context item selections are passed to the activity's fragments until one returns
            // true, so a fragment not shown to the user declines the call and leaves it to
            // another.
            if (!UserVisibleHint)
            {
                return false;
            }

            AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
            int menuItemIndex = item.ItemId;
            // Item 0 removes the device from the role; any other id does nothing but still reports
            // handled.
            if (menuItemIndex == 0)
            {
                if (_isInput)
                {
                    VMDevice device = _vmMain.DevicesVM.AssociatedInputDevices.ElementAt(info.Position);
                    _vmMain.DevicesVM.RemoveAssociatedDeviceFromInput(device);
                    // Network devices are also removed from the Firebase contact list, keyed by
                    // their address.
                    if (device.IsNet)
                    {
                        _fireClient.DelInputContact(device.Address);
                    }
                }
                else
                {
                    VMDevice device = _vmMain.DevicesVM.AssociatedOutputDevices.ElementAt(info.Position);
                    _vmMain.DevicesVM.RemoveAssociatedDeviceFromOutput(device);
                    if (device.IsNet)
                    {
                        _fireClient.DelOutputContact(device.Address);
                    }
                }
            }
            return true;
        }
        #endregion

        #region Events
        private void On_Devices_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
        }

        private void On_Devices_ChildViewAdded(object sender, ViewGroup.ChildViewAddedEventArgs e)
        {
            TextView deviceStatusString = e.Child.FindViewById<TextView>(Resource.Id.DeviceStatus);
            UpdateStatusColor(deviceStatusString);
            // Subscribed when the row is added and unsubscribed in On_Devices_ChildViewRemoved, so
            // a row's status view carries the handler only while it is in the list.
            deviceStatusString.AfterTextChanged += On_DeviceStatusString_TextChanged;
        }

        private void On_Devices_ChildViewRemoved(object sender, ViewGroup.ChildViewRemovedEventArgs e)
        {
            TextView deviceStatusString = e.Child.FindViewById<TextView>(Resource.Id.DeviceStatus);
            deviceStatusString.AfterTextChanged -= On_DeviceStatusString_TextChanged;
        }

        private void On_DeviceStatusString_TextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            TextView editText = sender as TextView;
            UpdateStatusColor(editText);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // A single denied permission aborts with a long toast; the search only starts when no
            // entry is denied.
            foreach (Android.Content.PM.Permission result in grantResults)
            {
                if (result != Android.Content.PM.Permission.Granted)
                {
                    Toast.MakeText(Activity, WPCStrings.General.UnableToAccessContacts, ToastLength.Long).Show();
                    return;
                }
            }
            CheckRegisteredContacts();
        }

        private void On_DialogRegister_Click(object sender, DialogClickEventArgs e)
        {
            AlertDialog.Builder dialogRegister = new AlertDialog.Builder(Activity);
            dialogRegister.SetTitle(WPCStrings.General.AppTitle);
            dialogRegister.SetMessage(WPCStrings.General.InsertPhoneNumber);
            EditText input = new EditText(Activity);
            dialogRegister.SetView(input);
            // Placeholder handlers make the dialog create both buttons; the positive button's
            // Click below then takes over from the dialog's own listener.
            dialogRegister.SetPositiveButton(WPCStrings.General.OK, (s,ee) => {});
            dialogRegister.SetNegativeButton(WPCStrings.General.Cancel, (s, ee) => {});
            AlertDialog dialog = dialogRegister.Show();
            // With this listener on the button the dialog no longer closes by itself: it stays
            // open until VerifyPhoneNumber accepts the entered text.
            dialog.GetButton((int)DialogButtonType.Positive).Click += (s, ee) => {
                if((Activity.Application as WPCApp).VerifyPhoneNumber(input.Text))
                {
                    dialog.Dismiss();
                }
            };
        }

        private void On_FireClient_RegisteredNumbersUpdated(object sender, EventArgs e)
        {
            // The result arrived in time, so the timeout is cancelled and the handler unsubscribes
            // itself, making each search show at most one contact list.
            _timer.Stop();
            _progress.Dismiss();
            if (_isInput)
            {
                _fireClient.RegisteredNumbersInputUpdated -= On_FireClient_RegisteredNumbersUpdated;
            }
            else
            {
                _fireClient.RegisteredNumbersOutputUpdated -= On_FireClient_RegisteredNumbersUpdated;
            }
            AlertDialog.Builder dialogAdd = new AlertDialog.Builder(Activity);
            dialogAdd.SetTitle(Resource.String.select_device);
            (Activity.Application as WPCApp).LoadContacts(_isInput);
            dialogAdd.SetItems(_vmMain.DevicesVM.NetDevices.ToArray(), On_ListAddContact_Click);
            dialogAdd.Show();
        }

        private void On_ListAddContact_Click(object sender, DialogClickEventArgs e)
        {
            // The tapped position becomes the selected network device, which both the association
            // call and the name lookup below use.
            _vmMain.DevicesVM.SelectedNetDeviceIndex = e.Which;
            if (_isInput)
            {
                _vmMain.DevicesVM.AssociateSelectedNetDeviceAsInput(false);
                // The selected device's key is registered as an input contact with the Firebase
                // client.
                _fireClient.AddInputContact(_vmMain.DevicesVM.GetNetDeviceByName(_vmMain.DevicesVM.SelectedNetDevice).Key);
            }
            else
            {
                _vmMain.DevicesVM.AssociateSelectedNetDeviceAsOutput(false);
                _fireClient.AddOutputContact(_vmMain.DevicesVM.GetNetDeviceByName(_vmMain.DevicesVM.SelectedNetDevice).Key);
            }
        }

        public void On_Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // No result came within _searchContactsTime, so the handler detaches and the client is
            // told to stop checking for this role.
            if (_isInput)
            {
                _fireClient.RegisteredNumbersInputUpdated -= On_FireClient_RegisteredNumbersUpdated;
                _fireClient.StopCheckingRegisteredNumbersInput();
            }
            else
            {
                _fireClient.RegisteredNumbersOutputUpdated -= On_FireClient_RegisteredNumbersUpdated;
                _fireClient.StopCheckingRegisteredNumbersOutput();
            }
            _progress.Dismiss();
            // The notification dialog must be shown from the UI thread.
            Activity.RunOnUiThread(()=> (Activity as FBase).ShowNotificationDialog(WPCStrings.General.AppTitle,WPCStrings.General.UnableToSearchContacts));
        }

        private void On_ListAddDevice_Click(object sender, DialogClickEventArgs e)
        {
            // e.Which is the tapped row of the Bluetooth device dialog.
            _vmMain.DevicesVM.SelectedBluetoothDeviceIndex = e.Which;
            if (_isInput)
            {
                _vmMain.DevicesVM.AssociateSelectedBluetoothDeviceAsInput();
            }
            else
            {
                _vmMain.DevicesVM.AssociateSelectedBluetoothDeviceAsOutput();
            }
        }

        private void On_Manager_Switched(object sender, RunWorkerCompletedEventArgs e)
        {
            ISharedPreferences preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Activity.ApplicationContext);
            ISharedPreferencesEditor prefsEditor = preferences.Edit();
            // Both running flags are saved, whichever role was switched, under the keys "Input"
            // and "Output".
            prefsEditor.PutBoolean("Input", _vmMain.DevicesVM.IsInputRunning);
            prefsEditor.PutBoolean("Output", _vmMain.DevicesVM.IsOutputRunning);
            prefsEditor.Apply();
            // Rebuilding the options menu reruns OnCreateOptionsMenu, which sets the power icon
            // from the new state.
            Activity.InvalidateOptionsMenu();
            _progress.Dismiss();
        }
        #endregion

        #region Private Methods
        private void UpdateStatusColor(TextView deviceStatusString)
        {
            // The status text view's parent is the row, which holds the color swatch.
            ViewGroup rowView = deviceStatusString.Parent as ViewGroup;
            ImageView colorView = rowView.FindViewById<ImageView>(Resource.Id.DeviceStatusColor);

            // The status text must be exactly a ConnectionStatus member name, since Enum.Parse
            // throws on any other text.
            VMDevice.ConnectionStatus status = (VMDevice.ConnectionStatus)Enum.Parse(typeof(VMDevice.ConnectionStatus), deviceStatusString.Text);
            // Unavailable is gray, Connected blue, any other status red.
            Android.Graphics.Color color = (status == VMDevice.ConnectionStatus.Unavailable) ? Android.Graphics.Color.Gray : ((status == VMDevice.ConnectionStatus.Connected) ? Android.Graphics.Color.Blue : Android.Graphics.Color.Red);
            ((Android.Graphics.Drawables.GradientDrawable)colorView.Drawable).SetColor((int)color);
        }

        private void CheckRegisteredContacts()
        {
            _progress.SetTitle(WPCStrings.General.SearchingContacts);
            _progress.Show();
            // Order is timeout, subscription, then request: subscribing before calling Check means
            // an update raised during the call still reaches the handler.
            _timer.Start();
            if (_isInput)
            {
                _fireClient.RegisteredNumbersInputUpdated += On_FireClient_RegisteredNumbersUpdated;
                _fireClient.CheckRegisteredNumbersInput();
            }
            else
            {
                _fireClient.RegisteredNumbersOutputUpdated += On_FireClient_RegisteredNumbersUpdated;
                _fireClient.CheckRegisteredNumbersOutput();
            }
        }

        private void SwitchManager()
        {
            // The manager is asked for the opposite of the role's current running flag: running
            // becomes stopped and stopped becomes running.
            if (_isInput)
            {
                (Activity.Application as WPCApp).SwitchInputManager(!_vmMain.DevicesVM.IsInputRunning);
            }
            else
            {
                (Activity.Application as WPCApp).SwitchOutputManager(!_vmMain.DevicesVM.IsOutputRunning);
            }
        }

        #endregion
    }
}
