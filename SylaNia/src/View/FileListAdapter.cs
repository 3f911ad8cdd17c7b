using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Lang;

namespace SylaNia.View
{
    public class FileListAdapter : ArrayAdapter<FileSystemInfo>
    {
        public FileListAdapter(Context context, IList<FileSystemInfo> fsi) : base(context, Resource.Layout.FileListItem, Android.Resource.Id.Text1, fsi) { }

        //In pratica set della items collection
        public void AddDirectoryContents(IEnumerable<FileSystemInfo> directoryContents)
        {
            // Replaces the items instead of adding to them.
            Clear();

            // An empty folder invalidates the list instead of reporting a change.
            if (directoryContents.Any())
            {
                AddAll(directoryContents.ToArray());
                NotifyDataSetChanged();
            }
            else
                NotifyDataSetInvalidated();
        }

        //Richiamata dalla ListView per disegnare le rispettive Row
        //position indica la posizione dell'item nella list view
        //convertView indica la view può essere riutilizzata e riassegnata per non ricrearla ogni volta (recycling)
        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            FileSystemInfo item = GetItem(position);

            Android.Views.View rootView;
            Pair viewHolder;

            if (convertView == null) //Create new View
            {
                // attachToRoot is false because the ListView adds the row itself.
                rootView = Context.GetSystemService(Context.LayoutInflaterService).JavaCast<LayoutInflater>().Inflate(Resource.Layout.FileListItem, parent, false);
                // The Pair caches both child views in the row's Tag, so reused rows skip
                // FindViewById.
                viewHolder = new Pair(rootView.FindViewById<TextView>(Resource.Id.List_Filename), rootView.FindViewById<ImageView>(Resource.Id.List_Icon));
                rootView.Tag = viewHolder;
            }
            else //Reuse View
            {
                rootView = convertView;
                viewHolder = (Pair)rootView.Tag;
            }

            //Imposta nome file nella ListItem
            ((TextView)viewHolder.First).Text = item.Name;

            //Imposta icona in base al tipo di file (directory, .txt, .pdf, .mp4, .jpg, ecc.)
            //Pulsanti file obsoleti ma funzionanti https://developer.android.com/reference/android/content/Intent.htm
            if (item.IsDirectory())
                ((ImageView)viewHolder.Second).SetImageResource(Resource.Drawable.Folder);
            else
            {
                //Crea un intent "VIEW" per trovare programmi in grado di visualizzare il file cliccato (non funziona nell'emulatore x86 di Intel, quello standard funziona)
                Intent viewer = new Intent(Intent.ActionView);
                // MimeTypeMap expects the extension in lower case and without the dot.
                string extension = item.Extension.Replace(".", string.Empty).ToLower(); // Formatta estensione su lettere minuscole e senza punto
                // Null for unknown extensions; the intent then has no type, and the generic icon
                // is likely.
                string MimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
                viewer.SetDataAndType(Uri.Parse(item.FullName), MimeType);

                //Resolve activity
                ResolveInfo ri = Context.PackageManager.ResolveActivity(viewer, 0);
                // If no default handler is found, the first app that can open the file is used.
                if (ri == null) // On basic emulators, the "VIEW" intent is supported for non-pictures (images) and later Android version (4.2.1). So this is the alternative
                {
                    var activities = Context.PackageManager.QueryIntentActivities(viewer, 0).ToList();
                    if (activities.Any())
                        ri = activities.First();
                }

                //Set icon
                if (ri != null)
                {
                    // The row shows the icon of the app that would open the file.
                    Drawable icon = ri.LoadIcon(Context.PackageManager);
                    ((ImageView)viewHolder.Second).SetImageDrawable(icon);
                }
                else
                    ((ImageView)viewHolder.Second).SetImageResource(Resource.Drawable.File); //icona "generica"
            }

            return rootView;
        }
    }
}
