// Stand-in for Android.Views.LayoutInflater (Mono.Android): builds view trees from the layout
// files (Resources/layout/<Name>.xml): element names are view classes, <fragment> creates the
// named fragment, <include> inserts another layout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Driver;
using Android.Widget;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly Dictionary<string, Type> ViewTypes = new Dictionary<string, Type>();
        private readonly Context _context;

        internal LayoutInflater(Context context)
        {
            _context = context;
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Build(resource, root);
            if (attachToRoot && root != null)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private View Build(int resource, ViewGroup parent)
        {
            // These platform layouts give a bare TextView with the id text1 here, without the
            // padding and text style the real layouts set.
            if (resource == Android.Resource.Layout.SimpleSpinnerItem || resource == Android.Resource.Layout.SimpleSpinnerDropDownItem || resource == Android.Resource.Layout.SimpleListItem1)
            {
                return new TextView(_context) { Id = Android.Resource.Id.Text1 };
            }
            XDocument document = ResourceTable.LoadXml("layout", resource);
            if (document == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Layout resource " + (ResourceTable.NameOf(resource) ?? "#0x" + resource.ToString("x")) + " not found");
            }
            return BuildElement(document.Root, parent);
        }

        private View BuildElement(XElement element, ViewGroup parent)
        {
            string name = element.Name.LocalName;
            if (name == "include")
            {
                View included = Build(ResourceTable.IdFor((string)element.Attribute("layout")), parent);
                int includeId = ResourceTable.IdFor(ResourceTable.Attr(element, "id"));
                if (includeId != 0)
                {
                    included.Id = includeId;
                }
                return included;
            }
            if (name == "fragment")
            {
                return BuildFragment(element, parent);
            }
            bool hasChildren = element.Elements().Any();
            Type type = ViewType(name, hasChildren);
            var view = (View)Activator.CreateInstance(type, _context);
            if (type.Name != name && !name.EndsWith("." + type.Name))
            {
                view.XmlName = name;
            }
            Apply(view, element);
            if (view is ViewGroup group)
            {
                foreach (XElement child in element.Elements())
                {
                    View childView = BuildElement(child, group);
                    if (childView != null && childView.Parent == null)
                    {
                        group.AddView(childView);
                    }
                }
            }
            return view;
        }

        private View BuildFragment(XElement element, ViewGroup parent)
        {
            string className = ResourceTable.Attr(element, "name") ?? (string)element.Attribute("class");
            int id = ResourceTable.IdFor(ResourceTable.Attr(element, "id"));
            Type type = FindType(className);
            if (type == null)
            {
                throw new InvalidOperationException("Fragment class " + className + " not found");
            }
            Activity activity = Phone.ActivityOf(_context);
            object fragment = Activator.CreateInstance(type);
            if (fragment is Android.Support.V4.App.Fragment support && activity is Android.Support.V4.App.FragmentActivity host)
            {
                return host.SupportFragmentManager.AddFromLayout(support, id, parent, this);
            }
            if (fragment is Android.App.Fragment platform && activity != null)
            {
                activity.FragmentManager.Add(platform, 0, null);
                return platform.FragmentView;
            }
            throw new InvalidOperationException("A <fragment> of " + className + " needs an activity that can host it");
        }

        /// <summary>
        /// Only id, text, src, visibility, enabled and checked are read here, while the real
        /// inflater also applies layout parameters, styles and every other attribute.
        /// </summary>
        private static void Apply(View view, XElement element)
        {
            string id = ResourceTable.Attr(element, "id");
            if (id != null)
            {
                view.Id = ResourceTable.IdFor(id);
            }
            string text = ResourceTable.Attr(element, "text");
            if (text != null && view is TextView textView)
            {
                textView.Text = ResourceTable.ResolveText(text);
            }
            string src = ResourceTable.Attr(element, "src");
            if (src != null && view is ImageView imageView)
            {
                imageView.SetImageDrawable(ResourceTable.LoadDrawable(src));
            }
            switch (ResourceTable.Attr(element, "visibility"))
            {
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
            }
            string enabled = ResourceTable.Attr(element, "enabled");
            if (enabled != null)
            {
                view.Enabled = enabled != "false";
            }
            string isChecked = ResourceTable.Attr(element, "checked");
            if (isChecked != null && view is CompoundButton compound)
            {
                compound.Checked = isChecked == "true";
            }
        }

        /// <summary>The class of a layout element: "TextView" in Android.Widget or Android.Views,
        /// "android.support.v4.view.ViewPager" as Android.Support.V4.View.ViewPager, or an app class
        /// by its full name; otherwise a plain container or view.</summary>
        private static Type ViewType(string name, bool hasChildren)
        {
            lock (ViewTypes)
            {
                Type type;
                if (ViewTypes.TryGetValue(name, out type))
                {
                    return type;
                }
                Assembly own = typeof(View).Assembly;
                if (name.Contains("."))
                {
                    string pascal = string.Join(".", name.Split('.').Select(p => p.Length > 0 ? char.ToUpperInvariant(p[0]) + p.Substring(1) : p));
                    type = own.GetType(pascal) ?? FindType(name);
                }
                else
                {
                    type = own.GetType("Android.Widget." + name) ?? own.GetType("Android.Views." + name);
                }
                if (type == null || !typeof(View).IsAssignableFrom(type) || type.GetConstructor(new[] { typeof(Context) }) == null)
                {
                    type = null;
                }
                if (type != null)
                {
                    ViewTypes[name] = type;
                    return type;
                }
                // An unknown element becomes a plain container or view here, while the real
                // inflater throws an InflateException.
                return hasChildren ? typeof(FrameLayout) : typeof(View);
            }
        }

        private static Type FindType(string fullName)
        {
            if (fullName == null)
            {
                return null;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.IsDynamic ? null : assembly.GetType(fullName);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
