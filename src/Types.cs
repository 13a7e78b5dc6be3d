/*
 * Plain data shared by the tools: points, lines, results, the enums for angle choice, output types
 * and language, the current language, and an error log appended beside the program.
 */
using System;
using System.IO;

namespace ZenviNo
{
    [Serializable]
    public class XY
    {
        public double X;
        public double Y;

        public XY()
        {
        }

        public XY(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Example: (4,6) - (1,2) gives (3,4), whose GetDistance is 5.
        /// </summary>
        public static XY operator -(XY a, XY b) => new XY(a.X - b.X, a.Y - b.Y);

        /// <summary>The length of the vector.</summary>
        public double GetDistance => Math.Sqrt(X * X + Y * Y);
    }

    [Serializable]
    public class QLine
    {
        public XY 起点;
        public XY 终点;
    }

    [Serializable]
    public class XYU
    {
        public XY Point = new XY();
        public double U;
    }

    /// <summary>
    /// Not Serializable; it lives only in Cthread.ResultsDic, which is not saved.
    /// </summary>
    public class CommonResult
    {
        public double Distance;
        public int ProjectId;
        public string Tooltype;
        public double Q_ROW;
        public double Q_COL;
        public double Q_Angle;
    }

    public enum Angeletype
    {
        Fist,
        Secense,
        langle
    }

    /// <summary>
    /// Outputs store these names as strings and compare them, so renaming a member breaks the links
    /// in saved solutions.
    /// </summary>
    public enum DataType
    {
        QImage,
        QLine,
        QContour,
        QDouble,
        QString,
        QLines,
        Bool
    }

    public enum Language
    {
        简体中文,
        English
    }

    public static class Machine
    {
        public static Language language = Language.简体中文;
    }

    public static class Log
    {
        public static void SaveError(Exception ex) =>
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Error.log"),
                DateTime.Now + " " + ex + Environment.NewLine);
    }
}
