/*
 * Draws one smoothed line of power readings on the ZedGraph pane that GraphBase provides,
 * labelling the x axis with time strings rather than numeric positions. Drawing clears whatever
 * was plotted before, so each call shows only the lists it is given.
 */
using ZedGraph;
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

namespace Monitor
{
    /// <summary>
    /// Power output curve 
    /// </summary>
    public class PowerOutputCurve : GraphBase
    {
        public PowerOutputCurve()
            : base("Power Graph", "Power Output Graph", GraphType.Curve)
        {
        }

        /// <summary>
        /// Override Drawing method 
        /// </summary>
        /// <param name="powerArray">Y-axis data list</param>
        /// <param name="dateArray">X-axis data list</param>
        public override void Drawing(ArrayList powerArray, ArrayList dateArray)
        {
            GraphPane myPane = base.GraphPane;
            myPane.CurveList.Clear();
            myPane.GraphObjList.Clear();

            myPane.Title.Text = "Power Output";

            myPane.XAxis.Title.Text = "";
            myPane.YAxis.Title.Text = "Power(kW)";

            // The loop runs over powerArray only. Each power entry must be a string that
            // double.Parse accepts, and each date entry a string containing a space.
            double[] pointValue = new double[powerArray.Count];
            String[] timeValue=new string[dateArray.Count];
            for (int i = 0; i < powerArray.Count; i++)
            {
                pointValue[i] = double.Parse((string)powerArray[i]);

                // An entry "A B" gives the label "B". The first entry's "A" becomes the axis title
                // "Time: A", and later entries leave that title alone because it is no longer
                // empty.
                String[] parameters = ((string)dateArray[i]).Split(new Char[] { ' ' });
                timeValue[i] = parameters[1];
                if (myPane.XAxis.Title.Text.Equals(""))
                {
                    myPane.XAxis.Title.Text = "Time: " + parameters[0];
                }
            }
            // With null x values and a Text axis, point i is placed at position i under label
            // timeValue[i].
            LineItem lineItemMetered = myPane.AddCurve("", null, pointValue, System.Drawing.Color.FromArgb(65,178,196), SymbolType.None);
            lineItemMetered.Line.Width = 1.0f;
            lineItemMetered.Line.IsSmooth = true;

            myPane.XAxis.Type = AxisType.Text;
            myPane.XAxis.Scale.TextLabels = timeValue;
            myPane.XAxis.Scale.FontSpec.Size = 8;
            myPane.YAxis.Scale.FontSpec.Size = 8;
            myPane.XAxis.Title.FontSpec.Size = 8;
            myPane.YAxis.Title.FontSpec.Size = 8;
            myPane.Title.FontSpec.Size = 10;

            // Recomputes the axis scale ranges for the new points.
            ZedGraphControl.AxisChange();    
        }
    }
}
