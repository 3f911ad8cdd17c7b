/*
 * Turns an incoming push message into a command for ControllerService. The payload's "sender" and
 * "type" entries are read first, so both keys must be present. Each recognised type sets an intent
 * action of "Net" followed by the type name, and adds the sender as "Contact". Most types also
 * copy the payload's "content" entry as "Content". The service is then started with that intent.
 */
using System;

using Android.App;
using Android.Content;
using Android.Support.V4.App;
using FirebaseMessaging = Firebase.Messaging;
using Log = Android.Util.Log;
using Firebase.Auth;
using Firebase.Messaging;
using Android.Media;
using System.Data.Common;

namespace SylaNia.AppLayer
{
	/// <summary>
	/// The Firebase messaging event filter is what lets the platform deliver received messages to
	/// this service.
	/// </summary>
	[Service]
	[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class FirebaseMsgService : FirebaseMessagingService
	{		
		public override void OnMessageReceived(RemoteMessage message)
		{
			string sender = message.Data["sender"];
			string type = message.Data["type"];

			//Create and execute intent to ControllerService
			Intent serviceIntent = new Intent(this, typeof(ControllerService));

			if (type.Equals("Tag"))
			{
				serviceIntent.SetAction("NetTag");
				serviceIntent.PutExtra("Contact", sender);
				serviceIntent.PutExtra("Content", message.Data["content"]);

			}
			else if (type.Equals("Card"))
			{
				serviceIntent.SetAction("NetCard");
				serviceIntent.PutExtra("Contact", sender);
				serviceIntent.PutExtra("Content", message.Data["content"]);
			}
			else if (type.Equals("CollectionAsk"))
			{
				// CollectionAsk and CollectionReceivedDatabase forward only the sender, so their
				// payloads need no "content" key.
				serviceIntent.SetAction("NetCollectionAsk");
				serviceIntent.PutExtra("Contact", sender);
			}
			else if (type.Equals("CollectionAccept"))
			{
				serviceIntent.SetAction("NetCollectionAccept");
				serviceIntent.PutExtra("Contact", sender);
				serviceIntent.PutExtra("Content", message.Data["content"]);
			}
			else if (type.Equals("CollectionDeny"))
			{
				serviceIntent.SetAction("NetCollectionDeny");
				serviceIntent.PutExtra("Contact", sender);
				serviceIntent.PutExtra("Content", message.Data["content"]);
			}
			else if (type.Equals("CollectionSentDatabase"))
			{
				serviceIntent.SetAction("NetCollectionSentDatabase");
				serviceIntent.PutExtra("Contact", sender);
				serviceIntent.PutExtra("Content", message.Data["content"]);
			}
			else if (type.Equals("CollectionReceivedDatabase"))
			{
				serviceIntent.SetAction("NetCollectionReceivedDatabase");
				serviceIntent.PutExtra("Contact", sender);
			}
			else
			{
				// An unknown type returns before StartService, so the message is dropped without
				// any effect.
				return;
			}
			
			
			this.StartService(serviceIntent);
		}
	}
}
