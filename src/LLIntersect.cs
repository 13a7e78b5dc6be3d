/*
 * Computes where two linked line segments meet and publishes the crossing point, their angle and
 * their distance as outputs of one module in a job. Three link strings of the form "Tool.Output"
 * name an upstream image and two upstream QLine results. Getimage resolves these links through the
 * owning Cthread, caches the lines as HALCON contours and angles, and draws them in the tool
 * window. ExeModule calls Getimage on each run, then uses HALCON line operators and
 * DistanceLineToLine, and writes results to the module outputs and to a CommonResult stored in the
 * job's ResultsDic under the module name. Fields marked NonSerialized are null after
 * deserialization, so ExeModule and OnDeserializedMethod recreate the ones they use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using HalconDotNet;

namespace ZenviNo
{
    [Serializable]
    [Category("模块列表")]
    [DisplayName("线线构建")]
    public class LLIntersect : ToolBase
    {
        /// <summary>
        /// The two lines last read from the links in Linkstring2 and Linkstring3. ExeModule reads
        /// their start and end points after Getimage has refreshed them.
        /// </summary>
        internal QLine inputLine1;
        internal QLine inputLine2;
        /// <summary>
        /// Owning job, resolved lazily by Getimage through GetJoeName. It is used to look up linked
        /// outputs and to store results.
        /// </summary>
        [NonSerialized]
        private Cthread unitCell;
        /// <summary>
        /// Two-point contours built from inputLine1 and inputLine2. They are drawn in the tool
        /// window and measured by DistanceCcMin when checkLineDis is set.
        /// </summary>
        [NonSerialized]
        private HXLDCont Line1;
        [NonSerialized]
        private HXLDCont Line2;
        /// <summary>
        /// Angle of each line against the x-axis from AngleLx, in radians. ExeModule converts it to
        /// degrees when angeletype selects the first or second edge.
        /// </summary>
        [NonSerialized]
        private HTuple _angle1;
        [NonSerialized]
        private HTuple _angle2;
        /// <summary>
        /// Backing value for ResultDistance, whose getter rounds it to 3 decimals.
        /// </summary>
        private double _resultDistance;
        /// <summary>
        /// Links of the form "Tool.Output": 1 names the image, 2 the first line and 3 the second
        /// line. ExeModule returns false while any of them is null.
        /// </summary>
        internal string Linkstring1 = null;
        internal string Linkstring2 = null;
        internal string Linkstring3 = null;
        private object sender1 = new object();
        [NonSerialized]
        private object sender2 = new object();
        [NonSerialized]
        private object sender3 = new object();
        /// <summary>
        /// Replaced by Getimage from Linkstring1. After deserialization it is null until assigned,
        /// and ExeModule stops with "None Image" while it stays null.
        /// </summary>
        [NonSerialized]
        private HObject Image = new HObject();
        [NonSerialized]
        private CommonResult commonResult = new CommonResult();
        /// <summary>
        /// Holds one result. The same list instance is registered in unitCell.ResultsDic, so
        /// clearing and re-adding updates the dictionary's entry in place.
        /// </summary>
        [NonSerialized]
        private List<CommonResult> ResultsList = new List<CommonResult>();
        internal bool showcross = false;
        /// <summary>
        /// Selects which angle is published and stored in Q_Angle: the first edge, the second edge,
        /// or the angle between the lines.
        /// </summary>
        internal Angeletype angeletype = Angeletype.langle;
        [NonSerialized]
        internal List<XYU> L_result = new List<XYU>();
        /// <summary>
        /// Offset in degrees added to whichever angle is published, before rounding.
        /// </summary>
        public double AngleChange = 0;
        internal bool checkLineDis = false;
        /// <summary>
        /// Factor applied to the contour distance, which is then divided by 1000 for cNumDis and
        /// the glue-width text.
        /// </summary>
        internal double scale = 1;
        internal double xLast = 0;
        internal double yLast = 0;

        /// <summary>
        /// The default image link comes from the job selected in the job tree. Creating the module
        /// therefore needs UI_Tool, UI_LLintersect and a selected node.
        /// </summary>
        public LLIntersect()
        {
            Linkstring1 = Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).GetoneImage();
            UI_LLintersect.Instance.linkControls1.Text = Linkstring1;
            Getimage();
        }

        internal bool Getimage()
        {
            try
            {
                if (unitCell == null)
                {
                    unitCell = this.GetJoeName();
                }
                if (Linkstring1 != null)
                {
                    string GetToolName = string.Empty;
                    // An empty link returns false. A link that does not split into exactly two
                    // parts on the dot leaves GetToolName empty before the lookup.
                    if (string.IsNullOrEmpty(Linkstring1)) return false;
                    string[] toollist = Linkstring1.Split('.');
                    if (toollist.Length == 2)
                        GetToolName = toollist[0];
                    if (unitCell.FindToolInfoByName(GetToolName).ModuleParam.IsState == false)
                    {
                        return false;
                    }

                    var dataType = UI_LLintersect.Instance.linkControls1.DataType;
                    sender1 = unitCell.GeOutPutParamByName(Linkstring1, dataType);
                    Image = (HObject) sender1;
                }

                if (Linkstring2 != null)
                {
                    string GetToolName = string.Empty;
                    if (string.IsNullOrEmpty(Linkstring2)) return false;
                    string[] toollist = Linkstring2.Split('.');
                    if (toollist.Length == 2)
                        GetToolName = toollist[0];
                    if (unitCell.FindToolInfoByName(GetToolName).ModuleParam.IsState == false)
                    {
                        return false;
                    }

                    Line1 = new HXLDCont();
                    var dataType = UI_LLintersect.Instance.linkControls2.DataType;
                    sender2 = unitCell.GeOutPutParamByName(Linkstring2, dataType);
                    inputLine1 = (QLine) sender2;
                    // The contour runs from the start point to the end point, with the X values as
                    // the first coordinate tuple. AngleLx measures the direction of the same two
                    // points.
                    Line1.GenContourPolygonXld(
                        new HTuple(inputLine1.起点.X).TupleConcat(inputLine1.终点.X),
                        new HTuple(inputLine1.起点.Y).TupleConcat(inputLine1.终点.Y));
                    HOperatorSet.AngleLx(new HTuple(inputLine1.起点.X), new HTuple(inputLine1.起点.Y),
                        new HTuple(inputLine1.终点.X), new HTuple(inputLine1.终点.Y), out _angle1);
                }

                if (Linkstring3 != null)
                {
                    string GetToolName = string.Empty;
                    if (string.IsNullOrEmpty(Linkstring3)) return false;
                    string[] toollist = Linkstring3.Split('.');
                    if (toollist.Length == 2)
                        GetToolName = toollist[0];
                    if (unitCell.FindToolInfoByName(GetToolName).ModuleParam.IsState == false)
                    {
                        return false;
                    }

                    var dataType = UI_LLintersect.Instance.linkControls3.DataType;
                    Line2 = new HXLDCont();
                    sender3 = unitCell.GeOutPutParamByName(Linkstring3, dataType);
                    inputLine2 = (QLine) sender3;
                    Line2.GenContourPolygonXld(
                        new HTuple(inputLine2.起点.X).TupleConcat(inputLine2.终点.X),
                        new HTuple(inputLine2.起点.Y).TupleConcat(inputLine2.终点.Y));
                    HOperatorSet.AngleLx(new HTuple(inputLine2.起点.X), new HTuple(inputLine2.起点.Y),
                        new HTuple(inputLine2.终点.X), new HTuple(inputLine2.终点.Y), out _angle2);
                }

                if (Image != null)
                    if (UI_LLintersect.Instance.Visible)
                    {
                        // The image is shown only when this module's job is the one selected in
                        // the job tree, so another job's image does not replace the one being
                        // viewed. Line1 and Line2 below are drawn without that check.
                        if (unitCell.jobName == Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text)
                                .jobName)
                        {
                            UI_LLintersect.Instance.hWindow_Final1.HobjectToHimage(Image);
                        }
                    }

                if (Line1 != null)
                    if (UI_LLintersect.Instance.Visible)
                    {
                        UI_LLintersect.Instance.hWindow_Final1.DispObj(Line1, "red");
                    }

                if (Line2 != null)
                    if (UI_LLintersect.Instance.Visible)
                    {
                        UI_LLintersect.Instance.hWindow_Final1.DispObj(Line2, "red");
                    }

                return true;
            }
            catch
            {
                switch (Machine.language)
                {
                    case Language.English:
                        UI_Out.M_instance.Output("Failed to get data", Color.Red);
                        break;
                    case Language.简体中文:
                        UI_Out.M_instance.Output("获取数据失败", Color.Red);
                        break;
                }

                return false;
            }
        }

        /// <summary>
        /// When ModuleParam.IsUse is false, this returns true without computing, after DelectOutput
        /// has run.
        /// </summary>
        public override bool ExeModule()
        {
            try
            {
                if (UI_LLintersect.Instance == null)
                {
                    switch (Machine.language)
                    {
                        case Language.English:
                            UI_Out.M_instance.OutputMsg("No instance, the parameters need to be reconfigured",
                                Color.Red);
                            break;
                        case Language.简体中文:
                            UI_Out.M_instance.OutputMsg("未实例，需要重新配置参数", Color.Red);
                            break;
                    }

                    return false;
                }


                // All three links must be set before any output is cleared or anything is
                // computed.
                if (Linkstring1 == null || Linkstring2 == null || Linkstring3 == null)
                    return false;
                DelectOutput();

                if (ModuleParam.IsUse)
                {
                    bool gotData = Getimage();
                    // These fields are NonSerialized and null after deserialization, so they are
                    // recreated here before use.
                    if (commonResult == null) commonResult = new CommonResult();
                    if (ResultsList == null) ResultsList = new List<CommonResult>();
                    if (ResultsList.Count > 0) ResultsList.Clear();
                    if (unitCell.ResultsDic == null)
                        unitCell.ResultsDic = new Dictionary<string, List<CommonResult>>();
                    // The list is registered once under the module name, and later runs reuse that
                    // key.
                    if (!unitCell.ResultsDic.ContainsKey(ModuleParam.ModuleName))
                    {
                        unitCell.ResultsDic.Add(ModuleParam.ModuleName, ResultsList);
                    }

                    if (!gotData)
                    {
                        switch (Machine.language)
                        {
                            case Language.English:
                                UI_Out.M_instance.Output("Failed to get data", Color.Red);
                                break;
                            case Language.简体中文:
                                UI_Out.M_instance.Output("获取数据失败", Color.Red);
                                break;
                        }

                        // On failure the key maps to the just-cleared list, so no result from the
                        // previous run remains.
                        unitCell.ResultsDic[this.ModuleParam.ModuleName] = this.ResultsList;
                        return false;
                    }

                    if (Image == null)
                    {
                        switch (Machine.language)
                        {
                            case Language.English:
                                UI_Out.M_instance.Output("None Image", Color.Red);
                                break;
                            case Language.简体中文:
                                UI_Out.M_instance.Output("无图像输入", Color.Red);
                                break;
                        }

                        return false;
                    }

                    // The X values go in the first coordinate of each point, so _row is later
                    // published as X and _col as Y.
                    HTuple _row, _col, isOverlapping;
                    HOperatorSet.IntersectionLines(inputLine1.起点.X, inputLine1.起点.Y,
                        inputLine1.终点.X, inputLine1.终点.Y,
                        inputLine2.起点.X, inputLine2.起点.Y,
                        inputLine2.终点.X, inputLine2.终点.Y,
                        out _row, out _col, out isOverlapping
                    );
                    HTuple _angl;
                    HOperatorSet.AngleLl(inputLine1.起点.X, inputLine1.起点.Y, inputLine1.终点.X, inputLine1.终点.Y,
                        inputLine2.起点.X, inputLine2.起点.Y, inputLine2.终点.X, inputLine2.终点.Y, out _angl);
                    HXLDCont cross = new HXLDCont();
                    List<HXLD> crossList = new List<HXLD>();
                    // Creates a cross of size 50 at angle 0 on the intersection. It is published
                    // as a one-element contour list.
                    cross.GenCrossContourXld(_row, _col, 50, 0);

                    HXLD crossXld = new HXLD(cross);
                    crossList.Add(crossXld);
                    // The cross is drawn in the tool's own window when run from the tool. During a
                    // solution run it goes to the main image window, but only while Operatoolrun
                    // is false.
                    if (Runtool && showcross)
                        UI_LLintersect.Instance.hWindow_Final1.DispObj(cross, "red");
                    else if (showcross && Solution.starfrom)
                    {
                        if (!Operatoolrun)
                        {
                            GetImageWindowControl().hwc_imageWindow.DispObj(cross, "red");
                        }
                    }

                    AddOutPutParam("线线交点", DataType.QContour.ToString(), crossList);
                    UI_LLintersect.Instance.ResulenumX.Value = Math.Round((double)_row, 5).ToString();
                    UI_LLintersect.Instance.ResulenumY.Value = Math.Round((double)_col, 5).ToString();
                    UI_LLintersect.Instance.ResulenumA.Value = Math.Round((double)_angl * 180 / Math.PI, 5).ToString();
                    // The same flag also sets the "平行" output further down.
                    if ((int)isOverlapping == 0)
                        UI_LLintersect.Instance.IsOverlapping.Value = "False";
                    else
                        UI_LLintersect.Instance.IsOverlapping.Value = "True";
                    // Distance between the segments, or -1 if DistanceLineToLine caught an
                    // exception. The getter rounds it to 3 decimals.
                    this.ResultDistance =
                        DistanceLineToLine(inputLine1, inputLine2);
                    this.AddOutPutParam("线线距离", DataType.QDouble.ToString(), this.ResultDistance);
                    this.AddOutPutParam("交点X", DataType.QDouble.ToString(), Math.Round((double)_row, 5));
                    this.AddOutPutParam("交点Y", DataType.QDouble.ToString(), Math.Round((double)_col, 5));
                    // Only one angle is published per run, chosen by angeletype. The same choice
                    // fills commonResult.Q_Angle below.
                    switch (angeletype)
                    {
                        case Angeletype.Fist:
                            this.AddOutPutParam("第一条边角", DataType.QDouble.ToString(),
                                Math.Round((double)_angle1 * 180 / Math.PI + AngleChange, 5));
                            break;
                        case Angeletype.Secense:
                            this.AddOutPutParam("第二条边角", DataType.QDouble.ToString(),
                                Math.Round((double)_angle2 * 180 / Math.PI + AngleChange, 5));
                            break;
                        case Angeletype.langle:
                            this.AddOutPutParam("夹角(deg)", DataType.QDouble.ToString(),
                                Math.Round((double)_angl * 180 / Math.PI + AngleChange, 5));
                            // The radian output adds the converted offset after rounding. Example:
                            // _angl = 0.5236 with AngleChange = 10 gives 40 degrees and 0.5236 +
                            // 0.174533 = 0.698133 rad.
                            this.AddOutPutParam("夹角(rad)", DataType.QDouble.ToString(),
                                Math.Round((double)_angl, 5) + AngleChange * Math.PI / 180);
                            break;
                    }

                    if (checkLineDis)
                    {
                        commonResult.Distance = 0;
                        // Minimum distance between the two contours, measuring points of one to
                        // segments of the other. With minDistance 2500 and scale 1, the UI shows
                        // 2.5, while commonResult.Distance keeps the unscaled 2500.
                        HTuple minDistance = Line1.DistanceCcMin(Line2, "fast_point_to_segment");
                        UI_LLintersect.Instance.cNumDis.Value = Math.Round((double)minDistance * scale / 1000, 5).ToString();
                        commonResult.Distance = Math.Round((double)minDistance, 5);
                        // Semicolon-separated display string. Its last field is the text carrying
                        // the scaled width.
                        string result1 = 100 + ";" + 0 + ";" + "green" + ";" + 20 + ";" + "胶宽为："
                                         + Math.Round((double)minDistance * scale / 1000, 5) + "mm";
                        this.AddOutPutParam("显示胶宽", DataType.QString.ToString(), result1);
                    }


                    commonResult.ProjectId = ModuleParam.ProjectID;
                    commonResult.Tooltype = this.ModuleParam.tooltype;
                    commonResult.Q_ROW = Math.Round((double)_row, 5);
                    commonResult.Q_COL = Math.Round((double)_col, 5);
                    switch (angeletype)
                    {
                        case Angeletype.Fist:
                            commonResult.Q_Angle = Math.Round((double)_angle1 * 180 / Math.PI + AngleChange, 5);

                            break;
                        case Angeletype.Secense:
                            commonResult.Q_Angle = Math.Round((double)_angle2 * 180 / Math.PI + AngleChange, 5);

                            break;
                        case Angeletype.langle:
                            commonResult.Q_Angle = Math.Round((double)_angl * 180 / Math.PI + AngleChange, 5);
                            break;
                    }

                    // L_result keeps only the current point. U is Q_Angle converted back to
                    // radians, so it includes AngleChange.
                    if (L_result.Count > 0)
                        L_result.Clear();
                    ResultsList.Add(commonResult);
                    unitCell.ResultsDic[this.ModuleParam.ModuleName] = this.ResultsList;
                    XYU LXY = new XYU();
                    LXY.Point.X = Math.Round((double)_row, 5);
                    LXY.Point.Y = Math.Round((double)_col, 5);
                    LXY.U = (commonResult.Q_Angle * Math.PI / 180);
                    L_result.Add(LXY);
                    AddOutPutParam("点位置集合", DataType.QLines.ToString(), L_result);
                    if ((int)isOverlapping == 0)
                        AddOutPutParam("平行", DataType.Bool.ToString(), false);
                    else
                        AddOutPutParam("平行", DataType.Bool.ToString(), true);
                    AddOutPutParam("模块运行状态", DataType.Bool.ToString(), true);

                    return true;
                }
            }
            catch (Exception s)
            {
                AddOutPutParam("模块运行状态", DataType.Bool.ToString(), false);
                Log.SaveError(s);
                return false;
            }

            return true;
        }


        internal double ResultDistance
        {
            get
            {
                _resultDistance = Math.Round(_resultDistance, 3);
                return _resultDistance;
            }
            set => _resultDistance = value;
        }

        /// <summary>
        /// Shortest distance between two finite segments. It solves for the fractions t and u of
        /// the mutually closest points on the two infinite lines. If both fractions lie in [0,1],
        /// it measures between those points; otherwise the minimum lies at an endpoint, so it takes
        /// the least of four endpoint-to-segment distances. It returns -1 if an exception is
        /// caught.
        /// </summary>
        public static double DistanceLineToLine(QLine line1, QLine line2)
        {
            try
            {
                double distance;
                double x1 = line1.起点.X;
                double y1 = line1.起点.Y;
                double x2 = line1.终点.X;
                double y2 = line1.终点.Y;
                double x3 = line2.起点.X;
                double y3 = line2.起点.Y;
                double x4 = line2.终点.X;
                double y4 = line2.终点.Y;
                XY start1 = new XY { X = x1, Y = y1 };
                XY end1 = new XY { X = x2, Y = y2 };
                XY start2 = new XY { X = x3, Y = y3 };
                XY end2 = new XY { X = x4, Y = y4 };

                // These are the normal equations for minimizing |p1 + t·d1 − p3 − u·d2|², where d1
                // and d2 are the segment directions. a11 and a22 are the squared lengths, a12 =
                // a21 = −d1·d2, and b1 and b2 hold the dot products with p1 − p3. Example:
                // (0,0)-(2,0) and (1,-1)-(1,1) give a11 = a22 = 4, a12 = 0, b1 = b2 = -2,
                // denominator 16, t = u = 0.5, both feet at (1,0), distance 0.
                double a11 = (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1);
                double a12 = -((x2 - x1) * (x4 - x3) + (y2 - y1) * (y4 - y3));
                double b1 = -((x1 - x2) * (x1 - x3) + (y1 - y2) * (y1 - y3));
                double a21 = -((x2 - x1) * (x4 - x3) + (y2 - y1) * (y4 - y3));
                double a22 = (x4 - x3) * (x4 - x3) + (y4 - y3) * (y4 - y3);
                double b2 = -((x1 - x3) * (x4 - x3) + (y1 - y3) * (y4 - y3));
                // Zero means the two directions are parallel, or one segment has zero length.
                double denominator = a11 * a22 - a12 * a21;

                // Cramer's rule. t and u are fractions along each segment, and values outside
                // [0,1] fall beyond an endpoint. Parallel segments divide by zero: t and u become
                // infinite or NaN, and the endpoint branch below measures them. So do nearly
                // parallel ones, whose t and u become very large.
                double t = (a12 * b2 - a22 * b1) / denominator;
                double u = (a11 * b2 - a21 * b1) / -denominator;
                // NaN fails every comparison, so such input goes to the endpoint branch. Example:
                // (0,0)-(2,0) and (0,1)-(2,1) give denominator 0 and t = 0/0. The endpoint
                // distances then return 1.
                if (0 <= t && t <= 1 && 0 <= u && u <= 1)
                {
                    XY foot1 = new XY(x1 + t * (x2 - x1), y1 + t * (y2 - y1));
                    XY foot2 = new XY(x3 + u * (x4 - x3), y3 + u * (y4 - y3));
                    distance = (foot1 - foot2).GetDistance;
                }
                else
                {
                    double d1 = DistancePointToSegment(start1, start2, end2);
                    double d2 = DistancePointToSegment(end1, start2, end2);
                    double d3 = DistancePointToSegment(start2, start1, end1);
                    double d4 = DistancePointToSegment(end2, start1, end1);
                    distance = d1 < d2 ? d1 : d2;
                    distance = distance < d3 ? distance : d3;
                    distance = distance < d4 ? distance : d4;
                }

                return distance;
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
                return -1;
            }
        }

        /// <summary>
        /// Projects p onto the segment's line as a fraction of the segment, then clamps the
        /// fraction to [0,1] so the nearest point stays on the segment. Example: p = (3,1) against
        /// (0,0)-(2,0) gives ratio 1.5, clamped to 1, nearest point (2,0), distance √2 ≈ 1.414. A
        /// zero-length segment makes ratio 0/0 = NaN, which neither clamp changes, so the result is
        /// NaN.
        /// </summary>
        public static double DistancePointToSegment(XY p, XY pStart, XY pEnd)
        {
            try
            {
                double dx = (pEnd - pStart).X;
                double dy = (pEnd - pStart).Y;
                double lengthSquared = dx * dx + dy * dy;
                double ratio = ((p.X - pStart.X) * dx + (p.Y - pStart.Y) * dy) / lengthSquared;
                if (ratio > 1)
                {
                    ratio = 1;
                }
                if (ratio < 0)
                {
                    ratio = 0;
                }

                double nearestX = pStart.X + ratio * dx;
                double nearestY = pStart.Y + ratio * dy;
                double offsetX = nearestX - p.X;
                double offsetY = nearestY - p.Y;
                return Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
                return -1;
            }
        }

        /// <summary>
        /// L_result is NonSerialized and would be null after deserialization. ExeModule calls Count
        /// and Clear on it without a null check.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            L_result = new List<XYU>();
        }
    }
}
