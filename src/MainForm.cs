/*
 * Builds the main window from the Inverters app setting: one navigation group with an item per
 * inverter serial number, each opening its own InverterPage, and a Query group whose Month and
 * Year items both open the one QueryPage. Selecting an item swaps the page shown in the right-hand
 * host panel. On load it starts one background reader thread per inverter and reloads that
 * inverter's page on the UI thread whenever its reader reports. Closing the form clears every
 * reader's IsRunning flag.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Main window: the navigation groups on the left, the selected item's page on the right
    /// </summary>
    class MainForm : Form
    {
        internal readonly List<GroupButton> Groups = new List<GroupButton>();
        internal readonly Dictionary<string, InverterPage> InverterPages = new Dictionary<string, InverterPage>();
        internal readonly QueryPage QueryPage;
        readonly Dictionary<string, byte> inverters = new Dictionary<string, byte>();
        readonly List<InverterDataReader> readers = new List<InverterDataReader>();
        readonly Panel pageHost = new Panel();

        public MainForm()
        {
            Text = "Monitor";
            ClientSize = new Size(960, 600);
            pageHost.SetBounds(170, 0, 790, 600);
            pageHost.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(pageHost);

            // Inverters setting: "SN=slave id" pairs separated by ';'
            foreach (string pair in ConfigurationManager.AppSettings["Inverters"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A pair without '=' leaves parts one long, so parts[1] throws. The slave id must
                // parse as a byte, 0 to 255, and a serial number given twice keeps its last id.
                string[] parts = pair.Split('=');
                inverters[parts[0].Trim()] = byte.Parse(parts[1]);
            }
            // With no inverters configured, the QueryPage constructor throws, because it selects
            // index 0 of an empty list.
            QueryPage = new QueryPage(inverters.Keys);

            GroupButton inverterGroup = AddGroup("Inverters");
            foreach (string sn in inverters.Keys)
            {
                InverterPages[sn] = new InverterPage(sn);
                AddItem(inverterGroup, sn, InverterPages[sn]);
            }
            GroupButton queryGroup = AddGroup("Query");
            AddItem(queryGroup, Constant.QUERY_TYPE_MONTH, QueryPage);
            AddItem(queryGroup, Constant.QUERY_TYPE_YEAR, QueryPage);
            PositionGroups();
        }

        GroupButton AddGroup(string title)
        {
            GroupButton group = new GroupButton();
            group.ParentForm = this;
            group.Control = new Button();
            group.Control.Text = title;
            group.Control.FlatStyle = FlatStyle.Flat;
            group.Control.BackgroundImage = Constant.GroupButtonExpand_Image;
            group.Control.SetBounds(10, 0, Constant.ItemButton_Size.Width, Constant.GroupHeight);
            group.Control.Click += delegate { ToggleGroup(group); };
            group.SeperatorControl = new PictureBox();
            group.SeperatorControl.BackColor = Color.Gray;
            group.SeperatorControl.Size = new Size(160, Constant.SeperatorHeight);
            Controls.Add(group.Control);
            Controls.Add(group.SeperatorControl);
            Groups.Add(group);
            return group;
        }

        void AddItem(GroupButton group, string title, Control page)
        {
            ItemButton item = new ItemButton(title);
            item.Control.Click += delegate { SelectItem(item, page); };
            group.AddItem(item, true);
        }

        /// <summary>
        /// Expands a collapsed group or collapses an expanded one, and lays all groups out again
        /// </summary>
        void ToggleGroup(GroupButton group)
        {
            // Each click swaps the button between the expand and collapse images, read back by
            // reference, then recomputes every group's position from the top.
            bool expanded = group.Control.BackgroundImage == Constant.GroupButtonExpand_Image;
            group.Control.BackgroundImage = expanded ? Constant.GroupButtonCollapse_Image : Constant.GroupButtonExpand_Image;
            PositionGroups();
        }

        void PositionGroups()
        {
            // Each group is placed at the y it receives and returns the y where the next group
            // starts, so the groups stack from 0 in list order.
            int baseY = 0;
            foreach (GroupButton group in Groups)
                baseY = group.PositionGroup(baseY);
        }

        void SelectItem(ItemButton selected, Control page)
        {
            foreach (GroupButton group in Groups)
                foreach (ItemButton item in group.ChildItems)
                    item.Control.BackgroundImage = Constant.ItemButtonDeselected_Image;
            selected.Control.BackgroundImage = Constant.ItemButtonSelected_Image;
            // Month and Year both open the same QueryPage, so the item's text, one of the
            // QUERY_TYPE constants, tells it which query to run.
            if (page == QueryPage)
                QueryPage.QueryType = selected.Control.Text;
            // Only one page sits in the host at a time. Clear detaches the old page without
            // disposing it, so the page keeps its contents and can be shown again.
            pageHost.Controls.Clear();
            pageHost.Controls.Add(page);
        }

        /// <summary>
        /// Starts one reader per inverter, each polling on its own thread
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (KeyValuePair<string, byte> inverter in inverters)
            {
                InverterDataReader reader = new InverterDataReader(inverter.Key, inverter.Value);
                // The event fires on the reader's thread, so BeginInvoke queues the reload onto
                // the UI thread that owns the controls, and the reader does not wait for it.
                reader.OnDataQueried += sn => BeginInvoke((MethodInvoker)delegate { InverterPages[(string)sn].Reload(); });
                readers.Add(reader);
                Thread thread = new Thread(() => reader.Read());
                // Background threads do not keep the process alive after the form closes.
                thread.IsBackground = true;
                thread.Start();
            }
            // Fills each page from the database once, before any reader has reported.
            foreach (InverterPage page in InverterPages.Values)
                page.Reload();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            foreach (InverterDataReader reader in readers)
                reader.IsRunning = false;
            base.OnFormClosed(e);
        }
    }
}
