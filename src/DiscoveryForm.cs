/*
 * Opens the chosen Bluetooth port and makes it Main's link to the sonde. Main's btDataReceived
 * gets the incoming data, Main's serial port is closed, and Main is told through
 * BluetoothConnected. Disconnect undoes this, and btwrite is the way out for data. Only one link
 * is held at a time, in btPort, which is null whenever no link is open.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Manta2_Control_Software
{
	/// <summary>Lists the Bluetooth serial links (SERIALCOMM values named "BthModem..."), connects to the one chosen and carries the sonde's link over it.</summary>
	public class DiscoveryForm : Form
	{
		internal SerialPort btPort;
		internal ListBox ListBox1 = new ListBox { Dock = DockStyle.Fill };
		internal Button ConnectButton = new Button { Text = "Connect", Dock = DockStyle.Bottom };
		internal Button DisconnectButton = new Button { Text = "Disconnect", Dock = DockStyle.Bottom };

		public DiscoveryForm()
		{
			Text = "Bluetooth";
			ClientSize = new System.Drawing.Size(260, 200);
			Controls.AddRange(new Control[] { ListBox1, ConnectButton, DisconnectButton });
			Load += DiscoveryForm_Load;
			ConnectButton.Click += ConnectButton_Click;
			DisconnectButton.Click += DisconnectButton_Click;
			FormClosing += DiscoveryForm_FormClosing;
		}

		private void DiscoveryForm_Load(object sender, EventArgs e)
		{
			using (RegistryKey serialCommKey = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM\\", false))
			{
				// The value data is the port name (COM5 in the tests), so that is what the list
				// shows and what Connect opens.
				foreach (string name in serialCommKey.GetValueNames())
				{
					if (name.IndexOf("BthModem") != -1)
					{
						ListBox1.Items.Add(serialCommKey.GetValue(name));
					}
				}
			}
		}

		private void ConnectButton_Click(object sender, EventArgs e)
		{
			// Connect does nothing when nothing is selected or a link is already open, so
			// Disconnect must run before a second link can be made.
			if (ListBox1.SelectedItem == null || btPort != null)
			{
				return;
			}
			Main main = My.MyProject.Forms.Main;
			btPort = new SerialPort(ListBox1.SelectedItem.ToString(), 19200, Parity.None, 8, StopBits.One);
			// This is the same single-byte encoding FileForm uses to write files, so each received
			// byte stays one character.
			btPort.Encoding = System.Text.Encoding.GetEncoding("Windows-1252");
			btPort.WriteTimeout = 2000;
			// The handler is attached before Open, so data that arrives as soon as the port opens
			// still reaches Main.
			btPort.DataReceived += main.btDataReceived;
			btPort.Open();
			// Main's own port is closed only after the Bluetooth port opened, so a failed Open
			// leaves the old link in place.
			if (main.mantaPort != null)
			{
				main.mantaPort.Close();
			}
			main.BluetoothConnected(true, btPort.PortName);
		}

		private void DisconnectButton_Click(object sender, EventArgs e)
		{
			if (btPort != null)
			{
				// Main is told before the port is disposed, while PortName can still be read.
				My.MyProject.Forms.Main.BluetoothConnected(false, btPort.PortName);
				btPort.Dispose();
				btPort = null;
			}
		}

		public void btwrite(string toWrite)
		{
			// This is only valid while connected, because btPort is null otherwise.
			btPort.Write(toWrite);
		}

		/// <summary>The link outlives the window: closing it only hides it.</summary>
		private void DiscoveryForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closes for any other reason, such as the application exiting, go ahead.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}
	}
}
