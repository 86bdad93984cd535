/*
 * Declares delegate types for the start, change and end of a zoom, all with the same
 * ZoomEventArgs, which holds the point array it was built with.
 */
using System;
using System.Drawing;

namespace SimplePiano
{
    public delegate void ZoomBeginEventHandler(Object sender, ZoomEventArgs e);
    public delegate void ZoomChangedEventHandler(Object sender, ZoomEventArgs e);
    public delegate void ZoomEndEventHandler(Object sender, ZoomEventArgs e);

    public class ZoomEventArgs : EventArgs
    {
        private Point[] mPoints;
        public Point[] Points
        {
            get { return mPoints; }
        }

        public ZoomEventArgs(Point[] Points)
        {
            mPoints = Points;
        }
    }
}
