/*
 * Lists the collections received from other devices, with a separate button for the user's own
 * collection, and handles incoming share requests. A request arrives as a "senderDevice" intent
 * extra, either when the screen is created or through `OnNewIntent`. It is answered in a dialog
 * that cannot be dismissed. Accepting prepares a folder named after the sender under
 * `WPCApp.ReceivedDirPath`, drops the previous collection from that sender, and starts a Bluetooth
 * or network receiver. Denying sends the refusal over the same transport. Long-pressing the button
 * or a list row opens one shared context menu, with Send for the own collection and Delete for
 * received ones.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Bluetooth;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using SylaNia.AppLayer;
using Common;
using libWPC.ViewModel;
using libInterfaces.ViewModel;

namespace SylaNia.View
{
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class FCollections : FBase
	{
		private Button _editMyCollection;
		private ListView _collections;

		public FCollections()
		{
			_menuId = Resource.Menu.MCommon;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SetContentView(Resource.Layout.VCollections);
			Title = WPCStrings.General.TitleCollections;

			_editMyCollection = FindViewById<Button>(Resource.Id.EditMyCollection);
			_collections = FindViewById<ListView>(Resource.Id.Collections);

			_editMyCollection.Click += On_EditMyCollection_Click;
			// Registering the button lets a long press on it open the context menu that offers
			// Send for the own collection.
			RegisterForContextMenu(_editMyCollection);

			_collections.ItemClick += On_Collections_ItemClick;
			var adapter = new ClassAdapter<VMCollection>(this, Resource.Layout.CollectionListItem);
			adapter.AddBinding("Name", Android.Resource.Id.Text1, "Text");
			_collections.Adapter = adapter;
			RegisterForContextMenu(_collections);

			// Items come from `DatabaseVM.ReceivedCollections`, so list positions index that
			// sequence in the click and delete handlers.
			_bindings.Add(new AndroidBinding(this, _vmMain.DatabaseVM, "ReceivedCollections", string.Empty, _collections, "Adapter"));

			// Covers a share request carried by the intent that created this screen.
			AskReceivingCollection(Intent);
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			// A request opened while this screen is in the back stack arrives here.
			AskReceivingCollection(intent);
		}

		private void AskReceivingCollection(Intent intent)
		{
			var extras = intent.Extras;
			// With no extras, or no "senderDevice" key, `senderDevice` stays null and nothing is
			// shown.
			var senderDevice = extras?.GetString("senderDevice");
			if (senderDevice != null)
			{
				var device = _vmMain.DevicesVM.GetAssociatedInputDevice(senderDevice);
				// Requests from unknown devices, or from devices whose input is not connected, are
				// dropped without an answer.
				if (device != null && device.IsInputConnected)
				{
					var dialog = new AlertDialog.Builder(this);
					// Because the dialog cannot be cancelled, the user must pick Yes or No, and
					// each choice sends the sender a reply.
					dialog.SetCancelable(false);
					dialog.SetTitle(WPCStrings.General.ReceivingTitle);
					dialog.SetMessage(string.Format(WPCStrings.General.SharingRequestQuestion, device.Name));
					dialog.SetPositiveButton(WPCStrings.General.Yes, (s, e) => AcceptReceivingCollection(device));
					dialog.SetNegativeButton(WPCStrings.General.No, (s, e) => DenyReceivingCollection(device));
					dialog.Show();
				}
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					ShowActivity(typeof(FMain));
					break;
			}
			return true;
		}

		public override void OnCreateContextMenu(IContextMenu menu, Android.Views.View view, IContextMenuContextMenuInfo menuInfo)
		{
			var info = (AdapterView.AdapterContextMenuInfo)menuInfo;
			// For the button, `menuInfo` is not read; `info.Position` is used only in the branch
			// for list rows.
			var collection = view == _editMyCollection ? _vmMain.DatabaseVM.OwnCollection : _vmMain.DatabaseVM.ReceivedCollections.ElementAt(info.Position);
			menu.SetHeaderTitle(collection.Name);
			string[] menuItems = Resources.GetStringArray(Resource.Array.collection_context_menu);
			for (int i = 0; i < menuItems.Length; i++)
			{
				menu.Add(0, i, i, menuItems[i]);
			}
			var isOwn = view == _editMyCollection;
			// Item 0 (Send) is shown only for the own collection and item 1 (Delete) only for
			// received ones, which assumes that order in the string array.
			menu.GetItem(0).SetVisible(isOwn);
			menu.GetItem(1).SetVisible(!isOwn);
		}

		public override bool OnContextItemSelected(IMenuItem item)
		{
			var info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
			switch (item.ItemId)
			{
				case 0: // SEND
					// If the premium check fails, this handler does nothing further.
					if (((WPCApp)Application).CheckPremium())
					{
						// Sending needs the output side running and at least one connected output
						// device; otherwise a toast explains why nothing was sent.
						if (_vmMain.DevicesVM.IsOutputRunning && _vmMain.DevicesVM.NumConnectedOutputDevices > 0)
						{
							((WPCApp)Application).ShowSendDialog();
						}
						else
						{
							// There is no connected output device. The user needs to turn on the bluetooth and select a receiver device
							Toast.MakeText(this, WPCStrings.General.NoConnectedOutputDevice, ToastLength.Short).Show();
						}
					}
					break;

				case 1: // DELETE
					// The collection is removed by list position, which matches the adapter's
					// order.
					_vmMain.DatabaseVM.DelReceivedCollectionAt(info.Position);
					break;
			}
			return true;
		}

		// Events
		private void On_EditMyCollection_Click(object sender, EventArgs e)
		{
			_vmMain.CollectionsVM.SelectedCollection = _vmMain.DatabaseVM.OwnCollection;
			ShowActivity(typeof(FCollection));
		}

		private void On_Collections_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			_vmMain.CollectionsVM.SelectedCollection = _vmMain.DatabaseVM.ReceivedCollections.ElementAt(e.Position);
			ShowActivity(typeof(FCollection));
		}

		// Auxiliar methods
		private void AcceptReceivingCollection(VMDevice device)
		{
			// The target folder is named after the sending device.
			var directory = Path.Combine(WPCApp.ReceivedDirPath, device.Name);
			// A device name that resolves outside the received folder causes the request to be
			// denied instead. Examples are a name containing "..", an absolute path, or an empty
			// name that leaves the folder itself.
			if (!IsInsideDirectory(WPCApp.ReceivedDirPath, directory))
			{
				DenyReceivingCollection(device);
				return;
			}
			List<string> fileNames;
			if (Directory.Exists(directory))
			{
				// Only bare file names of what is already present are handed to the receiver, not
				// full paths.
				fileNames = Directory.GetFiles(directory).Select(x => Path.GetFileName(x)).ToList();
			}
			else
			{
				fileNames = new List<string>();
				Directory.CreateDirectory(directory);
			}

			// Any earlier collection from this device is removed before the new one is received.
			_vmMain.DatabaseVM.DelReceivedCollection(device.Name);

			if (device.IsBluetooth)
			{
				var dlgReceiving = new FrReceivingDialog(device, directory, fileNames);
				dlgReceiving.Show(FragmentManager, "Receiving");
			}
			else
			{
				((WPCApp)Application).CreateNetReceiver(device.Address, device.Name);
				var dlgReceiving = new FrReceivingDialogNet(((WPCApp)Application).NetReceiver);
				((WPCApp)Application).NetReceiver.Start(directory, fileNames);
				dlgReceiving.Show(FragmentManager, "Receiving");
			}
		}

		private static bool IsInsideDirectory(string baseDir, string path)
		{
			// The base path gets exactly one trailing separator, so "/r" becomes "/r/". Then
			// "/r/dev" passes, "/rother" fails and "/r/../x" (normalised to "/x") fails. An empty
			// base uses the current directory, and the comparison is case-sensitive.
			var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(basePath, StringComparison.Ordinal);
		}

		private void DenyReceivingCollection(VMDevice device)
		{
			// The refusal goes back over the same transport the request came from.
			if (device.IsBluetooth)
			{
				FrReceivingDialog.DenyCollectionRequest(device);
			}
			else
			{
				((WPCApp)Application).FireClient.SendCollectionDeny(device.Address);
			}
		}
	}
}
