/*
 * Gives the app's fragments shared plumbing: one static main view model taken from the
 * application, menu inflation from _menuId, and unsubscription of every registered binding when
 * the fragment is destroyed.
 */
using System.Collections.Generic;

using Android.OS;
using Android.Views;

using Common;

using libWPC.ViewModel;

using Fragment = Android.Support.V4.App.Fragment;

namespace SylaNia.View
{
	public abstract class FrBase : Fragment
	{
		/// <summary>
		/// Static, so the first fragment created fills it and all subclasses share it afterwards.
		/// </summary>
		protected static VMMain _vmMain;
		protected int _menuId;
		protected List<AndroidBinding> _bindings = new List<AndroidBinding>();

		public override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			if (_vmMain == null)
			{
				_vmMain = ((AppLayer.WPCApp)Activity.Application).MainVM;
			}
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(_menuId, menu);
		}

		public override void OnDestroy()
		{
			// Detaches the view-model subscriptions before base teardown.
			foreach (var binding in _bindings)
			{
				binding.UnsubscribeEvents();
			}

			base.OnDestroy();
		}
	}
}
