using System.Drawing;

namespace Monitor
{
    /// <summary>
    /// Constants shared by the UI, the readers and the queries
    /// </summary>
    class Constant
    {
        /// <summary>
        /// Milliseconds between two polls of an inverter
        /// </summary>
        public const int Monitoring_Interval = 5000;
        /// <summary>
        /// Failed polls after which the wait between polls stops growing
        /// </summary>
        public const int Monitoring_Retries = 3;

        public const string QUERY_TYPE_MONTH = "Month";
        public const string QUERY_TYPE_YEAR = "Year";
        public static readonly string[] MONTHS = { "January", "February", "March", "April", "May", "June",
            "July", "August", "September", "October", "November", "December" };

        // Layout of the navigation groups, in pixels
        public const int SeperatorHeight = 2;
        public const int GroupSpace = 6;
        public const int GroupHeight = 30;
        public const int ItemHeight = 26;
        public const int ItemSpace = 4;
        public static readonly Size ItemButton_Size = new Size(140, ItemHeight);

        // Button images: blank placeholders, each its own object, since the state is told by reference
        public static readonly Image GroupButtonExpand_Image = new Bitmap(1, 1);
        public static readonly Image GroupButtonCollapse_Image = new Bitmap(1, 1);
        public static readonly Image ItemButtonSelected_Image = new Bitmap(1, 1);
        public static readonly Image ItemButtonDeselected_Image = new Bitmap(1, 1);
    }
}
