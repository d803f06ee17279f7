/*
 * A WPF user control that plots up to 50 temperature samples as a line chart on GraphCanvas.
 * Samples enter through PushValue with the newest first. adjustMinMax derives the vertical range
 * from them, DrawAxes draws the grid lines and labels for that range, and PlotArray maps each
 * sample to canvas coordinates and draws markers joined by a polyline. The sample array, the
 * sample count and the range are shared by all of these, so the range should be recomputed before
 * either drawing method runs. Drawing only appends children, so a redraw needs ClearCanvas first;
 * helper methods also turn points into a smoothed Bézier path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace I3CHub.Controls
{
    /// <summary>
    /// TempGraph.xaml 的交互逻辑
    /// </summary>
    public partial class TempGraph : UserControl
    {

        #region 常量定义

        /// <summary>
        /// Capacity of the sample buffer and the number of horizontal slots across the canvas
        /// width.
        /// </summary>
        const int MAX_VAL = 50;
        /// <summary>
        /// Count of valid samples in v, from 0 to MAX_VAL; every loop over samples stops here.
        /// </summary>
        int REAL_VAL;
        const int DEFAULT_MIN_TEMP_ITVL = 20;
        const int DEFAULT_MAX_TEMP_ITVL = 35;
        const int AXESCALEVALUES = 5;  //将坐标中的数值平均分成几份
        const int MARGIN_L = 2;
        const int MARGIN_H = 2;
        

        #endregion

        #region 变量定义

        int current_sample = 0;
        /// <summary>
        /// Sample buffer with the newest value at index 0 and older values at higher indices.
        /// </summary>
        float[] v = new float[MAX_VAL];
        /// <summary>
        /// Current vertical range in whole degrees, used by both the grid and the plot.
        /// </summary>
        int minTemp = DEFAULT_MIN_TEMP_ITVL;
        int maxTemp = DEFAULT_MAX_TEMP_ITVL;
        #endregion
        public TempGraph()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Draws green-yellow lines crossing at the canvas centre, then labelled horizontal grid
        /// lines for the current range; it reads ActualWidth and ActualHeight, so it needs a
        /// laid-out canvas.
        /// </summary>
        public void DrawAxes()
        {
            Canvas canvas = GraphCanvas;
            Line axisX = new Line();
            Line axisY = new Line();
            //x轴
            axisX.X1 = 0;
            axisX.Y1 = canvas.ActualHeight / 2;
            axisX.X2 = canvas.ActualWidth;
            axisX.Y2 = canvas.ActualHeight / 2;
            //y轴
            axisY.X1 = canvas.ActualWidth/2;
            axisY.Y1 = 0;
            axisY.X2 = canvas.ActualWidth/2;
            axisY.Y2 = canvas.ActualHeight;

            SolidColorBrush brush=new SolidColorBrush();
            brush.Color=Colors.GreenYellow;
            axisX.StrokeThickness = 2;
            axisX.Stroke = brush;
            axisY.Stroke = brush;
            //添加到Canvas
            canvas.Children.Add(axisX);
            canvas.Children.Add(axisY);

            // One candidate grid line per degree, starting at the bottom (minTemp) and spaced
            // height divided by the range.
            for (int i = 0; i < maxTemp-minTemp; i++)
            {
                SolidColorBrush brushDash = new SolidColorBrush();
                brushDash.Color = Colors.White;

                Line axisXDash = new Line();
                axisXDash.X1 = 0;
                axisXDash.Y1 = canvas.ActualHeight - i * (canvas.ActualHeight / (maxTemp- minTemp));
                axisXDash.X2 = canvas.ActualWidth;
                axisXDash.Y2 = canvas.ActualHeight - i * (canvas.ActualHeight / (maxTemp- minTemp));
                axisXDash.StrokeThickness = 1;
                axisXDash.Stroke = brushDash;

                // Label spacing in degrees; for the default 20 to 35 range, (37-18)/5 gives 3, so
                // lines and labels appear at 20, 23, 26, 29 and 32.
                var  tempstep=(maxTemp+2-(minTemp-2))/5;
                //Y轴上的数值
                if (i % tempstep == 0)
                {
                    canvas.Children.Add(axisXDash);
                }
                // The label sits 35 units left of the canvas edge and 10 above its line.
                if(i%tempstep==0)
                    DrawText(axisXDash.X1 - 35, axisXDash.Y1 - 10, (i+minTemp).ToString() + "º C", Colors.DarkGray);
            }
        }
        /// <summary>
        /// Resets the sample count, keeps the range (no samples), then draws the axes and an empty
        /// plot; the range must be settled before both drawing calls.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitList();
            adjustMinMax();
            DrawAxes();
            PlotArray(GraphCanvas);
        }

        private void DrawText(double x,  double y, string text, Color color)
        {
            Canvas canvas = GraphCanvas;
            TextBlock textblock = new TextBlock();
            textblock.Text = text;
            textblock.Foreground = new SolidColorBrush(color);
            Canvas.SetLeft(textblock,x);
            Canvas.SetTop(textblock, y);
            canvas.Children.Add(textblock);
      
        }

        /// <summary>
        /// Sets the range to the sample minimum minus 2 and maximum plus 2, scanning only the first
        /// REAL_VAL entries.
        /// </summary>
        public void adjustMinMax()
        {
            // With no samples the range is left as it was, 20 to 35 at first.
            if (REAL_VAL == 0)
            {
                return;
            }
            // Seeds that any realistic temperature replaces on the first comparison.
            float minVal = 1000; float maxVal = -1000;
            for(int i = 0; i < REAL_VAL; i++)
            {
                if (minVal > v[i])
                {
                    minVal = v[i];
                }
                if (maxVal < v[i])
                {
                    maxVal = v[i];
                }
            }
            // The int cast truncates toward zero: samples 21.5 and 30.7 give minTemp 19 and
            // maxTemp 32.
            minTemp = (int)(minVal - 2);
            maxTemp = (int)(maxVal + 2);
        }

        /// <summary>
        /// Inserts a sample at index 0, shifting older ones up; it does not change the range or
        /// redraw.
        /// </summary>
        public void PushValue(float valf)
        {

            if (REAL_VAL < MAX_VAL)
            {
                // Copies from the top down so nothing is overwritten before it moves: with 2
                // samples, v[2]=v[1] then v[1]=v[0].
                for (int i = 0; i < REAL_VAL; i++)
                {
                     v[REAL_VAL - i] = v[REAL_VAL - i-1];
                }
                REAL_VAL++;
            }
            else
            {
                // When full, the same shift drops the oldest value at index 49.
                for (int i = 0; i < MAX_VAL-1; i++)
                {
                    v[MAX_VAL - 1- i] = v[MAX_VAL - i-2];
                }
            }
            v[0] =valf;
        }


        /// <summary>
        /// Resets the count to zero; stored values stay in the array but are ignored because
        /// readers stop at REAL_VAL.
        /// </summary>
        public void InitList()
        {
            var random = new Random();
            REAL_VAL = 0;
            for (int i = 0; i < REAL_VAL; i++)
            {
                v[i] =  0;
            }
        }

        /// <summary>
        /// Removes every child, including axes and labels, so DrawAxes must run again after it.
        /// </summary>
        public void ClearCanvas()
        {
            GraphCanvas.Children.Clear();
        }
        /// <summary>
        /// Plots the samples as 4x4 markers plus a connecting line; a null canvas falls back to
        /// GraphCanvas.
        /// </summary>
        public void PlotArray(Canvas canvas)
        {
            if (canvas == null) canvas = GraphCanvas;
            Brush _takeBrush = new SolidColorBrush { Color = Colors.BlanchedAlmond };
            Pen _takePen = new Pen(_takeBrush, 2);
            Point[] LinePoints = new Point[REAL_VAL];

            for (int i = 0; i < REAL_VAL; i++)
            {
                // The newest sample sits at the right edge, and each older one moves left by
                // width/49, so the 50th reaches x = 0.
                LinePoints[i].X = canvas.ActualWidth -i*(canvas.ActualWidth / (MAX_VAL-1));
                // minTemp maps to the bottom and maxTemp to the top; with height 300 and range 19
                // to 32, a 25.5 reading gives 300 - 6.5 * 300/13 = 150.
                LinePoints[i].Y = canvas.ActualHeight -(v[i]-minTemp)* (canvas.ActualHeight / (maxTemp-minTemp));
            }
            foreach (Point point in LinePoints)
            {
                   var rectangle = new Rectangle();
                rectangle.Width = 4;
                rectangle.Height = 4;
                Canvas.SetLeft(rectangle, point.X - 2);
                Canvas.SetTop(rectangle, point.Y - 2);
                rectangle.Fill = Brushes.DarkGray;
                rectangle.Stroke = Brushes.Black;
                rectangle.StrokeThickness = 0;
                canvas.Children.Add(rectangle);
            }
            // The line joins points in buffer order, newest to oldest.
            DrawLine(LinePoints, canvas);
        }

        /// <summary>
        /// 直线
        /// </summary>
        /// <param name="points">坐标点列表</param>
        private void DrawLine(Point[] points, Canvas canvas)
        {
            // Copies the points into a PointCollection for a 1-unit dark-gray Polyline.
            Polyline myline = new Polyline();

            //设置线的宽度和颜色
            PointCollection p = new PointCollection();
            foreach (Point item in points)
            {
                p.Add(item);
            }
            myline.Points = p;
            myline.Stroke = new SolidColorBrush(Colors.DarkGray);
            myline.StrokeThickness = 1;
            //将直线添加到元素列表中
            canvas.Children.Add(myline);
        }
        /// <summary>
        /// Converts points into cubic Bézier data: the first point, then for each segment two
        /// control points and the segment end.
        /// </summary>
        Point[] MakeCurvePoints(Point[] points, double tension)
        {
            if (points.Length < 2)
            {
                return null;
            }

            // Scales tension so that 0.5 gives a factor of 0.175.
            var c = (tension / 0.5) * 0.175;

            List<Point> pList = new List<Point>();
            pList.Add(points[0]);
            for (int i = 0; i < points.Length - 1; i++)
            {
                Point MinusOne = points[Math.Max(i - 1, 0)];
                Point PointOne = points[i];
                Point PointTwo = points[i + 1];
                Point PlusTwo = points[Math.Min(i + 2, points.Length - 1)];


                // The first control point follows the direction from the previous point to the
                // next one; neighbour indices are clamped at both ends.
                var mX = PointTwo.X - MinusOne.X;
                var mY = PointTwo.Y - MinusOne.Y;
                var PointOneX = PointOne.X + c * mX;
                var PointOneY = PointOne.Y + c * mY;
                Point PointOne2 = new Point(PointOneX, PointOneY);

                mX = PlusTwo.X - PointOne.X;
                mY = PlusTwo.Y - PointOne.Y;

                var PointTwoX = PointTwo.X - c * mX;
                var PointTwoY = PointTwo.Y - c * mY;
                Point PointTwo2 = new Point(PointTwoX, PointTwoY);

                pList.Add(PointOne2);
                pList.Add(PointTwo2);
                pList.Add(PointTwo);
            }

            // n input points give 1 + 3(n-1) points, so 3 points give 7.
            return pList.ToArray();
        }

        /// <summary>
        /// Uses the first point as the start and feeds the rest to one PolyBezierSegment, which
        /// reads them in triples matching MakeCurvePoints; expects a nonempty array.
        /// </summary>
        Path MakeBezierPath(Point[] points)
        {

            Path path = new Path();
            var geo = new PathGeometry();
            path.Data = geo;

            var figure = new PathFigure();
            geo.Figures.Add(figure);


            figure.StartPoint = points[0];

            var segments = new PathSegmentCollection();
            figure.Segments = segments;

            var p = new PointCollection(points.Length - 1);
            for (int i = 1; i < points.Length; i++)
            {
                p.Add(points[i]);
            }

            var poly = new PolyBezierSegment();
            poly.Points = p;

            segments.Add(poly);

            return path;
        }
        /// <summary>
        /// Returns null for fewer than two points; otherwise builds the smoothed path.
        /// </summary>
        Path MakeCurve(Point[] points, double tension)
        {
            if (points.Length < 2)
            {
                return null;
            }
            var p = MakeCurvePoints(points, tension);
            return MakeBezierPath(p.ToArray());
        }
    }
}
