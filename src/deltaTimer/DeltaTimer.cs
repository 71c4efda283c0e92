/*
 * Main form of a countdown/count-up timer, driven as a four-state machine by setOpMode. While
 * Idle, the Clock dial, the arrow keys and Enter set the time. Each set is also recorded as
 * lastStartTime. Start counts down from that time on the one-second tTick timer, or counts up when
 * the time is zero. Reaching zero plays the alarm file, then either restarts, goes idle, or
 * repeats the sound on tAlarm. Settings come from a single Config instance that is read again
 * after each configuration dialog.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace deltaTimer
{
	/// <summary>
	/// Main timer form.
	/// </summary>
	public class DeltaTimer : System.Windows.Forms.Form
	{
        /// <summary>
        /// OS's API for sound notification.
        /// </summary>
        [DllImport("coredll.dll")]
        protected static extern int PlaySound(
            string szSound, IntPtr hMod, int flags);
        
        /// <summary>
        /// Informs the OS that there is activity on the screen so that the
        /// OS does not switch off the screen due to no touch activity.
        /// </summary>
        [DllImport("coredll.dll")]
        protected static extern void SystemIdleTimerReset();

        /// <summary>
        /// Representation of the 4 modes the DeltaTimer can be in.
        /// </summary>
        protected enum OperationMode
        {
            Idle,
            CountingDown,
            SoundingAlarm,
            CountingUp
        }

        // State variables.
        protected OperationMode opMode = OperationMode.Idle;
        /// <summary>
        /// lastStartTime is the clock value last set while Idle. It is restored after an alarm and
        /// on auto-restart. alarmRepeated counts tAlarm sounds in the current alarm.
        /// </summary>
        protected int lastStartTime = 0;
        protected int alarmRepeated = 0;

        // Form elements.
        protected Clock clock;
        protected Config config;
        private System.Windows.Forms.Button btnGo;
        private System.Windows.Forms.MenuItem mExit;
        private System.Windows.Forms.Timer tTick;
        private System.Windows.Forms.MainMenu mMain;
        private System.Windows.Forms.PictureBox pbClock;
        private System.Windows.Forms.Label lClock;
        private System.Windows.Forms.MenuItem mConfigure;
        private System.Windows.Forms.MenuItem mAbout;
        private System.Windows.Forms.Timer tAlarm;

        /// <summary>
        /// Plays the configured alarm sound.
        /// </summary>
        protected void notifyUser()
        {
            PlaySound(config.alarmFile, IntPtr.Zero, 0x20001);
        }

        /// <summary>
        /// Initializes the form.
        /// </summary>
		public DeltaTimer()
		{
            Deactivate += new EventHandler(this.DeltaTimer_Deactivate);

			InitializeComponent();

            // Config must be built first, because its loaded values set the alarm interval and the
            // clock's range below.
            config = new deltaTimer.Config();
            // The setting is in seconds and the timer takes milliseconds, so the default of 10
            // becomes 10000.
            tAlarm.Interval = 1000*config.alarmInterval;

            clock = new Clock(pbClock, config.extendRange);
            // The Clock constructor raised Change before this subscription existed. setTime(0)
            // therefore makes the first call here, which fills the label with 00:00:00 and sets
            // lastStartTime to 0.
            clock.Change += new EventHandler(this.clock_timeChanged);
            clock.setTime(0);
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnGo = new System.Windows.Forms.Button();
            this.pbClock = new System.Windows.Forms.PictureBox();
            this.mMain = new System.Windows.Forms.MainMenu();
            this.mConfigure = new System.Windows.Forms.MenuItem();
            this.mExit = new System.Windows.Forms.MenuItem();
            this.lClock = new System.Windows.Forms.Label();
            this.tTick = new System.Windows.Forms.Timer();
            this.tAlarm = new System.Windows.Forms.Timer();
            this.mAbout = new System.Windows.Forms.MenuItem();
            // 
            // btnGo
            // 
            this.btnGo.Location = new System.Drawing.Point(80, 232);
            this.btnGo.Size = new System.Drawing.Size(80, 23);
            this.btnGo.Text = "Start";
            this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
            // 
            // pbClock
            // 
            this.pbClock.Location = new System.Drawing.Point(48, 72);
            this.pbClock.Size = new System.Drawing.Size(145, 145);
            // 
            // mMain
            // 
            this.mMain.MenuItems.Add(this.mAbout);
            this.mMain.MenuItems.Add(this.mConfigure);
            this.mMain.MenuItems.Add(this.mExit);
            // 
            // mConfigure
            // 
            this.mConfigure.Text = "Configure";
            this.mConfigure.Click += new System.EventHandler(this.mConfigure_Click);
            // 
            // mExit
            // 
            this.mExit.Text = "Exit";
            this.mExit.Click += new System.EventHandler(this.mExit_Click);
            // 
            // lClock
            // 
            this.lClock.Font = new System.Drawing.Font("Microsoft Sans Serif", 32F, System.Drawing.FontStyle.Regular);
            this.lClock.Location = new System.Drawing.Point(16, 8);
            this.lClock.Size = new System.Drawing.Size(208, 56);
            this.lClock.Text = "00:00:00";
            this.lClock.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // tTick
            // 
            this.tTick.Interval = 1000;
            this.tTick.Tick += new System.EventHandler(this.tTick_Tick);
            // 
            // tAlarm
            // 
            this.tAlarm.Interval = 5000;
            this.tAlarm.Tick += new System.EventHandler(this.tAlarm_Tick);
            // 
            // mAbout
            // 
            this.mAbout.Text = "About";
            this.mAbout.Click += new System.EventHandler(this.mAbout_Click);
            // 
            // DeltaTimer
            // 
            this.Controls.Add(this.pbClock);
            this.Controls.Add(this.btnGo);
            this.Controls.Add(this.lClock);
            this.Menu = this.mMain;
            this.Text = "deltaTimer";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DeltaTimer_KeyDown);
        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main() 
		{
            Application.Run(new DeltaTimer());
		}

        private void btnGo_Click(object sender, System.EventArgs e)
        {
            // Takes focus back from the button so that Enter and the arrow keys reach
            // DeltaTimer_KeyDown.
            Focus();
            switch (opMode)
            {
                case OperationMode.Idle:
                    // A positive time counts down to zero. A zero time counts up as a stopwatch.
                    if (clock.getTime() > 0)
                    {
                        setOpMode(OperationMode.CountingDown);
                    }
                    else
                    {
                        setOpMode(OperationMode.CountingUp);
                    }
                    break;
                case OperationMode.CountingDown:
                    setOpMode(OperationMode.Idle);
                    break;
                // The button reads OK in this mode and dismisses the alarm.
                case OperationMode.SoundingAlarm:
                    {
                        stopAlarm();
                    }
                    break;
                case OperationMode.CountingUp:
                    setOpMode(OperationMode.Idle);
                    break;
            }
        }

        /// <summary>
        /// Only the two counting modes do anything here, because setOpMode disables this timer in
        /// the other modes.
        /// </summary>
        private void tTick_Tick(object sender, System.EventArgs e)
        {
            switch(opMode)
            {
                case OperationMode.CountingDown:
                {
                    SystemIdleTimerReset();
                    // addSeconds clamps at 0, so the test below catches zero on the tick that
                    // reaches it.
                    clock.addSeconds(-1);
                    if (clock.getTime() <= 0)
                    {
                        this.notifyUser();
                        // With auto-restart the mode stays CountingDown and the timer keeps
                        // running. Because the mode is not Idle, the reload does not overwrite
                        // lastStartTime.
                        if (config.autoRestart)
                        {
                            clock.setTime(lastStartTime);
                        }
                        else if (config.alarmRepetitions == 0)
                        {
                            setOpMode(OperationMode.Idle);
                            clock.setTime(lastStartTime);
                        }
                        else
                        {
                            // The sound at zero has already played. tAlarm adds alarmRepetitions
                            // more sounds, one per alarm interval.
                            alarmRepeated = 0;
                            setOpMode(OperationMode.SoundingAlarm);
                        }
                    }
                    break;
                }
                case OperationMode.CountingUp:
                {
                    clock.addSeconds(1);
                    break;
                }
            }
        }

        private void tAlarm_Tick(object sender, System.EventArgs e)
        {
            SystemIdleTimerReset();
            notifyUser();
            // Pre-increment counts this sound. With alarmRepetitions 3, ticks 1 and 2 continue and
            // tick 3 stops, so there are four sounds in total including the one at zero.
            if (++alarmRepeated >= config.alarmRepetitions)
            {
                stopAlarm();
            }
        }

        private void stopAlarm()
        {
            // The mode goes to Idle before the time is reset. The resulting Change then records
            // the same lastStartTime again.
            this.setOpMode(OperationMode.Idle);
            clock.setTime(lastStartTime);
        }

        private void DeltaTimer_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Enter acts exactly like pressing the Start/Stop/OK button, in any mode.
            if (e.KeyCode == Keys.Enter)
            {
                this.btnGo_Click(sender, e);
            }

            // The clock is enabled only while Idle, so the arrow keys cannot change a running
            // countdown.
            if (!clock.Enabled) return;

            if (e.KeyCode == Keys.Up)
            {
                // addMinutes first rounds the seconds to the nearest whole minute. For example, 90
                // s rounds to 60 and then becomes 120.
                clock.addMinutes(1);
            }
            if (e.KeyCode == Keys.Down)
            {
                clock.addMinutes(-1);
            }
            if (e.KeyCode == Keys.Right)
            {
                clock.addSeconds(1);
            }
            if (e.KeyCode == Keys.Left)
            {
                clock.addSeconds(-1);
            }
        }

        /// <summary>
        /// The arrow keys are dialog keys that would move the focus, so they are handed to
        /// DeltaTimer_KeyDown instead.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // keyData includes modifier flags, so a Shift- or Ctrl-modified arrow does not match
            // and keeps its normal dialog behaviour.
            if (keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right)
            {
                this.DeltaTimer_KeyDown(this, new KeyEventArgs(keyData));
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        private void mExit_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void mConfigure_Click(object sender, System.EventArgs e)
        {
            // The dialog is modal, and it writes its fields in its Closed handler. The two
            // settings below are therefore read only after the user has closed it.
            config.ShowDialog();
            tAlarm.Interval = 1000*config.alarmInterval;
            // The new range affects only later mouse drags on the dial, not the current time.
            clock.ExtendRange = config.extendRange;
        }

        private void mAbout_Click(object sender, System.EventArgs e)
        {
            new About().ShowDialog();
        }

        private void setOpMode(OperationMode opMode)
        {
            // In each mode at most one of the two timers runs, and the dial accepts input only in
            // Idle.
            this.opMode = opMode;
            
            switch(opMode)
            {
                case OperationMode.Idle:
                {
                    tTick.Enabled = false;
                    tAlarm.Enabled = false;
                    clock.Enabled = true;
                    btnGo.Text = "Start";
                    break;
                }
                case OperationMode.CountingDown:
                {
                    tTick.Enabled = true;
                    tAlarm.Enabled = false;
                    clock.Enabled = false;
                    btnGo.Text = "Stop";
                    break;
                }
                case OperationMode.SoundingAlarm:
                {
                    tTick.Enabled = false;
                    tAlarm.Enabled = true;
                    clock.Enabled = false;
                    btnGo.Text = "OK";
                    break;
                }
                case OperationMode.CountingUp:
                {
                    tTick.Enabled = true;
                    tAlarm.Enabled = false;
                    clock.Enabled = false;
                    btnGo.Text = "Stop";
                    break;
                }
            }
        }

        private void clock_timeChanged(object sender, System.EventArgs e)
        {
            int t = clock.getTime();

            // For example, t = 3725 gives h = 1, m = 125 / 60 = 2 and s = 125 % 60 = 5, so the
            // label shows 01:02:05. The clock's ceiling of 86400 shows as 24:00:00.
            int h = t/(60*60);
            int m = (t % (60*60))/60;
            int s = (t % (60*60)) % 60;

            lClock.Text = (h < 10 ? "0": "") + h + ":" +
                (m < 10 ? "0": "") + m + ":" +
                (s < 10 ? "0": "") + s;
            // Edits count as the start time only while Idle. Ticks during counting also raise
            // Change but leave lastStartTime alone.
            if (opMode == OperationMode.Idle)
            {
                lastStartTime = t;
            }
        }

        private void DeltaTimer_Deactivate(object sender, System.EventArgs e)
        {
            // Switching away from the form silences a sounding alarm and restores the start time,
            // just as pressing OK does.
            if (opMode == OperationMode.SoundingAlarm)
            {
                this.stopAlarm();
            }
        }

    }
}
