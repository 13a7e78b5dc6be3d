// Stand-in for HWindow_Final, the HALCON display control (a renderer), which needs HALCON's native runtime.
// A plain WinForms control: showing an image clears it, and it paints XLD contours in their colour.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace HalconDotNet
{
    public class HWindow_Final : Control
    {
        internal readonly List<KeyValuePair<HXLD, Color>> Shown = new List<KeyValuePair<HXLD, Color>>();

        public HWindow_Final()
        {
            BackColor = Color.Black;
            DoubleBuffered = true;
        }

        public void HobjectToHimage(HObject image)
        {
            Shown.Clear();
            Invalidate();
        }

        public void DispObj(HObject obj, string colour)
        {
            if (obj is HXLD xld) Shown.Add(new KeyValuePair<HXLD, Color>(xld, Color.FromName(colour)));
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            foreach (var shown in Shown)
            using (var pen = new Pen(shown.Value, 2))
                foreach (var c in shown.Key.Contours.Where(c => c[0].Length > 1))
                    e.Graphics.DrawLines(pen, c[0].Select((row, i) => new PointF((float)c[1][i], (float)row)).ToArray());
        }
    }
}
