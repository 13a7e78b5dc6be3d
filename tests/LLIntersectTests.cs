/*
 * Drives the real forms through their static instances. Start rebuilds the window, the job and the
 * tool the way Main does; each test then sets the dialog's controls, runs, and checks the
 * published outputs, result boxes, drawn colours or messages. Parallel runs are off because every
 * test shares Solution.Jobs, the M_instance fields, UI_LLintersect.Instance and Machine.language.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenviNo.Tests
{
    public class LLIntersectTests
    {
        private static UI_LLintersect Dialog => UI_LLintersect.Instance;

        /// <summary>Starts the program as Main does, adds 线线构建 from the tool list, opens it and links both lines.</summary>
        private static LLIntersect Start(params string[] lines)
        {
            Program.Start(lines).Show();
            UI_Tool.M_instance.AddTool("线线构建");
            // Index 1, because the LineSource made by Program.Start is tool 0.
            var tool = (LLIntersect)Solution.Jobs[0].tools[1];
            Dialog.Open(tool);
            // Set after Open, so these texts reach the tool at the next Run.
            Dialog.linkControls2.Text = "LineSource.直线1";
            Dialog.linkControls3.Text = "LineSource.直线2";
            return tool;
        }

        private static object Output(ToolBase tool, string name) => tool.OutPuts[name].Item2;

        [Fact]
        public void AddedToolRunFromItsDialogPublishesTheIntersection()
        {
            LLIntersect tool = Start("100,100,100,400", "50,200,300,200");
            Assert.Equal("LineSource.图像", tool.Linkstring1);
            Assert.Equal(new[] { "LineSource.直线1", "LineSource.直线2" }, Dialog.linkControls2.Items.Cast<string>());
            Dialog.showcross.Checked = true;

            Assert.True(Dialog.Run());

            Assert.Equal(100.0, Output(tool, "交点X"));
            Assert.Equal(200.0, Output(tool, "交点Y"));
            Assert.Equal(-90.0, Output(tool, "夹角(deg)"));
            Assert.Equal(0.0, Output(tool, "线线距离"));
            Assert.Equal(false, Output(tool, "平行"));
            Assert.Equal(true, Output(tool, "模块运行状态"));
            Assert.Equal(new[] { "100", "200", "-90", "False" },
                new[] { Dialog.ResulenumX.Value, Dialog.ResulenumY.Value, Dialog.ResulenumA.Value, Dialog.IsOverlapping.Value });
            Assert.Equal(new[] { Color.Red, Color.Red, Color.Red }, Dialog.hWindow_Final1.Shown.Select(s => s.Value));
        }

        [Fact]
        public void ReopenedDialogShowsTheLinksSettingsAndLines()
        {
            LLIntersect tool = Start("100,100,100,400", "50,200,300,200");
            Dialog.showcross.Checked = true;
            Dialog.Run();
            // Close only hides the dialog. The changed checkbox and link text below must be
            // replaced by the tool's values when Open runs again.
            Dialog.Close();
            Dialog.showcross.Checked = false;
            Dialog.linkControls2.Text = "";

            Dialog.Open(tool);

            Assert.True(Dialog.Visible);
            Assert.Equal("LineSource.直线1", Dialog.linkControls2.Text);
            Assert.True(Dialog.showcross.Checked);
            Assert.Equal(2, Dialog.hWindow_Final1.Shown.Count);
        }

        [Fact]
        public void JobRunFromTheMainWindowRunsEveryToolAndShowsTheCross()
        {
            LLIntersect tool = Start("100,100,100,400", "50,200,300,200");
            Dialog.showcross.Checked = true;
            Dialog.Run();
            tool.ModuleParam.IsState = false;

            UI_Tool.M_instance.runButton.PerformClick();

            Assert.True(tool.ModuleParam.IsState);
            Assert.False(Solution.starfrom);
            // LineSource draws its two lines green because starfrom is set, and the added tool
            // then adds one red contour.
            Assert.Equal(new[] { Color.Green, Color.Green, Color.Red },
                UI_Image.M_instance.hwc_imageWindow.Shown.Select(s => s.Value));
        }

        [Fact]
        public void AngleChoiceAndGlueWidthChangeTheOutputs()
        {
            LLIntersect tool = Start("100,100,100,400", "50,200,300,200");
            Dialog.angeletype.SelectedItem = Angeletype.Secense;
            // Secense with a 10-degree compensation turns the -90-degree angle into -80 and
            // publishes it under 第二条边角 instead of 夹角(deg).
            Dialog.AngleChange.Value = 10;
            Dialog.checkLineDis.Checked = true;
            Dialog.scale.Value = 2;

            Dialog.Run();

            Assert.Equal(-80.0, Output(tool, "第二条边角"));
            Assert.False(tool.OutPuts.ContainsKey("夹角(deg)"));
            Assert.Equal(-80.0, Solution.Jobs[0].ResultsDic["线线构建1"][0].Q_Angle);
            Assert.Equal("0.1", Dialog.cNumDis.Value);
            Assert.Equal("100;0;green;20;胶宽为：0.1mm", Output(tool, "显示胶宽"));
        }

        [Fact]
        public void LangleAngleInResultsKeepsItsDecimals()
        {
            LLIntersect tool = Start("100,100,100,400", "300,200,198.49230,372.32577");
            Dialog.AngleChange.Value = 1;

            Dialog.Run();

            CommonResult result = Solution.Jobs[0].ResultsDic["线线构建1"].Single();
            Assert.Equal(31.5, result.Q_Angle, 3);
            Assert.Equal(31.5 * System.Math.PI / 180, tool.L_result.Single().U, 5);
        }

        [Fact]
        public void ToolSwitchedOffInTheTreeRunsNothing()
        {
            LLIntersect tool = Start("100,100,100,400", "50,200,300,200");
            // Tool node 1 under job 0 is the added tool. Unchecking it raises AfterCheck, which
            // sets IsUse to false.
            UI_Tool.M_instance.jobView.Nodes[0].Nodes[1].Checked = false;

            // Run still reports success, but the tool publishes no output and the result box stays
            // empty.
            Assert.True(Dialog.Run());

            Assert.False(tool.ModuleParam.IsUse);
            Assert.Empty(tool.OutPuts);
            Assert.Equal("", Dialog.ResulenumX.Value);
        }

        [Fact]
        public void SavedSolutionOpensWithItsLinksAndSettingsAndRunsAgain()
        {
            Start("100,100,100,400", "50,200,300,200");
            Dialog.angeletype.SelectedItem = Angeletype.Fist;
            Dialog.Run();
            string path = Path.GetTempFileName();
            Solution.Save(path);

            // Reloading the file just saved gives new tool objects, so the tool is fetched again
            // from the loaded job.
            UI_Tool.M_instance.OpenSolution(path);
            var loaded = (LLIntersect)Solution.Jobs[0].tools[1];
            UI_Tool.M_instance.RunJob();

            Assert.Equal("LineSource.直线2", loaded.Linkstring3);
            Assert.Equal(Angeletype.Fist, loaded.angeletype);
            Assert.True(loaded.ModuleParam.IsState);
            Assert.Equal(0.0, Output(loaded, "第一条边角"));
            Assert.Single(loaded.L_result);
        }

        [Fact]
        public void LanguageChoiceSwitchesTheMessages()
        {
            Start("100,100,100,400", "50,200,300,200");
            Dialog.linkControls2.Text = "";
            try
            {
                Dialog.Run();
                UI_Tool.M_instance.languageBox.SelectedItem = Language.English;
                Dialog.Run();
            }
            finally
            {
                UI_Tool.M_instance.languageBox.SelectedItem = Language.简体中文;
            }

            // Substring(9) drops the "HH:mm:ss " prefix that UI_Out.Output writes.
            string[] lines = UI_Out.M_instance.box.Lines.Where(l => l != "").Select(l => l.Substring(9)).ToArray();
            Assert.Equal(new[] { "获取数据失败", "Failed to get data" }, lines);
        }

        [Fact]
        public void MistakesGiveAMessageOrAFailedStateWithoutACrash()
        {
            LLIntersect tool = Start("100,100,100,400", "50,200,300,200");
            // A failed first tool makes the run fail with a message, and an unknown tool in a link
            // fails too.
            Solution.Jobs[0].tools[0].ModuleParam.IsState = false;
            Assert.False(Dialog.Run());
            Assert.Contains("获取数据失败", UI_Out.M_instance.box.Text);

            Solution.Jobs[0].tools[0].ModuleParam.IsState = true;
            Dialog.linkControls3.Text = "Nothing.直线2";
            Assert.False(Dialog.Run());

            // Both lines run along rows 100 and 200, so they are parallel, have no crossing, and
            // the run fails.
            tool = Start("100,100,100,400", "200,100,200,400");
            Assert.False(Dialog.Run());
            Assert.Equal(false, Output(tool, "模块运行状态"));
        }

        [Fact]
        public void DistanceLineToLineIsTheSmallestGapBetweenTheSegments()
        {
            QLine Line(double x1, double y1, double x2, double y2) =>
                new QLine { 起点 = new XY(x1, y1), 终点 = new XY(x2, y2) };

            Assert.Equal(0, LLIntersect.DistanceLineToLine(Line(0, 0, 10, 10), Line(0, 10, 10, 0)), 9);
            // The nearest points are the ends (10,0) and (15,3): sqrt(25 + 9) = 5.83095. In the
            // next case (10,0) to (20,5) gives sqrt(125) = 11.18034.
            Assert.Equal(5.83095, LLIntersect.DistanceLineToLine(Line(0, 0, 10, 0), Line(15, 3, 15, 10)), 5);
            Assert.Equal(11.18034, LLIntersect.DistanceLineToLine(Line(0, 0, 10, 0), Line(20, 5, 30, 5)), 5);
            // The segments overlap in X from 5 to 10, so the gap is the 5 between Y 0 and Y 5.
            Assert.Equal(5, LLIntersect.DistanceLineToLine(Line(0, 0, 10, 0), Line(5, 5, 15, 5)), 9);
        }
    }
}
