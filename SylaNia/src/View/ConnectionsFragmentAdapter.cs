using Android.OS;
using Android.Support.V4.App;

namespace SylaNia.View
{
	/// <summary>
	/// The two FConnections pages: page 0 the input devices, page 1 the output devices (the
	/// "TabId" values FMain sends).
	/// </summary>
	public class ConnectionsFragmentAdapter : FragmentStatePagerAdapter
	{
		public override int Count
		{
			get { return 2; }
		}

		//--------------------------------------------------------------------------------------------------------------

		public ConnectionsFragmentAdapter( FragmentManager fm ) : base( fm )
		{

		}

		public override Fragment GetItem( int position )
		{
			var connections = new FrConnections();

			var args = new Bundle();
			args.PutBoolean( "IsInput", position == 0 );
			connections.Arguments = args;

			return connections;
		}

		public override Java.Lang.ICharSequence GetPageTitleFormatted( int position )
		{
			return new Java.Lang.String( position == 0 ? "Input devices" : "Output devices" );
		}
	}
}
