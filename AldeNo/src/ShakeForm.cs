using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace AldeNo
{
    /// <summary>
    /// Raises FormShaken when the form is dragged by its non-client area quickly back and forth and
    /// ends near where it started.
    /// </summary>
    public class ShakeForm : Form
    {
        private const Int32 WM_NCMOUSEMOVE = 0xA0;
        private const Int32 WM_NCLBUTTONDOWN = 0xA1;
        private const Int32 WM_NCRBUTTONDOWN = 0xA4;
        private const Int32 WM_WINDOWPOSCHANGED = 0x47;

        private Boolean captureMovement;
        private DateTime captureStart;
        private DateTime captureEnd;
        private List<Point> movements;
        private EventHandler onFormShaken;

        public event EventHandler FormShaken
        {
            add { onFormShaken += value; }
            remove { onFormShaken -= value; }
        }

        protected override void WndProc(ref Message m)
        {
            // start measuring when the primary mouse button is clicked; the system already sends the
            // left-button message for it, whether or not the buttons are swapped
            if (m.Msg == WM_NCLBUTTONDOWN)
            {
                // A press on the non-client area starts a capture. The first non-client mouse move
                // while capturing ends it.
                captureStart = DateTime.Now;
                captureMovement = true;
            }

            // stop measuring when the mouse is moved.
            else if (captureMovement && m.Msg == WM_NCMOUSEMOVE)
            {
                captureEnd = DateTime.Now;
                captureMovement = false;
                ProcessMovement();
            }

            // track each movement when moving the form and record its location
            if (m.Msg == WM_WINDOWPOSCHANGED && captureMovement)
            {
                // Each position change during a capture adds one point. The list only exists once
                // a point has been added.
                if (movements == null)
                {
                    movements = new List<Point>();
                }

                movements.Add(new Point(Left, Top));
            }

            // Every message still reaches the default handler, so dragging works as usual.
            base.WndProc(ref m);
        }

        private void ProcessMovement()
        {
            // Raised before the reset below, because WasShaken reads the recorded points and
            // times.
            if (WasShaken() && onFormShaken != null)
            {
                // pass this form as the sender
                onFormShaken(this, EventArgs.Empty);
            }

            if (movements != null)
            {
                movements.Clear();
            }
            // Leaves the next capture starting with no points.
            movements = null;
            captureStart = DateTime.MinValue;
            captureEnd = DateTime.MinValue;
        }

        private Boolean WasShaken()
        {
            // A shake needs at most 600 ms, at least 30 position changes, and an end position
            // within 30 px of the average on each axis. For example, if X swings between 100 and
            // 140, the average is 120, so ending at 140 is 20 off and passes.
            if (movements != null)
            {
                // calculate the average movement from where the form was clicked and where it actually moved to
                Point averagePoint = GetAveragePoint(movements);
                Point movePoint = new Point
                {
                    X = Left - averagePoint.X,
                    Y = Top - averagePoint.Y
                };

                // calculate the time difference between the mouse down and mouse up events for the form, this is the time spent shaking
                // All of the span in milliseconds, so 1 min 0 s 250 ms gives 60250.
                Double elapsed = captureEnd.Subtract(captureStart).TotalMilliseconds;

                // check we have not taken too long to shake the form, we must exceed the trigger movement and also make sure we havent travelled too far from from the points original location
                return elapsed <= 600 && movements.Count >= 30 && Math.Abs(movePoint.X) <= 30 && Math.Abs(movePoint.Y) <= 30;
            }

            return false;
        }

        // calculates the average point position
        private Point GetAveragePoint(List<Point> points)
        {
            // Only called with at least one point, since the list is created on the first add.
            // Integer division truncates: X values 100, 100 and 101 average to 100.
            Point averagePoints = new Point();

            foreach (Point point in points)
            {
                averagePoints.X += point.X;
                averagePoints.Y += point.Y;
            }

            averagePoints.X /= points.Count;
            averagePoints.Y /= points.Count;

            return averagePoints;
        }
    }
}
