// Replacement for NativeUI: menus answering the game's menu controls, drawn as text on standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GTA;

namespace NativeUI
{
    public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);

    public delegate void CheckboxChangeEvent(UIMenu sender, UIMenuCheckboxItem checkboxItem, bool Checked);

    public class UIMenu
    {
        internal readonly string Title;
        internal readonly string Subtitle;
        internal readonly Dictionary<UIMenuItem, UIMenu> SubMenus = new Dictionary<UIMenuItem, UIMenu>();
        internal UIMenu ParentMenu;
        int selected;

        public UIMenu(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        public event ItemSelectEvent OnItemSelect;
        public event CheckboxChangeEvent OnCheckboxChange;

        public bool Visible { get; set; }
        public List<UIMenuItem> MenuItems { get; } = new List<UIMenuItem>();

        public void AddItem(UIMenuItem item) => MenuItems.Add(item);

        public void Clear()
        {
            MenuItems.Clear();
            SubMenus.Clear();
        }

        public void RefreshIndex() => selected = 0;

        public void GoBack()
        {
            Visible = false;
            if (ParentMenu != null) ParentMenu.Visible = true;
        }

        internal void Process()
        {
            int count = MenuItems.Count;
            if (count > 0)
            {
                selected = Math.Min(selected, count - 1);
                if (Game.IsControlJustPressed(Control.FrontendUp)) selected = (selected + count - 1) % count;
                if (Game.IsControlJustPressed(Control.FrontendDown)) selected = (selected + 1) % count;
                UIMenuListItem list = MenuItems[selected] as UIMenuListItem;
                if (list != null && Game.IsControlJustPressed(Control.FrontendLeft)) list.Index = (list.Index + list.Items.Count - 1) % list.Items.Count;
                if (list != null && Game.IsControlJustPressed(Control.FrontendRight)) list.Index = (list.Index + 1) % list.Items.Count;
                if (Game.IsControlJustPressed(Control.FrontendAccept))
                {
                    Select(MenuItems[selected]);
                    return;
                }
            }
            if (Game.IsControlJustPressed(Control.FrontendCancel)) GoBack();
        }

        void Select(UIMenuItem item)
        {
            UIMenu subMenu;
            UIMenuCheckboxItem checkbox = item as UIMenuCheckboxItem;
            if (!item.Enabled) return;
            if (SubMenus.TryGetValue(item, out subMenu))
            {
                Visible = false;
                subMenu.Visible = true;
            }
            else if (checkbox != null)
            {
                checkbox.Checked = !checkbox.Checked;
                OnCheckboxChange?.Invoke(this, checkbox, checkbox.Checked);
            }
            else OnItemSelect?.Invoke(this, item, MenuItems.IndexOf(item));
        }

        internal string Draw()
        {
            StringBuilder text = new StringBuilder("[menu] " + Title + " | " + Subtitle + Environment.NewLine);
            for (int i = 0; i < MenuItems.Count; i++)
            {
                UIMenuItem item = MenuItems[i];
                text.AppendLine((i == selected ? "  > " : "    ") + item.Text + item.Value + (item.Enabled ? "" : " (disabled)"));
            }
            if (selected < MenuItems.Count && MenuItems[selected].Description != null) text.AppendLine("    -- " + MenuItems[selected].Description);
            // The ~x~ formatting codes are stripped here, where NativeUI hands them to the game's
            // text drawing to show as colours.
            return Regex.Replace(text.ToString(), "~.~", "");
        }
    }

    public class MenuPool
    {
        readonly List<UIMenu> menus = new List<UIMenu>();
        string shown;

        public void Add(UIMenu menu) => menus.Add(menu);

        public UIMenu AddSubMenu(UIMenu menu, string text)
        {
            UIMenuItem item = new UIMenuItem(text);
            UIMenu subMenu = new UIMenu(menu.Title, text) { ParentMenu = menu };
            menu.AddItem(item);
            menu.SubMenus[item] = subMenu;
            Add(subMenu);
            return subMenu;
        }

        public bool IsAnyMenuOpen() => menus.Any(menu => menu.Visible);

        // Every frame: the visible menu answers the menu controls, then is drawn where what it shows has changed.
        public void ProcessMenus()
        {
            menus.FirstOrDefault(menu => menu.Visible)?.Process();
            string text = menus.FirstOrDefault(menu => menu.Visible)?.Draw();
            // The menu is printed only when its text differs from the last printed text, while
            // NativeUI draws visible menus every frame.
            if (text != null && text != shown) Console.Write(text);
            shown = text;
        }
    }
}
