/*
 * Turns an angle in degrees, measured clockwise from twelve o'clock on screen, and a radius into a
 * point offset from the circle's centre; for example, angle 90 gives (radius, 0).
 */
using System;
using System.Windows;

namespace fennevia.AFM.Client.Charting
{
    public class ChartHelper
    {
        public static Point GetCartesianCoordinate(double angle, double radius)
        {
            double theta = Math.PI / 180 * (angle - 90);
            double x = radius * Math.Cos(theta);
            double y = radius * Math.Sin(theta);

            return new Point(x, y);
        }
    }
}
