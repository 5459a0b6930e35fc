using System;
using System.Windows.Forms;

namespace Manta2_Control_Software
{
	/// <summary>
	/// Shows and edits the setup values fieldValues[1..34]. Programming queues "sn N value" for each value
	/// entered and a final "restart"; Main's halfsecondTimer sends them one a tick and closes this form, which
	/// ends the programming.
	/// </summary>
	public class NewMantaSetup : Form
	{
		public string[] fieldValues = new string[35];
		internal TextBox[] FieldTextBoxes = new TextBox[35];
		internal Button ProgramButton = new Button { Text = "Program Sonde", Dock = DockStyle.Bottom };

		public NewMantaSetup()
		{
			Text = "Sonde Setup";
			ClientSize = new System.Drawing.Size(560, 420);
			TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, AutoScroll = true };
			for (int field = 1; field <= 34; field++)
			{
				FieldTextBoxes[field] = new TextBox();
				panel.Controls.Add(new Label { Text = "Value " + field.ToString(), AutoSize = true });
				panel.Controls.Add(FieldTextBoxes[field]);
			}
			Controls.Add(panel);
			Controls.Add(ProgramButton);
			Load += NewMantaSetup_Load;
			ProgramButton.Click += ProgramButton_Click;
			FormClosed += NewMantaSetup_FormClosed;
		}

		private void NewMantaSetup_Load(object sender, EventArgs e)
		{
			for (int field = 1; field <= 34; field++)
			{
				FieldTextBoxes[field].Text = fieldValues[field];
			}
		}

		private void ProgramButton_Click(object sender, EventArgs e)
		{
			string commands = "";
			for (int field = 1; field <= 34; field++)
			{
				fieldValues[field] = FieldTextBoxes[field].Text;
				if (fieldValues[field].Length > 0)
				{
					commands = commands + "sn " + field.ToString() + " " + fieldValues[field] + "|";
				}
			}
			Main main = My.MyProject.Forms.Main;
			main.commandsToExecute = commands + "restart";
			main.settingSNs = true;
			main.halfsecondTimer.Start();
		}

		private void NewMantaSetup_FormClosed(object sender, FormClosedEventArgs e)
		{
			My.MyProject.Forms.Main.settingSNs = false;
		}
	}
}
