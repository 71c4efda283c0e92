/*
 * Shows a fixed about box with the version, usage help and a button that opens the project's web
 * page in a separate browser process. The button handler starts that process through the native
 * CreateProcess call and releases the handles it returns at once, so the form keeps no link to the
 * browser.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace deltaTimer
{
	public class About : System.Windows.Forms.Form
	{
		// Controls
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label lUrl1;
		private System.Windows.Forms.Label lUrl2;
		private System.Windows.Forms.Button btnVisit;
		private System.Windows.Forms.Label label6;

    /// <summary>
    /// Sequential layout lets the native call fill the four fields in declaration order. Declaring
    /// it as a class makes the marshaller pass it by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private class ProcessInfo 
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public int ProcessId;
        public int ThreadId;
    };
    
    [DllImport("coredll")]
    private static extern IntPtr CreateProcess (string imageName, string cmdLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, int boolInheritHandles, int dwCreationFlags, IntPtr lpEnvironment, IntPtr lpszCurrentDir, IntPtr si, ProcessInfo pi);

    [DllImport("coredll")]
    private static extern int CloseHandle (IntPtr handle);

		public About ()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose( disposing );
    }


		private void InitializeComponent()
		{
			//
			// resources
			//
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lUrl1 = new System.Windows.Forms.Label();
			this.lUrl2 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.btnVisit = new System.Windows.Forms.Button();

			//
			// label1
			//
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Size = new System.Drawing.Size(224, 20);
			this.label1.Text = "deltaTimer 0.03";

			//
			// label2
			//
			this.label2.Location = new System.Drawing.Point(8, 24);
			this.label2.Size = new System.Drawing.Size(224, 20);
			this.label2.Text = "Copyright © 2005 Jane Doe";

			//
			// lUrl1
			//
			this.lUrl1.Location = new System.Drawing.Point(8, 136);
			this.lUrl1.Size = new System.Drawing.Size(224, 24);
			this.lUrl1.Text = "http://www.timer-author.example";

			//
			// lUrl2
			//
			this.lUrl2.Location = new System.Drawing.Point(32, 152);
			this.lUrl2.Size = new System.Drawing.Size(200, 20);
			this.lUrl2.Text = "/users/jdoe/deltaTimer/";

      //
      // label5
      //
			this.label5.Size = new System.Drawing.Size(224, 40);
			this.label5.Location = new System.Drawing.Point(8, 56);
			this.label5.Text = "Click and drag on the clock or use the dpad to set the time.";

			//
			// label6
			//
			this.label6.Size = new System.Drawing.Size(224, 20);
			this.label6.Location = new System.Drawing.Point(8, 104);
			this.label6.Text = "I'd love to get some feedback!";

			//
			// btnVisit
			//
			this.btnVisit.Location = new System.Drawing.Point(72, 184);
			this.btnVisit.Size = new System.Drawing.Size(88, 23);
			this.btnVisit.Text = "visit online";
			this.btnVisit.Click += new System.EventHandler(this.btnVisit_Click);

      //
      // System.Windows.Forms.Form
      //
			this.Controls.Add(this.btnVisit);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.lUrl2);
			this.Controls.Add(this.lUrl1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.MinimizeBox = false;
			this.Text = "deltaTimer";
		}

		private void lUrl1_Click(object sender, System.EventArgs e)
		{

		}

		private void btnVisit_Click(object sender, System.EventArgs e)
		{
      ProcessInfo pi = new ProcessInfo();
      CreateProcess ("iexplore.exe", "http://www.timer-author.example/users/jdoe/deltaTimer/", IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, pi);
      // Both handles are closed right away because the child is never waited on, and the browser
      // keeps running.
      CloseHandle (pi.hProcess);
      CloseHandle (pi.hThread);
		}
	}
}
