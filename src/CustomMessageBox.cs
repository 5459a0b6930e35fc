using System.Windows.Forms;

namespace Manta2_Control_Software
{
	/// <summary>
	/// A two-line message with OK and Cancel; with autoClose, which each showing starts with, it is a notice
	/// that the program itself hides, and has no buttons.
	/// </summary>
	public class CustomMessageBox : Form
	{
		internal Label Label1 = new Label { Left = 12, Top = 12, Width = 320 };
		internal Label Label2 = new Label { Left = 12, Top = 36, Width = 320 };
		internal Button OK_Button = new Button { Text = "OK", Left = 12, Top = 66, DialogResult = DialogResult.OK };
		internal Button Cancel_Button = new Button { Text = "Cancel", Left = 112, Top = 66, DialogResult = DialogResult.Cancel };
		public bool autoClose = true;
		public bool ShowedError;

		public CustomMessageBox()
		{
			ClientSize = new System.Drawing.Size(340, 100);
			Controls.AddRange(new Control[] { Label1, Label2, OK_Button, Cancel_Button });
			AcceptButton = OK_Button;
			CancelButton = Cancel_Button;
			VisibleChanged += CustomMessageBox_VisibleChanged;
		}

		private void CustomMessageBox_VisibleChanged(object sender, System.EventArgs e)
		{
			OK_Button.Visible = Cancel_Button.Visible = !autoClose;
			if (!Visible)
			{
				autoClose = true;
			}
		}

		public string Line1
		{
			get { return Label1.Text; }
			set { Label1.Text = value; }
		}

		public string Line2
		{
			get { return Label2.Text; }
			set { Label2.Text = value; }
		}
	}
}
