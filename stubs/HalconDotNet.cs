// Stand-in for MVTec HALCON's HalconDotNet, which no registry serves and which needs a licensed native
// runtime. It holds only the members this project calls, computing them for real: rows are passed as X,
// columns as Y; angles are in radians, counter-clockwise positive with rows growing downward.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    [Serializable]
    public class HTuple
    {
        internal readonly double[] D;

        public HTuple(params double[] values) => D = values;

        public HTuple TupleConcat(HTuple t) => new HTuple(D.Concat(t.D).ToArray());

        public static implicit operator HTuple(double v) => new HTuple(v);
        public static implicit operator HTuple(int v) => new HTuple(v);

        public static explicit operator double(HTuple t) =>
            t.D.Length > 0 ? t.D[0] : throw new InvalidCastException("HTuple is empty");

        public static explicit operator int(HTuple t) => (int)(double)t;
    }

    /// <summary>An iconic object; an image is a plain HObject here.</summary>
    [Serializable]
    public class HObject
    {
    }

    /// <summary>XLD contours, each one polygon of rows and columns.</summary>
    [Serializable]
    public class HXLD : HObject
    {
        internal List<double[][]> Contours = new List<double[][]>();

        internal HXLD()
        {
        }

        public HXLD(HObject obj)
        {
            if (obj is HXLD xld) Contours.AddRange(xld.Contours);
        }
    }

    [Serializable]
    public class HXLDCont : HXLD
    {
        public void GenContourPolygonXld(HTuple rows, HTuple cols)
        {
            Contours = new List<double[][]> { new[] { rows.D, cols.D } };
        }

        /// <summary>One cross per point: two arms of the given size turned by angle.</summary>
        public void GenCrossContourXld(HTuple row, HTuple col, HTuple size, HTuple angle)
        {
            Contours = new List<double[][]>();
            double h = (double)size / 2, sin = Math.Sin((double)angle) * h, cos = Math.Cos((double)angle) * h;
            for (int i = 0; i < row.D.Length; i++)
            {
                double r = row.D[i], c = col.D[i];
                Contours.Add(new[]
                {
                    new[] { r + sin, r - sin, r, r - cos, r + cos },
                    new[] { c - cos, c + cos, c, c - sin, c + sin }
                });
            }
        }

        /// <summary>The smallest distance from the points of each contour to the segments of the other.</summary>
        public HTuple DistanceCcMin(HXLDCont other, string mode)
        {
            return Math.Min(PointsToSegments(this, other), PointsToSegments(other, this));
        }

        private static double PointsToSegments(HXLD points, HXLD segments)
        {
            double min = double.MaxValue;
            foreach (var p in points.Contours)
            foreach (var s in segments.Contours)
                for (int i = 0; i < p[0].Length; i++)
                    for (int j = 0; j + 1 < s[0].Length; j++)
                    {
                        double dr = s[0][j + 1] - s[0][j], dc = s[1][j + 1] - s[1][j];
                        double len = dr * dr + dc * dc;
                        double t = len == 0 ? 0
                            : Math.Max(0, Math.Min(1, ((p[0][i] - s[0][j]) * dr + (p[1][i] - s[1][j]) * dc) / len));
                        min = Math.Min(min, Math.Sqrt(Math.Pow(s[0][j] + t * dr - p[0][i], 2) +
                                                      Math.Pow(s[1][j] + t * dc - p[1][i], 2)));
                    }
            return min;
        }
    }

    public static class HOperatorSet
    {
        public static void AngleLx(HTuple row1, HTuple column1, HTuple row2, HTuple column2, out HTuple angle)
        {
            angle = Math.Atan2((double)row1 - (double)row2, (double)column2 - (double)column1);
        }

        /// <summary>The angle that turns line 1 onto line 2, in [-pi, pi].</summary>
        public static void AngleLl(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2,
            HTuple rowB1, HTuple columnB1, HTuple rowB2, HTuple columnB2, out HTuple angle)
        {
            AngleLx(rowA1, columnA1, rowA2, columnA2, out HTuple a);
            AngleLx(rowB1, columnB1, rowB2, columnB2, out HTuple b);
            double d = (double)b - (double)a;
            angle = d > Math.PI ? d - 2 * Math.PI : d < -Math.PI ? d + 2 * Math.PI : d;
        }

        /// <summary>
        /// Intersection of the two infinite lines. Parallel lines give no point; isOverlapping is 1
        /// only when both are the same line.
        /// </summary>
        public static void IntersectionLines(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2,
            HTuple rowB1, HTuple columnB1, HTuple rowB2, HTuple columnB2,
            out HTuple row, out HTuple column, out HTuple isOverlapping)
        {
            double r1 = (double)rowA1, c1 = (double)columnA1, r3 = (double)rowB1, c3 = (double)columnB1;
            double dr1 = (double)rowA2 - r1, dc1 = (double)columnA2 - c1;
            double dr2 = (double)rowB2 - r3, dc2 = (double)columnB2 - c3;
            double cross = dr1 * dc2 - dc1 * dr2;
            if (cross == 0)
            {
                row = new HTuple();
                column = new HTuple();
                isOverlapping = (r3 - r1) * dc1 - (c3 - c1) * dr1 == 0 ? 1 : 0;
                return;
            }

            double t = ((r3 - r1) * dc2 - (c3 - c1) * dr2) / cross;
            row = r1 + t * dr1;
            column = c1 + t * dc1;
            isOverlapping = 0;
        }
    }
}
