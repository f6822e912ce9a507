// Stand-in for the Android platform (Mono.Android): Android.Views.IMenu, IMenuItem, ISubMenu, MenuInflater,
// with the stand-in menu (AndroidStub.Menu / AndroidStub.MenuItem) that inflation fills.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
    public interface IMenu
    {
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
    }

    public interface ISubMenu : IMenu
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        ISubMenu SubMenu { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetTitle(Java.Lang.ICharSequence title);
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>Adds the items of Resources/menu/&lt;name&gt;.xml to the menu.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            var name = AndroidStub.Device.ResourceName(menuRes)
                ?? throw new InvalidOperationException($"Resource ID #0x{menuRes:x} is not a menu");
            var file = Path.Combine(AndroidStub.Device.ResourceDir, "menu", name + ".xml");
            // A missing menu file throws FileNotFoundException in this stub, where Android throws
            // Resources.NotFoundException.
            if (!File.Exists(file))
                throw new FileNotFoundException($"Menu resource not found: menu/{name}.xml", file);
            // Only a menu of this stub's own Menu class is accepted. Android's inflate fills any
            // menu, so a menu from another IMenu implementation throws ArgumentException here but
            // works on Android.
            var target = menu as AndroidStub.Menu
                ?? throw new ArgumentException("menu must be a menu created by the platform", nameof(menu));
            AddItems(XDocument.Load(file).Root, target);
        }

        private static void AddItems(XElement menuElement, AndroidStub.Menu menu)
        {
            foreach (var el in menuElement.Elements())
            {
                switch (el.Name.LocalName)
                {
                    // Of a group's attributes, this stub honours only checkableBehavior="single".
                    // Unlike Android, it does not apply the group's visible, enabled or
                    // checkableBehavior="all" settings to the group's items, and each item keeps
                    // only the checkable value it sets itself.
                    case "group":
                        var before = menu.Items.Count;
                        AddItems(el, menu);
                        if (AndroidStub.Xml.Attr(el, "checkableBehavior") == "single")
                        {
                            var group = menu.Items.GetRange(before, menu.Items.Count - before);
                            foreach (var i in group) i.SingleCheckGroup = group;
                        }
                        break;
                    case "item":
                        var item = menu.Add(AndroidStub.Xml.IdOf(el), AndroidStub.Xml.Text(el, "title"));
                        item.IconResId = AndroidStub.Xml.Ref(el, "icon", "drawable");
                        item.SetVisible(AndroidStub.Xml.Bool(el, "visible", true));
                        item.SetEnabled(AndroidStub.Xml.Bool(el, "enabled", true));
                        item.Checkable = AndroidStub.Xml.Bool(el, "checkable", false);
                        item.SetChecked(AndroidStub.Xml.Bool(el, "checked", false));
                        var sub = el.Element("menu");
                        if (sub != null)
                        {
                            var subMenu = new AndroidStub.Menu();
                            item.SubMenuItems = subMenu;
                            AddItems(sub, subMenu);
                        }
                        break;
                }
            }
        }
    }
}

namespace AndroidStub
{
    using Android.Views;

    /// <summary>The stand-in's menu (options menu, navigation menu, sub-menu).</summary>
    public class Menu : ISubMenu
    {
        public List<MenuItem> Items { get; } = new List<MenuItem>();

        public MenuItem Add(int id, string title)
        {
            var item = new MenuItem(id, title);
            Items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id)
        {
            foreach (var item in Items)
            {
                if (item.ItemId == id) return item;
                var inSub = item.SubMenuItems?.FindItem(id);
                if (inSub != null) return inSub;
            }
            return null;
        }

        public IMenuItem GetItem(int index) => Items[index];

        public int Size() => Items.Count;
    }

    /// <summary>The stand-in's menu item; the host reads Title, IsVisible, IsEnabled, IsChecked.</summary>
    public class MenuItem : IMenuItem
    {
        public MenuItem(int id, string title)
        {
            ItemId = id;
            TitleFormatted = new Android.Text.SpannableString(title ?? "");
        }

        public int ItemId { get; }
        public Java.Lang.ICharSequence TitleFormatted { get; private set; }
        public string Title => TitleFormatted?.ToString();
        public int IconResId { get; set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public bool Checkable { get; set; }
        public Menu SubMenuItems { get; set; }
        public ISubMenu SubMenu => SubMenuItems;

        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        /// <summary>Items of a group with checkableBehavior="single": checking one unchecks the others.</summary>
        public List<MenuItem> SingleCheckGroup { get; set; }

        public IMenuItem SetChecked(bool @checked)
        {
            if (@checked && SingleCheckGroup != null)
                foreach (var other in SingleCheckGroup) other.IsChecked = false;
            IsChecked = @checked;
            return this;
        }
        public IMenuItem SetTitle(Java.Lang.ICharSequence title) { TitleFormatted = title; return this; }

        public override string ToString() => Title;
    }
}
