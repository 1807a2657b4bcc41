using System.Drawing;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// ItemButton class to wrap attributes
    /// </summary>
    public class ItemButton
    {
        /// <summary>
        /// Parent node of current ItemButton, which refers to a GroupButton
        /// </summary>
        public GroupButton ParentGroup;
        /// <summary>
        /// Button control instance for UI control
        /// </summary>
        public Button Control;

        /// <summary>
        /// Leaves Control null. PositionGroup reads child.Control, so an item built this way needs
        /// a Control before it is laid out in a group.
        /// </summary>
        public ItemButton(){}

        /// <summary>
        /// Construct an item button with specified title string
        /// </summary>
        /// <param name="title">title string</param>
        public ItemButton(string title)
        {
            this.Control = new Button();
            this.Control.Text = title;
            this.Control.BackColor = System.Drawing.Color.Transparent;
            
            // New items start with the deselected image, stretched over the fixed button size.
            this.Control.BackgroundImage = Constant.ItemButtonDeselected_Image;
            this.Control.BackgroundImageLayout = ImageLayout.Stretch;
            this.Control.ForeColor = System.Drawing.Color.DimGray;
            this.Control.Size = Constant.ItemButton_Size;
            this.Control.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Control.FlatStyle = FlatStyle.Flat;   
        }
    }
}
