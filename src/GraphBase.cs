using System.Collections;
using System.Windows.Forms;
using ZedGraph;

namespace Monitor
{
    /// <summary>
    /// Kinds of graph
    /// </summary>
    public enum GraphType
    {
        Curve
    }

    /// <summary>
    /// A graph shown in a ZedGraphControl
    /// </summary>
    public abstract class GraphBase
    {
        public ZedGraphControl ZedGraphControl;
        public GraphPane GraphPane;

        protected GraphBase(string name, string title, GraphType type)
        {
            ZedGraphControl = new ZedGraphControl();
            ZedGraphControl.Name = name;
            ZedGraphControl.Dock = DockStyle.Fill;
            GraphPane = ZedGraphControl.GraphPane;
            GraphPane.Title.Text = title;
        }

        /// <summary>
        /// Draws the graph from Y-axis and X-axis data lists
        /// </summary>
        public abstract void Drawing(ArrayList valueArray, ArrayList labelArray);
    }
}
