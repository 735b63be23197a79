// Replacement for NativeUI: the menu items the mod uses.
using System.Collections.Generic;

namespace NativeUI
{
    public class UIMenuItem
    {
        public UIMenuItem(string text) : this(text, null)
        {
        }

        public UIMenuItem(string text, string description)
        {
            Text = text;
            Description = description;
            Enabled = true;
        }

        public string Text { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }

        // What the item shows after its text.
        internal virtual string Value => "";
    }

    public class UIMenuCheckboxItem : UIMenuItem
    {
        public UIMenuCheckboxItem(string text, bool check, string description) : base(text, description)
        {
            Checked = check;
        }

        public bool Checked { get; set; }

        internal override string Value => Checked ? " [x]" : " [ ]";
    }

    public class UIMenuListItem : UIMenuItem
    {
        internal readonly List<object> Items;

        public UIMenuListItem(string text, List<dynamic> items, int index, string description) : base(text, description)
        {
            Items = items;
            Index = index;
        }

        /// <summary>
        /// NativeUI's Index wraps around the count of Items; this stub keeps any value as given, so
        /// Value throws when Index falls outside Items.
        /// </summary>
        public int Index { get; set; }

        internal override string Value => " < " + Items[Index] + " >";
    }
}
