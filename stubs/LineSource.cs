// Stand-in for the camera and line-finding tools of the full program, which are not here. It publishes
// an image and the lines given to the start on its command line ("row1,col1,row2,col2" each) as outputs
// 图像 and 直线1, 直线2, ...; it is not in the tool list.
using System;
using System.Collections.Generic;
using System.Globalization;
using HalconDotNet;

namespace ZenviNo
{
    [Serializable]
    public class LineSource : ToolBase
    {
        private readonly HObject image = new HObject();
        private readonly List<QLine> lines = new List<QLine>();

        public LineSource(string[] args)
        {
            ModuleParam.ModuleName = "LineSource";
            foreach (string arg in args)
            {
                double[] v = Array.ConvertAll(arg.Split(','), s => double.Parse(s, CultureInfo.InvariantCulture));
                lines.Add(new QLine { 起点 = new XY(v[0], v[1]), 终点 = new XY(v[2], v[3]) });
            }
        }

        public override bool ExeModule()
        {
            DelectOutput();
            AddOutPutParam("图像", DataType.QImage.ToString(), image);
            for (int i = 0; i < lines.Count; i++)
                AddOutPutParam("直线" + (i + 1), DataType.QLine.ToString(), lines[i]);
            if (Solution.starfrom)
            {
                HWindow_Final window = GetImageWindowControl().hwc_imageWindow;
                window.HobjectToHimage(image);
                foreach (QLine line in lines)
                {
                    var contour = new HXLDCont();
                    contour.GenContourPolygonXld(new HTuple(line.起点.X, line.终点.X), new HTuple(line.起点.Y, line.终点.Y));
                    window.DispObj(contour, "green");
                }
            }
            return true;
        }
    }
}
