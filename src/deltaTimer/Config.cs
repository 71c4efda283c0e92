/*
 * Dialog that edits the alarm settings and keeps them in the Software\deltaTimer key of the
 * current user's registry hive. The constructor reads stored values over the field defaults and
 * copies them into the controls. Closing the dialog copies the controls back into the public
 * fields and writes them out again. DeltaTimer reads the fields directly after ShowDialog returns.
 * The play button sounds the chosen file, and the browse button fills the file box from a
 * FileBrowser.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace deltaTimer
{
	/// <summary>
    /// Application configuration dialog box.
	/// </summary>
	public class Config : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.OpenFileDialog dlgBrowse;
        private System.Windows.Forms.Button btnPlay;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbFile;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown udRepeatInterval;
        private System.Windows.Forms.CheckBox cbAutoRestart;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown udAlarmRepetitions;
        private System.Windows.Forms.CheckBox cbExpandRange;

        [DllImport("coredll.dll")]
        protected static extern int PlaySound(
            string szSound, IntPtr hMod, int flags);
        
        // Configuration Parameters

        /// <summary>
        /// File that is played on alarm notification.
        /// </summary>
        public string alarmFile = "\\Windows\\Alarm1";

        /// <summary>
        /// Seconds to wait between starting a new alarm cycle.
        /// </summary>
        public int alarmInterval = 10;

        /// <summary>
        /// Whether to automatically restart a new timer after 
        /// the alarm goes off.
        /// </summary>
        public bool autoRestart = false;

        /// <summary>
        /// Whether to extend the clock's range.
        /// </summary>
        public bool extendRange = false;

        /// <summary>
        /// alarmRepetitions is the number of extra alarm sounds DeltaTimer plays on its alarm timer
        /// after the first sound at zero. presetSeconds has no control on this dialog, so the value
        /// loaded here is written back unchanged on close.
        /// </summary>
        public int alarmRepetitions = 180;
        public int presetSeconds = 0;

		public Config()
		{
			// The controls are created here and must exist before the loaded values are copied
			// into them below.
			InitializeComponent();

			RegistryKey reg = 
                RegistryKey.Open(RegistryKey.HKEY_CURRENT_USER, 
                "Software\\deltaTimer");

            // If the key cannot be opened, the field initializers above remain the settings.
            if (reg != null)
            {
                reg.Get("alarmFile", ref alarmFile);
                reg.Get("alarmInterval", ref alarmInterval);
                reg.Get("autoRestart", ref autoRestart);
                reg.Get("extendRange", ref extendRange);
                reg.Get("alarmRepetitions", ref alarmRepetitions);
                reg.Get("presetSeconds", ref presetSeconds);
            }

            // The up-down values are bounded by the ranges set in InitializeComponent: 1 to 60
            // seconds for the interval and at most 999 repetitions.
            tbFile.Text = alarmFile;
            udRepeatInterval.Value = alarmInterval;
            cbAutoRestart.Checked = autoRestart;
            udAlarmRepetitions.Value = alarmRepetitions;
            cbExpandRange.Checked = extendRange;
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
			this.btnBrowse = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.dlgBrowse = new System.Windows.Forms.OpenFileDialog();
			this.btnPlay = new System.Windows.Forms.Button();
			this.tbFile = new System.Windows.Forms.TextBox();
			this.udRepeatInterval = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.cbAutoRestart = new System.Windows.Forms.CheckBox();
			this.cbExpandRange = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.udAlarmRepetitions = new System.Windows.Forms.NumericUpDown();
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(200, 64);
			this.btnBrowse.Size = new System.Drawing.Size(24, 22);
			this.btnBrowse.Text = "...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 48);
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.Text = "Alarm File:";
			// 
			// dlgBrowse
			// 
			this.dlgBrowse.Filter = "RIFF Wave (*.wav)|*.wav";
			// 
			// btnPlay
			// 
			this.btnPlay.Location = new System.Drawing.Point(176, 64);
			this.btnPlay.Size = new System.Drawing.Size(24, 22);
			this.btnPlay.Text = ">";
			this.btnPlay.Click += new System.EventHandler(this.btnPlay_Click);
			// 
			// tbFile
			// 
			this.tbFile.Location = new System.Drawing.Point(16, 64);
			this.tbFile.Size = new System.Drawing.Size(160, 22);
			this.tbFile.Text = "";
			// 
			// udRepeatInterval
			// 
			this.udRepeatInterval.Location = new System.Drawing.Point(144, 120);
			this.udRepeatInterval.Maximum = new System.Decimal(new int[] {
																			 60,
																			 0,
																			 0,
																			 0});
			this.udRepeatInterval.Minimum = new System.Decimal(new int[] {
																			 1,
																			 0,
																			 0,
																			 0});
			this.udRepeatInterval.Size = new System.Drawing.Size(80, 22);
			this.udRepeatInterval.Value = new System.Decimal(new int[] {
																		   1,
																		   0,
																		   0,
																		   0});
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 123);
			this.label2.Size = new System.Drawing.Size(120, 16);
			this.label2.Text = "Alarm Interval:";
			// 
			// cbAutoRestart
			// 
			this.cbAutoRestart.Location = new System.Drawing.Point(16, 152);
			this.cbAutoRestart.Size = new System.Drawing.Size(208, 20);
			this.cbAutoRestart.Text = "Auto-Restart Timer";
			// 
			// cbExpandRange
			// 
			this.cbExpandRange.Location = new System.Drawing.Point(16, 16);
			this.cbExpandRange.Size = new System.Drawing.Size(208, 20);
			this.cbExpandRange.Text = "Expand Clock Range to 24h";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 99);
			this.label3.Size = new System.Drawing.Size(120, 16);
			this.label3.Text = "Alarm Repetitions:";
			// 
			// udAlarmRepetitions
			// 
			this.udAlarmRepetitions.Location = new System.Drawing.Point(144, 96);
			this.udAlarmRepetitions.Maximum = new System.Decimal(new int[] {
																			   999,
																			   0,
																			   0,
																			   0});
			this.udAlarmRepetitions.Size = new System.Drawing.Size(80, 22);
			// 
			// Config
			// 
			this.Controls.Add(this.label3);
			this.Controls.Add(this.udAlarmRepetitions);
			this.Controls.Add(this.cbExpandRange);
			this.Controls.Add(this.cbAutoRestart);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.udRepeatInterval);
			this.Controls.Add(this.tbFile);
			this.Controls.Add(this.btnPlay);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnBrowse);
			this.MinimizeBox = false;
			this.Text = "deltaTimer";
			this.Closed += new System.EventHandler(this.Config_Closed);

		}
		#endregion

        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            // Browsing starts at the file-system root and lists only .wav files. An empty name
            // means the browser closed without a file being picked, so the text box keeps its
            // previous path.
            FileBrowser fb = new FileBrowser("/", "*.wav");
            fb.ShowDialog();
            if (fb.GetFileName() != "")
            {
                tbFile.Text = fb.GetFileName();
            }
        }

        private void btnPlay_Click(object sender, System.EventArgs e)
        {
            // Plays the path currently typed in the box, before it is saved. It uses the same
            // flags as DeltaTimer.notifyUser, so the preview matches the real alarm.
            PlaySound(tbFile.Text, IntPtr.Zero, 0x20001);
        }

        /// <summary>
        /// Runs on every close, whichever way the dialog is dismissed, so edits are kept without a
        /// separate confirm step.
        /// </summary>
        private void Config_Closed(object sender, System.EventArgs e)
        {
            // Saves all the configuration parameters and stores them in the 
            // registry.

            alarmFile = tbFile.Text;
            // NumericUpDown.Value is a decimal, so it is cast back to int to match the fields.
            alarmInterval = (int)udRepeatInterval.Value;
            autoRestart = cbAutoRestart.Checked;
            alarmRepetitions = (int)udAlarmRepetitions.Value;
            extendRange = cbExpandRange.Checked;

			RegistryKey reg = RegistryKey.OpenCreate(
                RegistryKey.HKEY_CURRENT_USER, "Software\\deltaTimer");
            if (reg != null)
            {
                reg.Set("alarmFile", alarmFile);
                reg.Set("alarmInterval", alarmInterval);
                reg.Set("autoRestart", autoRestart);
                reg.Set("extendRange", extendRange);
                reg.Set("alarmRepetitions", alarmRepetitions);
                reg.Set("presetSeconds", presetSeconds);
                reg = null;
            }

        }
	

    }
}
