/*
 * Binds NativeUI checkbox items to shared ReferenceContainer<bool> values held in two static maps,
 * one driving each item's Checked state and one its Enabled state. Update copies the current
 * container values onto the items, so a change made to a container elsewhere shows on the menu
 * after the next Update; Clear drops every binding.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using NativeUI;

using VehicleControl;

namespace VehicleControl
{
    public class MenuUpdater
    {
        /// <summary>
        /// Keyed by item, so each item has at most one bound container and adding it again replaces
        /// the binding.
        /// </summary>
        private static Dictionary<UIMenuCheckboxItem, ReferenceContainer<bool>> Checkboxes = new Dictionary<UIMenuCheckboxItem, ReferenceContainer<bool>>();

        private static Dictionary<UIMenuCheckboxItem, ReferenceContainer<bool>> CheckboxesEnabled = new Dictionary<UIMenuCheckboxItem, ReferenceContainer<bool>>();

        public static void AddCheckBox(ref UIMenuCheckboxItem item, ref ReferenceContainer<bool> reference)
        {
            if(!Checkboxes.ContainsKey(item))
            {
                Checkboxes.Add(item, reference);
            }
            else
            {
                Checkboxes.Remove(item);
                Checkboxes.Add(item, reference);
            }
        }

        public static void AddCheckBoxEnabled(ref UIMenuCheckboxItem item, ref ReferenceContainer<bool> reference)
        {
            if (!CheckboxesEnabled.ContainsKey(item))
            {
                CheckboxesEnabled.Add(item, reference);
            }
            else
            {
                CheckboxesEnabled.Remove(item);
                CheckboxesEnabled.Add(item, reference);
            }
        }

        /// <summary>
        /// Only unbinds from the Checked map; an Enabled binding for the same item stays until
        /// Clear.
        /// </summary>
        public static void RemoveCheckbox(UIMenuCheckboxItem item)
        {
            if (Checkboxes.ContainsKey(item))
                Checkboxes.Remove(item);
        }

        public static bool CheckboxExists(UIMenuCheckboxItem item)
        {
            return Checkboxes.ContainsKey(item);
        }

        public static void UpdateCheckBoxes()
        {
            foreach (KeyValuePair<UIMenuCheckboxItem, ReferenceContainer<bool>> box in Checkboxes)
            {
                if (box.Key != null)
                {
                    // Writes only when the values differ, so an item already in sync is left
                    // untouched.
                    if (box.Key.Checked != box.Value.Value)
                        box.Key.Checked = box.Value.Value;
                }
            }

            // Same sync for the Enabled map, run after the Checked map.
            foreach(KeyValuePair<UIMenuCheckboxItem, ReferenceContainer<bool>> box in CheckboxesEnabled)
            {
                if (box.Key != null)
                {
                    if (box.Key.Enabled != box.Value.Value)
                        box.Key.Enabled = box.Value.Value;
                }
            }
        }

        public static void Clear()
        {
            Checkboxes.Clear();
            CheckboxesEnabled.Clear();
        }

        public static void Update()
        {
            UpdateCheckBoxes();
        }
    }
}
