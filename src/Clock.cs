using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

/// <summary>
/// Analog clock that can be displayed and controlled with the mouse.
/// </summary>
public class Clock
{
    /// <summary>
    /// Are we currently controlling the clock with the mouse?
    /// </summary>
    protected bool mouseIsDown = false;

    /// <summary>
    /// Current time.
    /// </summary>
    protected int currentSeconds;

    /// <summary>
    /// Clock background.
    /// </summary>
    protected Image background;

    /// <summary>
    /// Picture box the clock is drawn into.
    /// </summary>
    protected PictureBox pictureBox;

    /// <summary>
    /// Are the user clicks handled?
    /// </summary>
    public bool Enabled = true;

    /// <summary>
    /// Can the clock display more than 12 hours?
    /// </summary>
    public bool ExtendRange = true;

    /// <summary>
    /// Defaults to the extended 24-hour range.
    /// </summary>
    public Clock(PictureBox pictureBox) : this(pictureBox, true)
    {
    }

    public Clock(PictureBox pictureBox, bool ExtendRange)
    {
        this.ExtendRange = ExtendRange;
        // pictureBox must be stored before createClockImage, which sizes the face from its width.
        this.pictureBox = pictureBox;
        background = this.createClockImage();
        pictureBox.MouseDown += new MouseEventHandler(this.ClockMouseDown);
        pictureBox.MouseMove += new MouseEventHandler(this.ClockMouseMove);
        pictureBox.MouseUp += new MouseEventHandler(this.ClockMouseUp);
        // Both sides use Width, so the dial assumes a square picture box. Refresh repaints this
        // bitmap each time.
        pictureBox.Image = new Bitmap(pictureBox.Width, pictureBox.Width);
        Refresh();

        if (this.Change != null)
        {
            this.Change(null, null);
        }
    }

    /// <summary>
    /// Asks the clock to update its display.
    /// </summary>
    public void Refresh()
    {
        Graphics graphics = Graphics.FromImage(pictureBox.Image);
        int size = pictureBox.Width;
        int center = size/2;
        int radius = size/2;

        // One revolution is one hour, and the -15 minute shift puts zero at the top. Because sin
        // feeds screen y and cos feeds screen x, 0 s points up and 900 s points right, so the hand
        // turns clockwise.
        double angle = (Math.PI/30d)*((currentSeconds/60d) - 15);
        double handAngle = Math.PI/6;

        double handRadius = radius*0.25;
        double pointerRadius = radius - 5;

        // Two base points at a quarter of the radius, 30 degrees either side of the hand, form a
        // kite-shaped hand together with the tip.
        int x1 = (int)Math.Round(handRadius*Math.Sin(angle + handAngle));
        int y1 = (int)Math.Round(handRadius*Math.Cos(angle + handAngle));
        int x2 = (int)Math.Round(handRadius*Math.Sin(angle - handAngle));
        int y2 = (int)Math.Round(handRadius*Math.Cos(angle - handAngle));

        int x3 = (int)Math.Round(pointerRadius*Math.Sin(angle));
        int y3 = (int)Math.Round(pointerRadius*Math.Cos(angle));

        // Painting the face first erases the previous hand.
        graphics.DrawImage(background, 0, 0);

        // The y* values are used as screen x and the x* values as screen y. That swap is what
        // makes the direction clockwise from the top.
        graphics.DrawLine(blackPen, center, center, center + y1, 
            center + x1);
        graphics.DrawLine(blackPen, center, center, center + y2, 
            center + x2);
        graphics.DrawLine(blackPen, center + y1, center + x1, 
            center + y3, center + x3);
        graphics.DrawLine(blackPen, center + y2, center + x2, 
            center + y3, center + x3);
        graphics.Dispose();

        // What is drawn into the bitmap does not show until the picture box repaints.
        pictureBox.Refresh();
    }

    // Events

    /// <summary>
    /// Is triggered when the current time changes.
    /// </summary>
    public event EventHandler Change;

    // Methods
    
    /// <summary>
    /// Sets the time.
    /// </summary>
    /// <param name="seconds">
    /// New time in seconds.
    /// </param>
    public void setTime(int seconds)
    {
        currentSeconds = seconds;
        Refresh();
        if (this.Change != null)
        {
            this.Change(null, null);
        }
    }

    /// <summary>
    /// Retrieves current time.
    /// </summary>
    public int getTime()
    {
        return currentSeconds;
    }

    /// <summary>
    /// Adds a specified amount of seconds to the current time.
    /// </summary>
    public void addSeconds(int amount)
    {
        // The result is clamped to 0..86400 seconds (24 hours, inclusive).
        int newTime = currentSeconds + amount;
        if (newTime < 0)
        {
            newTime = 0;
        }

        if (newTime > (24*60*60))
        {
            newTime = 24*60*60;
        }

        currentSeconds = newTime;
        Refresh();
        if (this.Change != null)
        {
            this.Change(null, null);
        }
    }

    /// <summary>
    /// Adds a specified amount of minutes to the current time.
    /// </summary>
    public void addMinutes(int amount)
    {
        // Snaps to the nearest whole minute before stepping. For example, 95 s + 1 min gives 180
        // s, and 90 s + 1 min gives 120 s.
        int newTime = this.arbitraryRound(currentSeconds, 60) + 60*amount;
        if (newTime < 0)
        {
            newTime = 0;
        }

        if (newTime > (24*60*60))
        {
            newTime = 24*60*60;
        }

        currentSeconds = newTime;
        Refresh();
        if (this.Change != null)
        {
            this.Change(null, null);
        }
    }

    // Internal helpers

    protected static Pen blackPen = new Pen(Color.Black);

    /// <summary>
    /// Draws the initial clock image with the hour indicators.
    /// </summary>
    protected Image createClockImage()
    {
        int size = pictureBox.Width;
        Image rv = new Bitmap(size, size);
        Graphics graphics = Graphics.FromImage(rv);
        int center = size/2;
        int radius = size/2;

        graphics.Clear(Color.White);
        graphics.DrawEllipse(blackPen, center - radius, center - radius, 
                2*radius, 2*radius);

        // Draws 60 ticks, one every 6 degrees. Every fifth tick starts at 0.8 instead of 0.9 of
        // the radius to mark the hours.
        for (int a = 0; a < 60; a++)
        {
            double angle = (Math.PI/30)*(a - 15);
            double outerRadius = radius*(a % 5 == 0 ? .8 : .9), 
                innerRadius = radius*0.95;

            int x1 = (int)Math.Round(outerRadius * Math.Sin(angle));
            int y1 = (int)Math.Round(outerRadius * Math.Cos(angle));
            int x2 = (int)Math.Round(innerRadius * Math.Sin(angle));
            int y2 = (int)Math.Round(innerRadius * Math.Cos(angle));

            graphics.DrawLine(blackPen, center + y1, center + x1, 
                center + y2, center + x2);
        }

        return rv;
    }

    /// <summary>
    /// Convert (x, y) coordinates into the position of the hand within
    /// the hour in seconds. Returns values in the range 0 - 3599.
    /// </summary>
    protected int mousePosToSeconds(int x, int y)
    {
        int size = pictureBox.Width;
        int center = size/2;

        // With screen y pointing down, Atan2 gives 0 at the right and grows clockwise, within
        // -pi..pi.
        double angle = Math.Atan2(y - center, x - center);
        // Scaled to -1800..1800 s, then shifted by one hour plus 15 minutes to keep the sum
        // positive and move zero to the top, then wrapped. The top gives -900 + 4500 = 3600, which
        // wraps to 0. The left gives 1800 + 4500 = 6300, which wraps to 2700.
        return ((int)Math.Round((angle*60*60)/(2*Math.PI)) + (60*60 + 15*60))
            % (60*60);
    }

    /// <summary>
    /// Rounds downward to the nearest number evenly divisible by steps.
    /// </summary>
    protected int arbitraryFloor(int number, int steps)
    {
        // C# remainders take the sign of the dividend, so negative numbers round toward zero, not
        // down.
        int remainder = number % steps;
        number -= remainder;
        return number;
    }

    /// <summary>
    /// Rounds to the nearest number evenly divisible by steps.
    /// </summary>
    /// <param name="number">Number to round.</param>
    /// <param name="steps">Steps to round to.</param>
    protected int arbitraryRound(int number, int steps)
    {
        int remainder = number % steps;
        number -= remainder;
        // An exact half rounds down: 90 in steps of 60 gives 60, while 91 gives 120.
        if (remainder > steps/2)
        {
            number += steps;
        }
        return number;
    }

    /// <summary>
    /// Computes the new current time based on new mouse coordinates.
    /// </summary>
    protected void moveHand(int x, int y)
    {
        // The dial gives only the minute within the hour, 0..3600, since 3599 rounds up to 3600.
        // Without ExtendRange the hour is dropped, so the time stays within 0..3600.
        int newTime = arbitraryRound(
            this.mousePosToSeconds(x, y), 
            60);

        // Passing the top of the dial within 5 minutes of the hour
        // moves to the previous or next hour if we are counting in
        // 24 hour blocks.
        if (ExtendRange)
        {
            // Dragging back over the top from the first five minutes of an hour drops to the
            // previous hour. At 3720 s (1:02), a drag to 58 min gives 3600 + 3480 - 3600 = 3480.
            if ((newTime > (55*60)) && ((currentSeconds % (3600)) < 5*60))
            {
                newTime = arbitraryFloor(currentSeconds, 3600) + newTime -
                    (60*60);
            }
            else if ((newTime < (5*60)) && ((currentSeconds % 
                (60*60)) > 55*60))
            {
                // Dragging forward over the top from the last five minutes of an hour goes to the
                // next hour.
                newTime = arbitraryFloor(currentSeconds, 3600) + newTime + 
                    (60*60);
            }
            else
            {
                // Otherwise the hour is kept and only the minute changes.
                newTime = arbitraryFloor(currentSeconds, 3600) + newTime;
            }
        }

        // Bounds checking.
        if (newTime < 0)
        {
            // Dragging back across the top in hour zero gives negative values.
            newTime = 0;
        }
        if (newTime > 24*60*60)
        {
            newTime = 24*60*60;
        }

        currentSeconds = newTime;
        Refresh();
        if (this.Change != null)
        {
            this.Change(null, null);
        }
    }
    
    // These are bound to the PictureBox's events.

    private void ClockMouseDown(object sender, MouseEventArgs e)
    {
        if (!Enabled) return;
        // Moves are ignored unless a press started here while enabled.
        mouseIsDown = true;
        this.moveHand(e.X, e.Y);
    }

    private void ClockMouseMove(object sender, MouseEventArgs e)
    {
        if (!Enabled) return;
        if (!mouseIsDown) return;
        this.moveHand(e.X, e.Y);
    }

    private void ClockMouseUp(object sender, MouseEventArgs e)
    {
        // There is no Enabled check here, so a release always ends the drag, even if the clock was
        // disabled mid-drag.
        mouseIsDown = false;
    }

}
