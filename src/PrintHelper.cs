/*
 * Prints either a DataGridView or an image through a print dialog. The public methods store their
 * argument in a static field, because the PrintPage handlers receive only the sender and page
 * arguments and read the grid or image from there. Any exception from the dialog or the print call
 * is shown in an error message instead of being thrown.
 */
using System.Windows.Forms;
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Printing;

namespace Monitor
{
    /// <summary>
    /// Print Helper class
    /// </summary>
    class PrintHelper
    {
        /// <summary>
        /// Set by PrintGrid just before printing and read by docToPrint_PrintPage; it keeps the
        /// last grid passed in.
        /// </summary>
        static DataGridView dataGridView = null;
        static Image printImage = null;

        /// <summary>
        /// Print DataGridView from UI
        /// </summary>
        /// <param name="dataGridView">dataGridView to be printed</param>
        public static void PrintGrid(DataGridView dataGridView)
        {
            if (dataGridView == null)
                return;

            try
            {
                PrintHelper.dataGridView = dataGridView;
                PrintDialog printDialog1 = new PrintDialog();
                PrintDocument docToPrint = new PrintDocument();
                // A new document and handler are created on each call, so handlers do not pile up
                // on a shared document.
                docToPrint.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(docToPrint_PrintPage);
                printDialog1.AllowSomePages = true;
                printDialog1.ShowHelp = true;
                printDialog1.Document = docToPrint;
                DialogResult result = printDialog1.ShowDialog();
                // Cancelling the dialog prints nothing and shows no message.
                if (result == DialogResult.OK)
                {
                    docToPrint.Print();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Print failed. Details info: {0}", ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Event method which will be evoked when creates print document
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">PrintPageEventArgs</param>
        private static void docToPrint_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // The grid is captured as a bitmap at its on-screen size and drawn at the page origin,
            // not the margin corner. No further pages are requested, so only one page prints.
            using (Bitmap bmp = new Bitmap(dataGridView.Width, dataGridView.Height))
            {
                dataGridView.DrawToBitmap(bmp, new Rectangle(0, 0, dataGridView.Width, dataGridView.Height));
                e.Graphics.DrawImage(bmp, 0, 0);
            }
            // The success message is shown from inside the page handler, once for each page
            // printed.
            MessageBox.Show("Print Successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Print graphic image from graph
        /// </summary>
        /// <param name="printImage">image which should be printed</param>
        public static void PrintGraph(Image printImage)
        {
            if (printImage == null)
                return;

            try
            {
                PrintHelper.printImage = printImage;
                PrintDialog printDialog1 = new PrintDialog();
                PrintDocument docToPrint = new PrintDocument();
                docToPrint.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(docToPrint_PrintPage_Image);
                printDialog1.AllowSomePages = true;
                printDialog1.ShowHelp = true;
                printDialog1.Document = docToPrint;
                DialogResult result = printDialog1.ShowDialog();
                if (result == DialogResult.OK)
                {
                    docToPrint.Print();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Print failed. Details info: {0}", ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Event method which will be evoked when creates print document
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">PrintPageEventArgs</param>
        private static void docToPrint_PrintPage_Image(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            Cursor.Current = Cursors.Hand;
            if (printImage == null)
            {
                return;
            }

            int x = e.MarginBounds.X;
            int y = e.MarginBounds.Y;
            int w = printImage.Width;
            int h = printImage.Height;

            // The side that is larger relative to the margin box sets the scale, which keeps the
            // aspect ratio. An 800×600 image in a 650×900 box gives 1.23 against 0.67, so w = 650
            // and h = 600 × 650 / 800 = 487 after integer division. Smaller images are scaled up
            // in the same way.
            if (((double)w / e.MarginBounds.Width) > ((double)h / e.MarginBounds.Height))
            {
                w = e.MarginBounds.Width;
                h = (printImage.Height * e.MarginBounds.Width) / printImage.Width;
            }
            else
            {
                h = e.MarginBounds.Height;
                w = (printImage.Width * e.MarginBounds.Height) / printImage.Height;
            }
            Rectangle destRect = new Rectangle(x, y, w, h);

            // The whole source image is mapped onto destRect, starting at the top-left margin
            // corner.
            e.Graphics.DrawImage(printImage, destRect, 0, 0, printImage.Width, printImage.Height, GraphicsUnit.Pixel);
            Cursor.Current = Cursors.Default;
            MessageBox.Show("Print Successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
