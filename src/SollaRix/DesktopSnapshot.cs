/*
 * Holds one saved display layout and the geometry used to draw smoothed pen strokes.
 * DesktopSnapshot keeps a name, timestamp, selected bound index and non-overlapping rectangles,
 * and turns them into one pipe-separated line and back through ToString and ScanFromString.
 * Points4Bezier buffers PenData samples, drops ones that barely move, and passes each four-point
 * window to Bezier.CreateFromPoints. Bezier derives control points from neighbouring samples,
 * estimates its length, and DrawCurve stamps small circles along the curve at a density tied to
 * that length.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;
using System.Linq;
using log4net;

namespace SollaRix
{
    [ComVisible(false)]
    public class DesktopSnapshot
    {
        /// <summary>
        /// Defaults mark an empty snapshot: no name, no bounds, and -1 for both indices so no slot
        /// or bound is selected.
        /// </summary>
        public DesktopSnapshot()
        {
            m_DisplayName = String.Empty;
            // A timestamp a century in the past compares as older than any snapshot stamped at run
            // time.
            m_TimeStamp = DateTime.Now.AddYears(-100);
            m_DisplayBounds = new List<Rectangle>();
            m_RegistryIndex = -1;
            m_Bounds_index = -1;
        }

        /// <summary>
        /// Parses rawData over the defaults set by this(). If parsing fails, every parsed field
        /// keeps its default, and regIndex is stored either way.
        /// </summary>
        public DesktopSnapshot(string rawData, int regIndex)
            :this()
        {
            ScanFromString(rawData);
            m_RegistryIndex = regIndex;
        }

        internal int RegistryIndex
        {
            get { return m_RegistryIndex; }
            set { m_RegistryIndex = value; }
        }

        public string SelectDisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        }
        /// <summary>
        /// Nothing here checks this index against the count of DisplayBounds, and -1 is the unset
        /// value.
        /// </summary>
        public int SelectBoundIndex
        {
            get { return m_Bounds_index; }
            set { m_Bounds_index = value; }
        }
        public DateTime Timestamp
        {
            get { return m_TimeStamp; }
            set { m_TimeStamp = value; }
        }
        public List<Rectangle> DisplayBounds
        {
            get { return m_DisplayBounds; }
            set { m_DisplayBounds = value; }
        }

        /// <summary>
        /// Adds rec only if it overlaps no stored bound by more than 2 pixels in both directions,
        /// and returns whether it was added, so stored bounds never overlap each other beyond that
        /// margin.
        /// </summary>
        public bool AddDisplayBound(Rectangle rec)
        {
            bool bAdded = true;
            foreach (Rectangle r in m_DisplayBounds)
            {
                Rectangle overlap = Rectangle.Intersect(rec, r);
                // Both sides must exceed 2 to reject. With r at (0,0,100,100), rec at
                // (98,0,100,100) overlaps in a 2x100 strip and is still added, while
                // (97,0,100,100) overlaps 3x100 and is rejected.
                if (overlap.Width > 2 && overlap.Height > 2)
                {
                    bAdded = false;
                    log.Debug(string.Format("The bound '{0}' is ignored due to overlapped with existed bound '{1}'", rec, r));
                    break;
                }
            }
            if (bAdded)
            {
                m_DisplayBounds.Add(rec);
                log.Debug(string.Format("The bound '{0}' has been added.", rec));
            }
            return bAdded;
        }

        //format: 
        //  displayName | Timestamp | bound_index | bound1#bound2#bound...
        public override string ToString()
        {
            List<string> bounds = new List<string>();
            // The Rectangle type converter writes each bound as text that ScanFromString reads
            // back with the same converter, so both sides must keep using it.
            TypeConverter boundConv = TypeDescriptor.GetConverter(typeof(Rectangle));

            int cnt = m_DisplayBounds.Count;
            for (int i = 0; i < cnt; i++)
            {
                bounds.Add(boundConv.ConvertToString(m_DisplayBounds[i]));
            }
            // The timestamp and index use current-culture formatting, which DateTime.Parse and
            // Int32.Parse read back under the same culture. An empty bounds list leaves the last
            // field empty.
            return String.Format("{0}|{1}|{2}|{3}",
                m_DisplayName,
                m_TimeStamp,
                m_Bounds_index,
                String.Join("#", bounds));
        }

        /// <summary>
        /// All fields are parsed into locals and assigned only after every one succeeds, so a bad
        /// line leaves the snapshot unchanged and returns false.
        /// </summary>
        public bool ScanFromString(string strData)
        {
            bool bSucceed = false;
            string[] strData_ary = strData.Split('|');
            // Fewer than four fields fails without touching the object, and fields past the fourth
            // are ignored.
            if (strData_ary.Length >= 4)
            {
                try
                {
                    DateTime timestamp = DateTime.Parse(strData_ary[1]);
                    int bounds_index = Int32.Parse(strData_ary[2]);
                    // RemoveEmptyEntries turns an empty bounds field into an empty list instead of
                    // a failed conversion.
                    string[] bounds_ary = strData_ary[3].Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                    TypeConverter boundConv = TypeDescriptor.GetConverter(typeof(Rectangle));
                    List<Rectangle> bounds = new List<Rectangle>();
                    for (int i = 0; i < bounds_ary.Length; i++)
                    {
                        bounds.Add((Rectangle)boundConv.ConvertFromString(bounds_ary[i]));
                    }
                    m_DisplayName = strData_ary[0].Trim();
                    m_Bounds_index = bounds_index;
                    m_TimeStamp = timestamp;
                    m_DisplayBounds = bounds;
                    bSucceed = true;
                }
                catch (Exception ex)
                {
                    // Any parse or conversion exception is logged and turned into a false result;
                    // nothing is rethrown.
                    log.Debug(string.Format("Failed to scan '{0}'. Msg: {1} ",
                        strData,
                        ex.Message));
                }
            }
            return bSucceed;
        }

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private string m_DisplayName;
        private DateTime m_TimeStamp;
        private List<Rectangle> m_DisplayBounds;
        private int m_RegistryIndex;
        private int m_Bounds_index;
    }


    /// <summary>
    /// Sliding window of pen samples: once three distinct samples exist, each new sample yields a
    /// segment between the two middle points of a four-point window.
    /// </summary>
    internal class Points4Bezier
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private List<PenData> Points = new List<PenData>();

        internal void Reset()
        {
            Points.Clear();
        }

        internal int Count
        {
            get { return Points.Count; }
        }

        /// <summary>
        /// Returns the new segment, or null if the point is rejected or too few are buffered. With
        /// samples A, B, C, D: A and B return null; C gives [A,A,B,C], a curve from A to B, then
        /// [A,B,C]; D gives [A,B,C,D], a curve from B to C, then [B,C,D].
        /// </summary>
        internal Bezier AddPoint(PenData point)
        {
            Bezier b = null;
            if (Points.Count > 0)
            {
                double deltax = Points.Last().rawX - point.rawX;
                double deltay = Points.Last().rawY - point.rawY;
                // A sample less than one raw unit from the last buffered one is discarded without
                // changing the buffer.
                if (Math.Sqrt(deltax * deltax + deltay * deltay) < 1.0)
                {
                    return null;
                }
            }
            
            Points.Add(point);
            if (Points.Count > 2)
            {
                // Duplicating the first point lets the opening stretch get a curve.
                // CalculateControlPoints then sees a zero-length first segment, so k is 1 and its
                // C2 becomes the midpoint of the first two real points.
                if (Points.Count == 3)
                {
                    PenData pt0 = Points[0];
                    Points.Insert(0, pt0);
                }
                // Equal start and end widths mean DrawCurve draws these segments at a constant
                // width of 3.
                float startWidth = 3.0f;
                float endWidth = 3.0f;
                b = Bezier.CreateFromPoints(Points.ToArray(), startWidth, endWidth);
                // Dropping the oldest point returns the buffer to three, so the next accepted
                // sample again makes four.
                Points.RemoveAt(0);
            }
            return b;
        }
    }

    internal class Bezier
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        private PointF _startPoint;
        private PointF _endPoint;
        private PointF _firstControlPoint;
        private PointF _secondControlPoint;
        private float _startWidth;
        private float _endWidth;

        /// <summary>
        /// Calculates the two xy points that are required for a cubic Bezier from 3 points.  The points
        /// are usually consecutive points in some polyline that the curve must pass through.  If we want
        /// this curve to appear smooth, we have to come up with some heuristic that calculates the placement
        /// of the control points.  The heuristic used makes a line between the midpoints of t1-t2 and t2-t3,
        /// splits it in proportion to the lengths of the two segments, and shifts it so that the split point
        /// falls on t2.  The shifted midpoints are the control points c1 and c2.
        /// </summary>
        private static bool CalculateControlPoints(PointF FirstPoint, PointF SecondPoint, PointF ThirdPoint,
                                                   out PointF C1, out PointF C2)
        {
            double deltax1 = FirstPoint.X - SecondPoint.X;
            double deltax2 = SecondPoint.X - ThirdPoint.X;
            double deltay1 = FirstPoint.Y - SecondPoint.Y;
            double deltay2 = SecondPoint.Y - ThirdPoint.Y;

            //mid-points of the line segments t1-t2 and t2-t3
            PointF mid1 = new PointF((FirstPoint.X + SecondPoint.X) / 2,
                                     (FirstPoint.Y + SecondPoint.Y) / 2);

            PointF mid2 = new PointF((SecondPoint.X + ThirdPoint.X) / 2,
                                     (SecondPoint.Y + ThirdPoint.Y) / 2);

            double hl1 = Math.Sqrt(deltax1 * deltax1 + deltay1 * deltay1);
            double hl2 = Math.Sqrt(deltax2 * deltax2 + deltay2 * deltay2);

            // Get a line between the midpoints.
            double deltax = mid1.X - mid2.X;
            double deltay = mid1.Y - mid2.Y;

            // Split the line between the midpoints in proportion to the lengths of t1-t2 and t2-t3
            double k = hl2 / (hl1 + hl2);
            // k is the second segment's share of the total length. For (0,0), (4,0), (4,3): hl1 =
            // 4, hl2 = 3, mid1 = (2,0), mid2 = (4,1.5), k = 3/7, and cutPoint is about
            // (3.14,0.86).
            PointF cutPoint = new PointF((float)(mid2.X + deltax * k), (float)(mid2.Y + deltay * k));

            //translate the line between the midpoints so that it intersects the control point
            double mx = SecondPoint.X - cutPoint.X;
            double my = SecondPoint.Y - cutPoint.Y;

            // Continuing the example, the shift is about (0.86,-0.86), so C1 is about (2.86,-0.86)
            // before the middle point and C2 about (4.86,0.64) after it.
            C1 = new PointF((float)(mid1.X + mx), (float)(mid1.Y + my));
            C2 = new PointF((float)(mid2.X + mx), (float)(mid2.Y + my));

            return true;
        }

        /// <summary>
        /// One coordinate of a cubic Bezier at t, weighted (1-t)^3, 3t(1-t)^2, 3t^2(1-t) and t^3; t
        /// = 0 gives start and t = 1 gives end.
        /// </summary>
        private double BezierValue(double t, double start, double c1, double c2, double end)
        {
            double minus_t = 1.0 - t;
            double tt = t * t;
            double minustt = minus_t * minus_t;

            return (minustt * minus_t * start) + (3 * t * minustt * c1) + (3 * tt * minus_t * c2) + (tt * t * end);
        }

        Bezier()
        {

        }
        private Bezier(PointF startPoint, PointF control1, PointF control2, PointF endPoint, float startWidth, float endWidth)
        {
            _startPoint = startPoint;
            _endPoint = endPoint;
            _firstControlPoint = control1;
            _secondControlPoint = control2;
            _startWidth = startWidth;
            _endWidth = endWidth;
        }

        /// <summary>
        /// Builds the segment between the middle two of four consecutive points; any other array
        /// length returns null.
        /// </summary>
        public static Bezier CreateFromPoints(PointF[] fragement, float startWidth, float endWidth)
        {
            if (fragement.Length == 4)
            {
                PointF unused, c2;
                // C2 of triple 0-1-2 lies just after point 1 and becomes the first control; C1 of
                // triple 1-2-3 lies just before point 2 and becomes the second.
                CalculateControlPoints(fragement[0], fragement[1], fragement[2], out unused, out c2);
                PointF c1;

                CalculateControlPoints(fragement[1], fragement[2], fragement[3], out c1, out unused);

                return new Bezier(fragement[1], c2, c1, fragement[2], startWidth, endWidth);
            }
            return null;
        }
        /// <summary>
        /// Same construction after copying each sample's rawX and rawY into a PointF.
        /// </summary>
        public static Bezier CreateFromPoints(PenData[] fragement, float startWidth, float endWidth)
        {
            if (fragement.Length == 4)
            {
                PointF c2, unused, c1;
                PointF[] fragment_unit = new PointF[4];
                for (int i = 0; i < fragement.Length; i++)
                {
                    fragment_unit[i].X = fragement[i].rawX;
                    fragment_unit[i].Y = fragement[i].rawY;
                    log.Debug(String.Format("point {0}: {1}", i, fragment_unit[i]));
                }
                CalculateControlPoints(fragment_unit[0], fragment_unit[1], fragment_unit[2], out unused, out c2);
                log.Debug(String.Format("point 0-2 C1: {0}; C2: {1}", unused, c2));

                CalculateControlPoints(fragment_unit[1], fragment_unit[2], fragment_unit[3], out c1, out unused);
                log.Debug(String.Format("point 1-3 C1: {0}; C3: {1}", c1, unused));

                return new Bezier(fragment_unit[1], c2, c1, fragment_unit[2], startWidth, endWidth);
            }
            return null;
        }

        /// <summary>
        /// Approximates the length of the curve by summing ten straight line segments along it.
        /// </summary>
        public double BezierCurveLength()
        {
            // Eleven samples at t = 0, 0.1, ..., 1 give ten chords, whose sum is never longer than
            // the curve itself.
            double line_seg_num = 10.0;
            double length = 0.0;
            double prev_x = 0;
            double prev_y = 0;

            for (int i = 0; i <= line_seg_num; i++)
            {
                double t = i / line_seg_num;

                // the following lines are just B(t) for cubic beziers

                double x = BezierValue(t, _startPoint.X, _firstControlPoint.X, _secondControlPoint.X, _endPoint.X);
                double y = BezierValue(t, _startPoint.Y, _firstControlPoint.Y, _secondControlPoint.Y, _endPoint.Y);

                if (i > 0)
                {
                    // find the ditstance
                    double deltax = x - prev_x;
                    double deltay = y - prev_y;
                    length += Math.Sqrt(deltax * deltax + deltay * deltay);
                }

                prev_x = x;
                prev_y = y;
            }

            return length;
        }

        public static void DrawDot(Graphics g, Pen pen, float x, float y)
        {
            DrawCurveSegment(ref g, ref pen, x, y, 1f);
            log.Debug(String.Format("x: {0}; y: {1}", x, y));
        }

        /// <summary>
        /// Stamps circles instead of stroking, two per whole unit of estimated length: a length of
        /// 12.7 floors to 12, giving 24 steps and 25 circles from t = 0 to t = 1.
        /// </summary>
        public void DrawCurve(Graphics g, Pen pen)
        {
            double delta = _endWidth - _startWidth;

            int steps = ((int)Math.Floor(BezierCurveLength())) * 2;

            for (int i = 0; i <= steps; i++)
            {
                double t = i / (double)steps;

                // the following lines are just B(t) for cubic beziers
                double x = BezierValue(t, _startPoint.X, _firstControlPoint.X, _secondControlPoint.X, _endPoint.X);
                double y = BezierValue(t, _startPoint.Y, _firstControlPoint.Y, _secondControlPoint.Y, _endPoint.Y);

                // Width follows t cubed, so most of the change comes late, and it never drops
                // below 1; equal widths make delta 0.
                double width = Math.Max(_startWidth + t * t * t * delta, 1);
                
                DrawCurveSegment(ref g, ref pen, (float)x, (float)y, (float)width);
                log.Debug(String.Format("step: {0}/{1}; x: {2}; y: {3}", i, steps, x, y));
            }
        }

        private static void DrawCurveSegment(ref Graphics g, ref Pen pen, float x, float y, float width)
        {
            // DrawArc takes the top-left of the bounding square, hence the half-width offset that
            // centres a circle of diameter width on (x,y).
            g.DrawArc(pen, x - width / 2.0f, y - width / 2.0f, width, width, 0.0f, 360.0f);
        }
    }
}
