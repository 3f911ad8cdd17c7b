// Stand-in for the menus of Android.Views (Mono.Android): IMenu, IMenuItem, IContextMenu and
// MenuInflater, which reads Resources/menu/<Name>.xml (a missing menu or id 0 gives no items).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Driver;
using Android.Graphics.Drawables;

namespace Android.Views
{
    /// <summary>
    /// Menus are plain in-memory lists: Add and MenuInflater fill a SimpleMenu, and All walks
    /// submenus depth first, each item ahead of its own children.
    /// </summary>
    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem FindItem(int id);

        IMenuItem GetItem(int index);
    }

    public interface IMenuItem
    {
        Drawable Icon { get; }

        int ItemId { get; }

        IContextMenuContextMenuInfo MenuInfo { get; }

        IMenuItem SetIcon(int iconRes);

        IMenuItem SetVisible(bool visible);
    }

    public interface IContextMenu : IMenu
    {
        IContextMenu SetHeaderTitle(string title);
    }

    public interface IContextMenuContextMenuInfo
    {
    }

    internal class SimpleMenu : Java.Lang.Object, IMenu
    {
        public SimpleMenu(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public List<SimpleMenuItem> Items { get; } = new List<SimpleMenuItem>();

        /// <summary>
        /// groupId and order are ignored and items stay in the order of the calls, where Android
        /// sorts them by order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new SimpleMenuItem(itemId, title);
            Items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id)
        {
            return All().FirstOrDefault(i => i.ItemId == id);
        }

        public IMenuItem GetItem(int index)
        {
            return Items[index];
        }

        /// <summary>Every item, those of submenus included.</summary>
        public IEnumerable<SimpleMenuItem> All()
        {
            foreach (SimpleMenuItem item in Items)
            {
                yield return item;
                if (item.SubMenu != null)
                {
                    foreach (SimpleMenuItem sub in item.SubMenu.All())
                    {
                        yield return sub;
                    }
                }
            }
        }
    }

    internal sealed class SimpleContextMenu : SimpleMenu, IContextMenu
    {
        public SimpleContextMenu(Context context) : base(context) { }

        public string HeaderTitle { get; private set; }

        public IContextMenu SetHeaderTitle(string title)
        {
            HeaderTitle = title;
            return this;
        }
    }

    internal sealed class SimpleMenuItem : Java.Lang.Object, IMenuItem
    {
        public SimpleMenuItem(int itemId, string title)
        {
            ItemId = itemId;
            Title = title;
        }

        public int ItemId { get; }

        public string Title { get; }

        public bool IsVisible { get; private set; } = true;

        public int IconId { get; private set; }

        public Drawable Icon { get; private set; }

        public IContextMenuContextMenuInfo MenuInfo { get; set; }

        public SimpleMenu SubMenu { get; set; }

        public IMenuItem SetIcon(int iconRes)
        {
            IconId = iconRes;
            Icon = iconRes == 0 ? null : ResourceTable.LoadDrawable(iconRes);
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        internal MenuInflater(Context context)
        {
            _context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            XDocument document = menuRes == 0 ? null : ResourceTable.LoadXml("menu", menuRes);
            if (document != null)
            {
                // Only a SimpleMenu can be filled here, and any other IMenu throws
                // InvalidCastException; Android inflates into any menu.
                AddItems(document.Root, (SimpleMenu)menu);
            }
        }

        /// <summary>
        /// Only the id, title, icon and visible attributes are read, and groups are flattened, so
        /// group attributes and all other item attributes are ignored.
        /// </summary>
        private void AddItems(XElement parent, SimpleMenu menu)
        {
            foreach (XElement element in parent.Elements())
            {
                if (element.Name.LocalName == "group")
                {
                    AddItems(element, menu);
                    continue;
                }
                if (element.Name.LocalName != "item")
                {
                    continue;
                }
                int id = ResourceTable.IdFor(ResourceTable.Attr(element, "id"));
                var item = (SimpleMenuItem)menu.Add(0, id, menu.Items.Count, ResourceTable.ResolveText(ResourceTable.Attr(element, "title")));
                string icon = ResourceTable.Attr(element, "icon");
                if (icon != null)
                {
                    item.SetIcon(ResourceTable.IdFor(icon));
                }
                if (ResourceTable.Attr(element, "visible") == "false")
                {
                    item.SetVisible(false);
                }
                XElement sub = element.Elements().FirstOrDefault(e => e.Name.LocalName == "menu");
                if (sub != null)
                {
                    item.SubMenu = new SimpleMenu(_context);
                    AddItems(sub, item.SubMenu);
                }
            }
        }
    }
}
