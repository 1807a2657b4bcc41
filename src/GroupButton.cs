using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// GroupButton class to wrap some basic attributes
    /// </summary>
    public class GroupButton
    {
        /// <summary>
        /// Button control instance for UI control
        /// </summary>
        public Button Control;
        /// <summary>
        /// Seperator control instance for UI control
        /// </summary>
        public PictureBox SeperatorControl;
        /// <summary>
        /// Group button is created by which parent form
        /// </summary>
        public Form ParentForm;

        /// <summary>
        /// Childrens' item buttons, which means Item which belongs to current group
        /// </summary>
        public IList<ItemButton> ChildItems = new List<ItemButton>();
        

        /// <summary>
        /// Add item button to current group
        /// </summary>
        /// <param name="item">ItemButton instance</param>
        /// <param name="addedToForm">To indicate whether the item button should be added to parent form</param>
        public void AddItem(ItemButton item, bool addedToForm)
        {
            // Adding the same item twice is ignored, so an item never takes two slots in
            // ChildItems or in the layout done by PositionGroup.
            if (ChildItems.Contains(item))
                return;

            ChildItems.Add(item);
            item.ParentGroup = this;
            if (addedToForm)
                ParentForm.Controls.Add(item.Control);
        }

        /// <summary>
        /// Remove all item buttons in current group
        /// </summary>
        public void RemoveAllItems()
        {
            // The back reference is cleared before the list is emptied, so removed items no longer
            // point at this group.
            foreach(ItemButton item in ChildItems){
                item.ParentGroup = null;
            }
            ChildItems.Clear();
        }

        /// <summary>
        /// Position all item buttons belong to this group
        /// </summary>
        /// <param name="baseY">baseY for group</param>
        /// <returns></returns>
        public int PositionGroup(int baseY)
        {
            Point p = this.Control.Location;
            // baseY is the Y of the previous group's separator, so the group button sits one
            // separator height plus GroupSpace below it.
            p.Y = baseY + Constant.SeperatorHeight + Constant.GroupSpace;
            this.Control.Location = p;
            // Expanded state is found by reference comparison, so the expand image must be
            // assigned from Constant.GroupButtonExpand_Image itself and not from a copy of it.
            bool isExpanded = (Control.BackgroundImage == Constant.GroupButtonExpand_Image);
            int itemHeightAndSpace = Constant.ItemHeight + Constant.ItemSpace;

            if (ChildItems != null)
            {
                foreach (ItemButton child in ChildItems)
                {
                    child.Control.Visible = isExpanded;
                    if (!isExpanded)
                        continue;

                    p = this.Control.Location;
                    // Item n is placed at group top + GroupHeight + ItemSpace + n * (ItemHeight +
                    // ItemSpace), so index 0 sits right under the group button.
                    p.Y += ChildItems.IndexOf(child) * itemHeightAndSpace + Constant.GroupHeight + Constant.ItemSpace;
                    child.Control.Location = p;
                }
            }
            if (SeperatorControl != null)
            {
                p = this.Control.Location;
                p.X = 0;
                if (isExpanded)
                {
                    p.Y += ChildItems.Count * itemHeightAndSpace + Constant.GroupHeight + Constant.GroupSpace;
                }
                else
                {
                    p.Y += Constant.GroupHeight + Constant.GroupSpace;
                }
                this.SeperatorControl.Location = p;
                // The separator Y is returned to be used as baseY for the next group. Without a
                // separator, 0 is returned.
                return p.Y;
            }
            else
                return 0;
        }
    }
}
