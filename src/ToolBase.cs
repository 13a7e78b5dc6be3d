using System;
using System.Collections.Generic;

namespace ZenviNo
{
    /// <summary>A tool of a job. Its outputs are linked by later tools as "ModuleName.output".</summary>
    [Serializable]
    public abstract class ToolBase
    {
        public ModuleParam ModuleParam = new ModuleParam();
        /// <summary>Output name to its DataType name and value.</summary>
        internal Dictionary<string, Tuple<string, object>> OutPuts = new Dictionary<string, Tuple<string, object>>();
        /// <summary>True while the tool runs from its own dialog.</summary>
        [NonSerialized]
        public bool Runtool;
        [NonSerialized]
        public bool Operatoolrun;

        public abstract bool ExeModule();

        public void DelectOutput() => OutPuts.Clear();

        public void AddOutPutParam(string name, string type, object value) =>
            OutPuts[name] = Tuple.Create(type, value);

        /// <summary>The job holding this tool; while it is being created, the job selected in the tool tree.</summary>
        public Cthread GetJoeName() =>
            Solution.Jobs.Find(job => job.tools.Contains(this)) ??
            Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text);

        public UI_Image GetImageWindowControl() => UI_Image.M_instance;
    }

    [Serializable]
    public class ModuleParam
    {
        /// <summary>Unique in the job, without '.'.</summary>
        public string ModuleName;
        public bool IsUse = true;
        /// <summary>Whether the last run succeeded.</summary>
        public bool IsState;
        public int ProjectID;
        public string tooltype;
    }
}
