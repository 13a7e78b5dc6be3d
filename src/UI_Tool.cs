/*
 * Shows every job as a root node with its tools as checkable children, lists the tool types found
 * by reflection, and adds, runs, saves and opens through them. The selected node is kept at job
 * level, because AddTool and RunJob find their job by that node's Text. Checking a tool sets its
 * IsUse, and double-clicking an LLIntersect node opens UI_LLintersect on it. Each change to
 * Solution.Jobs is followed by RefreshTree, which rebuilds the nodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace ZenviNo
{
    /// <summary>The tool tree panel: jobs with their tools, the tool list, run, save, open and the language.</summary>
    public class UI_Tool : UserControl
    {
        public static UI_Tool M_instance;
        public TreeView jobView = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true, HideSelection = false };
        internal ListBox toolList = new ListBox { Dock = DockStyle.Bottom, Height = 120 };
        internal Button runButton = new Button { Text = "运行流程", AutoSize = true };
        internal ComboBox languageBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Collects the types whose CategoryAttribute is "模块列表", keyed by DisplayName. Such a type
        /// needs a DisplayNameAttribute and a unique name, or building this throws. LineSource has
        /// no category, so it is not listed.
        /// </summary>
        private readonly Dictionary<string, Type> toolTypes = typeof(ToolBase).Assembly.GetTypes()
            .Where(t => (t.GetCustomAttributes(typeof(CategoryAttribute), false).FirstOrDefault() as CategoryAttribute)?.Category == "模块列表")
            .ToDictionary(t => ((DisplayNameAttribute)t.GetCustomAttributes(typeof(DisplayNameAttribute), false)[0]).DisplayName);

        public UI_Tool()
        {
            M_instance = this;
            var saveButton = new Button { Text = "保存", AutoSize = true };
            var openButton = new Button { Text = "打开", AutoSize = true };
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.AddRange(new Control[] { runButton, saveButton, openButton, languageBox });
            Controls.AddRange(new Control[] { jobView, toolList, bar });
            toolList.Items.AddRange(toolTypes.Keys.ToArray());
            languageBox.Items.AddRange(Enum.GetValues(typeof(Language)).Cast<object>().ToArray());
            languageBox.SelectedItem = Machine.language;
            languageBox.SelectedIndexChanged += (s, e) => Machine.language = (Language)languageBox.SelectedItem;
            toolList.DoubleClick += (s, e) => AddTool((string)toolList.SelectedItem);
            runButton.Click += (s, e) => RunJob();
            saveButton.Click += (s, e) => WithFile(new SaveFileDialog(), Solution.Save);
            openButton.Click += (s, e) => WithFile(new OpenFileDialog(), OpenSolution);
            // The selected node stays a job: the tools read its Text as the job name.
            jobView.AfterSelect += (s, e) =>
            {
                // Setting SelectedNode raises AfterSelect again, but the node is then a job with
                // no Parent, so it stops there.
                if (e.Node.Parent != null) jobView.SelectedNode = e.Node.Parent;
            };
            jobView.AfterCheck += (s, e) =>
            {
                // Job nodes have no Tag and are skipped.
                if (e.Node.Tag is ToolBase tool) tool.ModuleParam.IsUse = e.Node.Checked;
            };
            jobView.NodeMouseDoubleClick += (s, e) =>
            {
                if (e.Node.Tag is LLIntersect tool) UI_LLintersect.Instance.Open(tool);
            };
        }

        private static void WithFile(FileDialog dialog, Action<string> action)
        {
            dialog.Filter = "Solution|*.sol";
            // A cancelled dialog does nothing.
            if (dialog.ShowDialog() == DialogResult.OK) action(dialog.FileName);
        }

        /// <summary>Adds a tool of the list to the selected job, named uniquely in it.</summary>
        internal void AddTool(string displayName)
        {
            if (displayName == null || jobView.SelectedNode == null) return;
            Cthread job = Cthread.FindJobByName(jobView.SelectedNode.Text);
            var tool = (ToolBase)Activator.CreateInstance(toolTypes[displayName]);
            // Takes the smallest unused number in this job: the first 线线构建 becomes "线线构建1" and the
            // next "线线构建2".
            int i = 1;
            while (job.FindToolInfoByName(displayName + i) != null) i++;
            tool.ModuleParam.ModuleName = displayName + i;
            tool.ModuleParam.tooltype = displayName;
            job.tools.Add(tool);
            RefreshTree();
        }

        internal void RunJob()
        {
            // LineSource reads starfrom to decide whether to draw on the main window. The finally
            // block clears it even if a tool throws.
            Solution.starfrom = true;
            try
            {
                Cthread.FindJobByName(jobView.SelectedNode.Text)?.Run();
            }
            finally
            {
                Solution.starfrom = false;
            }
        }

        internal void OpenSolution(string path)
        {
            // If Load throws, RefreshTree is skipped and the tree stays as it was.
            Solution.Load(path);
            RefreshTree();
        }

        internal void RefreshTree()
        {
            // Remembers the job by name and reselects it after the rebuild; failing that it
            // selects the first job, else nothing. With duplicate names the first one wins.
            string selected = jobView.SelectedNode?.Text;
            jobView.Nodes.Clear();
            foreach (Cthread job in Solution.Jobs)
            {
                TreeNode node = jobView.Nodes.Add(job.jobName);
                foreach (ToolBase tool in job.tools)
                    node.Nodes.Add(new TreeNode(tool.ModuleParam.ModuleName) { Tag = tool, Checked = tool.ModuleParam.IsUse });
            }
            jobView.ExpandAll();
            jobView.SelectedNode = jobView.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == selected) ??
                                   (jobView.Nodes.Count > 0 ? jobView.Nodes[0] : null);
        }
    }
}
