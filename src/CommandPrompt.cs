/*
 * Sends a typed command to the sonde through the single Main form. Send, or Enter through
 * AcceptButton, stores the text in Main.commandsToExecute, writes it out at once with
 * SendSerialData, and then clears the box.
 */
using System;
using System.Windows.Forms;

namespace Manta2_Control_Software
{
	/// <summary>Sends a typed command to the sonde; Main puts the sonde's reply in OutputTextBox.</summary>
	public class CommandPrompt : Form
	{
		internal TextBox OutputTextBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
		internal TextBox CommandTextBox = new TextBox { Dock = DockStyle.Fill };
		internal Button SendButton = new Button { Text = "Send", Dock = DockStyle.Right };

		public CommandPrompt()
		{
			Text = "Command Prompt";
			ClientSize = new System.Drawing.Size(480, 300);
			Panel panel = new Panel { Dock = DockStyle.Bottom, Height = 26 };
			panel.Controls.AddRange(new Control[] { CommandTextBox, SendButton });
			// The Fill box is added before the bottom panel, so it docks last and takes only the
			// space the panel leaves. Inside the panel the same order lets the command box fill up
			// to the Send button.
			Controls.AddRange(new Control[] { OutputTextBox, panel });
			AcceptButton = SendButton;
			SendButton.Click += SendButton_Click;
		}

		private void SendButton_Click(object sender, EventArgs e)
		{
			Main main = My.MyProject.Forms.Main;
			// The text becomes Main's pending command as well as being written now, so Main treats
			// it like any command it sent itself.
			main.commandsToExecute = CommandTextBox.Text;
			main.SendSerialData(CommandTextBox.Text);
			CommandTextBox.Clear();
		}
	}
}
