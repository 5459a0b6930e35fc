/*
 * The OK and Cancel buttons carry DialogResult values, so pressing either ends a ShowDialog call
 * with that result. Enter and Escape press them through AcceptButton and CancelButton, and the
 * caller reads BPTextBox itself.
 */
using System.Windows.Forms;

namespace Manta2_Control_Software
{
	/// <summary>Asks for the barometric pressure to give the sonde.</summary>
	public class SetBP : Form
	{
		internal TextBox BPTextBox = new TextBox { Left = 12, Top = 30, Width = 200 };
		internal Button OK_Button = new Button { Text = "OK", Left = 12, Top = 64, DialogResult = DialogResult.OK };
		internal Button Cancel_Button = new Button { Text = "Cancel", Left = 112, Top = 64, DialogResult = DialogResult.Cancel };

		public SetBP()
		{
			Text = "Set BP";
			ClientSize = new System.Drawing.Size(230, 100);
			Controls.AddRange(new Control[] { new Label { Text = "Barometric pressure (mmHg):", Left = 12, Top = 8, AutoSize = true }, BPTextBox, OK_Button, Cancel_Button });
			AcceptButton = OK_Button;
			CancelButton = Cancel_Button;
		}
	}
}
