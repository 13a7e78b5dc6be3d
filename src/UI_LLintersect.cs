/*
 * Edits and runs one LLIntersect at a time. Open copies the tool's links and settings into the
 * controls and shows the dialog; Run copies them back, runs the tool with Runtool set, and returns
 * its state. Each link drop-down is filled from the owning job's outputs of its DataType. Closing
 * only hides the form, so the single Instance is reused for every tool.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using HalconDotNet;

namespace ZenviNo
{
    /// <summary>The dialog of 线线构建: its links, settings, run and results.</summary>
    public class UI_LLintersect : Form
    {
        public static UI_LLintersect Instance;
        public LinkControl linkControls1 = new LinkControl(DataType.QImage);
        public LinkControl linkControls2 = new LinkControl(DataType.QLine);
        public LinkControl linkControls3 = new LinkControl(DataType.QLine);
        public HWindow_Final hWindow_Final1 = new HWindow_Final { Dock = DockStyle.Fill };
        public ResultBox ResulenumX = new ResultBox();
        public ResultBox ResulenumY = new ResultBox();
        public ResultBox ResulenumA = new ResultBox();
        public ResultBox IsOverlapping = new ResultBox();
        public ResultBox cNumDis = new ResultBox();
        internal CheckBox showcross = new CheckBox();
        internal ComboBox angeletype = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Open assigns the tool's value here, and NumericUpDown throws for any value outside -360
        /// to 360. scale likewise accepts only 0 to 100000.
        /// </summary>
        internal NumericUpDown AngleChange = new NumericUpDown { Minimum = -360, Maximum = 360, DecimalPlaces = 3 };
        internal CheckBox checkLineDis = new CheckBox();
        internal NumericUpDown scale = new NumericUpDown { Maximum = 100000, DecimalPlaces = 5 };
        internal Button runButton = new Button { Text = "运行" };
        private LLIntersect tool;

        public UI_LLintersect()
        {
            Instance = this;
            Text = "线线构建";
            Width = 900;
            Height = 600;
            // The items are the boxed enum values, so SelectedItem = tool.angeletype matches by
            // value and Run can cast SelectedItem straight back.
            angeletype.Items.AddRange(Enum.GetValues(typeof(Angeletype)).Cast<object>().ToArray());
            var panel = new TableLayoutPanel { Dock = DockStyle.Left, Width = 320, ColumnCount = 2, AutoScroll = true };
            var rows = new (string, Control)[]
            {
                ("图像", linkControls1), ("直线1", linkControls2), ("直线2", linkControls3), ("显示交点", showcross),
                ("角度类型", angeletype), ("角度补偿", AngleChange), ("计算胶宽", checkLineDis), ("比例", scale),
                ("", runButton), ("交点X", ResulenumX), ("交点Y", ResulenumY), ("夹角(deg)", ResulenumA),
                ("平行", IsOverlapping), ("胶宽(mm)", cNumDis)
            };
            // Two columns: each row is a label followed by its control. The run button gets an
            // empty label so the pairs stay aligned.
            foreach (var (label, control) in rows)
            {
                panel.Controls.Add(new Label { Text = label, AutoSize = true });
                control.Width = 200;
                panel.Controls.Add(control);
            }
            // The Fill window is added before the Left panel, so it takes only the space the panel
            // leaves.
            Controls.Add(hWindow_Final1);
            Controls.Add(panel);
            runButton.Click += (s, e) => Run();
            FormClosing += (s, e) =>
            {
                // Cancels the close and hides instead, so Instance stays usable for the next Open.
                e.Cancel = true;
                Hide();
            };
        }

        /// <summary>Shows the tool's links and settings, and its image and lines.</summary>
        internal void Open(LLIntersect llIntersect)
        {
            tool = llIntersect;
            Cthread job = tool.GetJoeName();
            // Refilled on each Open, because the job's outputs change as tools run. The text stays
            // editable, so a link that is not in the list can still be typed.
            foreach (LinkControl link in new[] { linkControls1, linkControls2, linkControls3 })
            {
                link.Items.Clear();
                link.Items.AddRange(job.Links(link.DataType).ToArray<object>());
            }
            linkControls1.Text = tool.Linkstring1;
            linkControls2.Text = tool.Linkstring2;
            linkControls3.Text = tool.Linkstring3;
            showcross.Checked = tool.showcross;
            angeletype.SelectedItem = tool.angeletype;
            AngleChange.Value = (decimal)tool.AngleChange;
            checkLineDis.Checked = tool.checkLineDis;
            scale.Value = (decimal)tool.scale;
            Text = tool.ModuleParam.ModuleName;
            Show();
            tool.Getimage();
        }

        /// <summary>Puts the links and settings into the tool and runs it.</summary>
        internal bool Run()
        {
            tool.Linkstring1 = linkControls1.Text;
            tool.Linkstring2 = linkControls2.Text;
            tool.Linkstring3 = linkControls3.Text;
            tool.showcross = showcross.Checked;
            tool.angeletype = (Angeletype)angeletype.SelectedItem;
            tool.AngleChange = (double)AngleChange.Value;
            tool.checkLineDis = checkLineDis.Checked;
            tool.scale = (double)scale.Value;
            // Runtool tells the tool it runs from its dialog. The finally block clears it even
            // when ExeModule throws.
            tool.Runtool = true;
            try
            {
                // Stores the result in IsState, as Cthread.Run does, and then returns it.
                return tool.ModuleParam.IsState = tool.ExeModule();
            }
            finally
            {
                tool.Runtool = false;
            }
        }
    }

    /// <summary>An editable drop-down of the job's outputs ("Tool.Output") of one DataType.</summary>
    public class LinkControl : ComboBox
    {
        public readonly DataType DataType;

        public LinkControl(DataType dataType) => DataType = dataType;
    }

    public class ResultBox : TextBox
    {
        public ResultBox() => ReadOnly = true;

        public string Value
        {
            get => Text;
            set => Text = value;
        }
    }
}
