/*
 * Holds each job as an ordered list of tools, whose outputs other tools reach by link strings
 * "ModuleName.output". Keeps every job in the static Solution list, which Save and Load write and
 * read with BinaryFormatter. Links lists the links of one DataType, GeOutPutParamByName turns one
 * back into its value, and Run executes the tools in list order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace ZenviNo
{
    /// <summary>A job: its tools run in order.</summary>
    [Serializable]
    public class Cthread
    {
        public string jobName;
        public List<ToolBase> tools = new List<ToolBase>();
        [NonSerialized]
        public Dictionary<string, List<CommonResult>> ResultsDic = new Dictionary<string, List<CommonResult>>();

        public static Cthread FindJobByName(string name) => Solution.Jobs.Find(job => job.jobName == name);

        public ToolBase FindToolInfoByName(string name) => tools.Find(t => t.ModuleParam.ModuleName == name);

        /// <summary>The links ("Tool.Output") of the job's outputs of this type.</summary>
        public IEnumerable<string> Links(DataType type) =>
            from tool in tools
            from output in tool.OutPuts
            where output.Value.Item1 == type.ToString()
            select tool.ModuleParam.ModuleName + "." + output.Key;

        public string GetoneImage() => Links(DataType.QImage).FirstOrDefault();

        public object GeOutPutParamByName(string link, DataType type)
        {
            int dot = link.IndexOf('.');
            ToolBase tool = FindToolInfoByName(link.Substring(0, Math.Max(dot, 0)));
            // Splits at the first dot, so "LineSource.直线1" gives tool "LineSource" and output
            // "直线1". With no dot it looks for a tool with an empty name. A type name that differs
            // also gives null.
            return tool != null && tool.OutPuts.TryGetValue(link.Substring(dot + 1), out var output) &&
                   output.Item1 == type.ToString() ? output.Item2 : null;
        }

        public void Run()
        {
            // IsUse is not checked here, so each tool's ExeModule decides what to do. An exception
            // stops the tools after it.
            foreach (ToolBase tool in tools)
                tool.ModuleParam.IsState = tool.ExeModule();
        }
    }

    public static class Solution
    {
        /// <summary>True while a job runs from the main window.</summary>
        public static bool starfrom;
        public static List<Cthread> Jobs = new List<Cthread>();

        public static void Save(string path)
        {
            using (FileStream stream = File.Create(path))
                new BinaryFormatter().Serialize(stream, Jobs);
        }

        public static void Load(string path)
        {
            // Jobs is replaced only after deserialization succeeds, so a failed load keeps the
            // current jobs.
            using (FileStream stream = File.OpenRead(path))
                Jobs = (List<Cthread>)new BinaryFormatter().Deserialize(stream);
        }
    }
}
