/*
 * Builds the main window from three docked panels, each of which publishes itself through a static
 * M_instance field. Creates the 线线构建 dialog once and starts one job that holds a LineSource made
 * from the command-line arguments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HalconDotNet;

namespace ZenviNo
{
    internal static class Program
    {
        /// <summary>Lines for the line source, "row1,col1,row2,col2" each.</summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(Start(args));
        }

        /// <summary>Creates the main window, the tool dialog and one job holding the line source, run once.</summary>
        internal static Form Start(string[] args)
        {
            var form = new Form { Text = "ZenviNo", Width = 1100, Height = 750 };
            // The Fill panel is added first, so it takes only the space that the Left and Bottom
            // panels leave.
            form.Controls.Add(new UI_Image { Dock = DockStyle.Fill });
            form.Controls.Add(new UI_Out { Dock = DockStyle.Bottom, Height = 150 });
            form.Controls.Add(new UI_Tool { Dock = DockStyle.Left, Width = 280 });
            // Kept only through UI_LLintersect.Instance, which its constructor sets.
            new UI_LLintersect();
            var job = new Cthread { jobName = "流程1" };
            job.tools.Add(new LineSource(args));
            Solution.Jobs = new List<Cthread> { job };
            // Running now fills LineSource's outputs, which Links reads when the dialog fills its
            // drop-downs. starfrom is false, so nothing is drawn.
            job.Run();
            // Nothing is selected yet, so the tree selects the first job, which is the one AddTool
            // and RunJob use.
            UI_Tool.M_instance.RefreshTree();
            return form;
        }
    }

    /// <summary>The main image window.</summary>
    public class UI_Image : UserControl
    {
        public static UI_Image M_instance;
        public HWindow_Final hwc_imageWindow = new HWindow_Final { Dock = DockStyle.Fill };

        public UI_Image()
        {
            M_instance = this;
            Controls.Add(hwc_imageWindow);
        }
    }

    /// <summary>The output panel: a line of text in a colour for each message.</summary>
    public class UI_Out : UserControl
    {
        public static UI_Out M_instance;
        internal RichTextBox box = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };

        public UI_Out()
        {
            M_instance = this;
            Controls.Add(box);
        }

        public void Output(string message, Color color)
        {
            // Moving the caret to the end and setting the colour first makes the appended text
            // take that colour. The "HH:mm:ss " prefix is nine characters long.
            box.SelectionStart = box.TextLength;
            box.SelectionColor = color;
            box.AppendText(DateTime.Now.ToString("HH:mm:ss ") + message + Environment.NewLine);
        }

        public void OutputMsg(string message, Color color) => Output(message, color);
    }
}
