/*
 * Modal file picker that lists one directory at a time in a ListView. showDirectory appends a ".."
 * entry for the parent when one exists, then every subdirectory, then the files matching the
 * pattern. Tapping a directory entry clears the list and shows that directory. Tapping a file
 * stores its full path and closes the form. Callers read the result with GetFileName, which stays
 * empty if the form closes without a pick.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Resources;

namespace deltaTimer
{
	/// <summary>
	/// Declares a simple file browser using a ListView.
	/// </summary>
	public class FileBrowser : System.Windows.Forms.Form
	{
        /// <summary>
        /// List item that carries the full path and whether it is a directory, so the selection
        /// handler can decide between navigating and picking.
        /// </summary>
        protected class BrowserEntry : ListViewItem
        {
            public string caption;
            public string fname;
            public bool isDir;

            public BrowserEntry(string caption, string fname, bool isDir)
            {
                Text = caption;
                // Index 0 is the first icon added in InitializeComponent and index 1 the second,
                // so directory and file entries get different icons.
                ImageIndex = isDir ? 0 : 1;
                this.caption = caption;
                this.fname = fname;
                this.isDir = isDir;
            }

            public override string ToString()
            {
                return caption;
            }
        }

        /// <summary>
        /// Appends to the list without clearing it, so each caller clears the items first.
        /// </summary>
        private void showDirectory(string dir)
        {
            DirectoryInfo di = new DirectoryInfo(dir);
            FileSystemInfo[] dirs = di.GetDirectories();
            FileSystemInfo[] files = di.GetFiles(this.pattern);

            // The root directory has no parent, so no ".." entry is added there.
            if (di.Parent != null)
            {
                lvBrowser.Items.Add(new BrowserEntry("..", 
                    di.Parent.FullName, true));
            }

            foreach(FileSystemInfo fsi in dirs)
            {
                lvBrowser.Items.Add(new BrowserEntry(
                    fsi.Name, 
                    fsi.FullName, 
                    true));
            }

            foreach(FileSystemInfo fsi in files)
            {
                lvBrowser.Items.Add(new BrowserEntry(
                    fsi.Name, 
                    fsi.FullName, 
                    false));
            }
        }

        private System.Windows.Forms.ListView lvBrowser;
        private System.Windows.Forms.ImageList ilIcons;

        /// <summary>
        /// Stays empty unless a file entry is selected, which is how Config tells a cancelled
        /// browse from a pick.
        /// </summary>
        protected string fname = "";
        protected string pattern;

        public string GetFileName()
        {
            return fname;
        }

		public FileBrowser(string rootDirectory, string pattern)
		{
            this.pattern = pattern;
			InitializeComponent();
            lvBrowser.Items.Clear();
            showDirectory(rootDirectory);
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
            ResourceManager rm = new ResourceManager(typeof(FileBrowser));

            this.lvBrowser = new System.Windows.Forms.ListView();
            this.ilIcons = new System.Windows.Forms.ImageList();
            // 
            // lvBrowser
            // 
            this.lvBrowser.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvBrowser.Size = new System.Drawing.Size(240, 240);
            this.lvBrowser.SmallImageList = this.ilIcons;
            this.lvBrowser.View = System.Windows.Forms.View.List;
            this.lvBrowser.ItemActivate += new System.EventHandler(this.lvBrowser_ItemActivate);
            this.lvBrowser.SelectedIndexChanged += new EventHandler(this.lvBrowser_SelectedIndexChanged);
            this.ilIcons.Images.Add((Image)rm.GetObject("resource"));
            this.ilIcons.Images.Add((Image)rm.GetObject("resource1"));
            this.ilIcons.ImageSize = new Size(16, 16);
            // 
            // FileBrowser
            // 
            this.Controls.Add(this.lvBrowser);
            this.MinimizeBox = false;
            this.Text = "deltaTimer";
            this.Resize += new EventHandler(this.FileBrowser_Resize);
        }
		#endregion

        private void lvBrowser_SelectedIndexChanged(object sender,
            System.EventArgs e)
        {
            // Deselecting also raises this event and leaves no index to read.
            if (lvBrowser.SelectedIndices.Count < 1) return;
            
            BrowserEntry be = 
                lvBrowser.Items[lvBrowser.SelectedIndices[0]] as BrowserEntry;
            // Directory entries, including "..", navigate in place. Any other entry ends the
            // dialog.
            if (be.isDir)
            {
                lvBrowser.Items.Clear();
                showDirectory(be.fname);
            }
            else
            {
                this.fname = be.fname;
                this.Close();
            }
        }

        private void FileBrowser_Resize(object sender, System.EventArgs e)
        {
            // Keeps the list filling the whole form whenever the form changes size.
            lvBrowser.Size = this.Size;
        }

        private void lvBrowser_ItemActivate(object sender, System.EventArgs e)
        {

        }

	}
}
