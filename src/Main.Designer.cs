using System.Windows.Forms;

namespace Manta2_Control_Software
{
	public partial class Main
	{
		internal MenuStrip MenuStrip1 = new MenuStrip();
		internal ToolStripMenuItem SetBPToolStripMenuItem = new ToolStripMenuItem("Set BP");
		internal ToolStripMenuItem GraphingToolStripMenuItem = new ToolStripMenuItem("Graphing");
		internal ToolStripMenuItem CommandPromptToolStripMenuItem = new ToolStripMenuItem("Command Prompt");
		internal ToolStripMenuItem SondeSetupToolStripMenuItem = new ToolStripMenuItem("Sonde Setup");
		internal ListView ListView1 = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
		internal FlowLayoutPanel FlowLayoutPanel1 = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
		internal Button TakeaSnapshot = new Button { Text = "Take a Snapshot", AutoSize = true };
		internal Button TakeaSnapshotWithout = new Button { Text = "Take a Snapshot without Note", AutoSize = true };
		internal Button ExportAllFiles = new Button { Text = "Export All Files", AutoSize = true };
		internal Button RunWiper = new Button { Text = "Run Wiper", AutoSize = true };
		internal Button Button2 = new Button { Text = "Bluetooth...", AutoSize = true };
		internal Button Restart2 = new Button { Text = "Restart", AutoSize = true };
		internal StatusStrip StatusStrip1 = new StatusStrip();
		internal ToolStripProgressBar ToolStripProgressBar1 = new ToolStripProgressBar();
		internal ToolStripStatusLabel ToolStripStatusLabel1 = new ToolStripStatusLabel();
		internal ToolStripStatusLabel ToolStripStatusLabel2 = new ToolStripStatusLabel();
		internal ToolStripStatusLabel ToolStripStatusLabel3 = new ToolStripStatusLabel();
		internal ToolStripStatusLabel ToolStripStatusLabel4 = new ToolStripStatusLabel();
		internal ToolStripStatusLabel ToolStripStatusLabel5 = new ToolStripStatusLabel();
		internal ToolStripStatusLabel ToolStripStatusLabel6 = new ToolStripStatusLabel();
		internal Timer initTimeoutTimer = new Timer { Interval = 1000 };
		internal Timer comTimeoutTimer = new Timer { Interval = 2000 };
		internal Timer halfsecondTimer = new Timer { Interval = 500 };
		internal Timer keepAliveTimer = new Timer { Interval = 5000 };

		public Main()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				initTimeoutTimer.Dispose();
				comTimeoutTimer.Dispose();
				halfsecondTimer.Dispose();
				keepAliveTimer.Dispose();
				mantaPort = null;
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			MenuStrip1.Items.AddRange(new ToolStripItem[] { SetBPToolStripMenuItem, GraphingToolStripMenuItem, CommandPromptToolStripMenuItem, SondeSetupToolStripMenuItem });
			ListView1.Columns.Add("Parameter", 160);
			ListView1.Columns.Add("Value", 140);
			ListView1.Columns.Add("Units", 140);
			FlowLayoutPanel1.Controls.AddRange(new Control[] { TakeaSnapshot, TakeaSnapshotWithout, ExportAllFiles, RunWiper, Button2, Restart2 });
			StatusStrip1.Items.AddRange(new ToolStripItem[] { ToolStripProgressBar1, ToolStripStatusLabel1, ToolStripStatusLabel6, ToolStripStatusLabel3, ToolStripStatusLabel4, ToolStripStatusLabel5, ToolStripStatusLabel2 });
			Controls.Add(ListView1);
			Controls.Add(FlowLayoutPanel1);
			Controls.Add(MenuStrip1);
			Controls.Add(StatusStrip1);
			MainMenuStrip = MenuStrip1;
			ClientSize = new System.Drawing.Size(980, 420);
			Name = "Main";
			Text = "Sonde Control";
			Load += Main_Load;
			Paint += Main_Paint;
			FormClosing += Main_FormClosing;
			initTimeoutTimer.Tick += initTimeoutHandler;
			comTimeoutTimer.Tick += comTimeoutHandler;
			halfsecondTimer.Tick += halfsecondTimerHandler;
			keepAliveTimer.Tick += keepAliveTimerHandler;
			SetBPToolStripMenuItem.Click += SetBPToolStripMenuItem_Click;
			GraphingToolStripMenuItem.Click += GraphingToolStripMenuItem_Click;
			CommandPromptToolStripMenuItem.Click += CommandPromptToolStripMenuItem_Click;
			SondeSetupToolStripMenuItem.Click += SondeSetupToolStripMenuItem_Click;
			TakeaSnapshot.Click += TakeaSnapshot_Click;
			TakeaSnapshotWithout.Click += TakeaSnapshot_Click;
			ExportAllFiles.Click += ExportAllFiles_Click;
			RunWiper.Click += RunWiper_Click;
			Button2.Click += Button2_Click;
		}
	}
}
