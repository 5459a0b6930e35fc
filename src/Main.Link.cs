using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Manta2_Control_Software
{
	public partial class Main
	{
		internal const int SHOWMSG = 1;
		internal const int LOGASEXC = 2;
		internal const int TRACEONLY = 4;
		internal const int LOGASEVENT = 8;

		/// <summary>The trace log, in the working folder.</summary>
		internal static readonly TextWriterTraceListener myListener = new TextWriterTraceListener(new StreamWriter("SondeControl.log", true) { AutoFlush = true });

		internal delegate string myDelegate();

		internal SondeSettings savedSettings = new SondeSettings();
		internal string commandsToExecute = "";
		internal string currentPort = "";
		internal string[] PortsString = new string[0];
		internal string ProdVer = "";
		internal string ReceivedString = "";
		internal string btName = "";
		internal string logFileName = "";
		internal string toAdd;
		internal int loggingInterval;
		internal int usingBT;
		internal int portOpenCount;
		internal int errorNotShown;
		internal int debugStep;
		internal bool enableCTTimer = true;
		internal bool mantaInitialized, DebugCOM, loggingIsOn, captureIsOn, circulatorIsOn, fromPortSelection, triedToOpenOnceAlready;
		internal bool bpFormShowing, commandPromptShowing, fileFormShowing, calibrationFormShowing, receivingFiles, settingSNs, restartNextTime;
		internal bool annotateSnapshot, clearScreenTimeout, clearedScreenBefore, parametersChanged, gotResponseFromDebug, programmingMode, FormClosingBool;

		private SerialPort _mantaPort;

		/// <summary>The serial link; a port put in its place takes over DataReceived, and the one it replaces is closed.</summary>
		internal SerialPort mantaPort
		{
			get { return _mantaPort; }
			set
			{
				if (_mantaPort != null)
				{
					_mantaPort.DataReceived -= DataReceived;
					_mantaPort.Dispose();
				}
				_mantaPort = value;
				if (value != null)
				{
					value.DataReceived += DataReceived;
				}
			}
		}

		/// <summary>What arrives over the Bluetooth link goes the way of the serial port's.</summary>
		internal void btDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			DataReceived(sender, e);
		}

		/// <summary>
		/// Takes what arrived over the link in use, line by line: a reading goes to the list through toAdd and
		/// halfsecondTimer, any other line may be the reply to the head of commandsToExecute.
		/// </summary>
		private string updateTextBox()
		{
			string text = "";
			try
			{
				text = usingBT != 0 ? My.MyProject.Forms.DiscoveryForm.btPort.ReadExisting() : mantaPort.ReadExisting();
				clearScreenTimeout = false;
				if (receivingFiles)
				{
					My.MyProject.Forms.FileForm.Receive(text);
					return text;
				}
				ReceivedString += text;
				int end;
				while ((end = ReceivedString.IndexOf('\n')) != -1)
				{
					string line = ReceivedString.Substring(0, end).TrimEnd('\r');
					ReceivedString = ReceivedString.Substring(end + 1);
					if (line.StartsWith("DATA,"))
					{
						if (Operators.CompareString(commandsToExecute, "snapshot", false) == 0)
						{
							commandsToExecute = "";
							BeginInvoke(new Action<string>(SaveSnapshot), line);
						}
						toAdd = line;
						halfsecondTimer.Start();
					}
					else
					{
						ReplyReceived(line);
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				HandleError(Name, ex, TRACEONLY);
				ProjectData.ClearProjectError();
			}
			return text;
		}

		/// <summary>
		/// The sonde answers a command with a line that starts with the command and a colon. That reply drops
		/// the head of commandsToExecute and sends the next; the reply to the search's "ver" marks the sonde
		/// initialized, ends the search and asks for the sonde's logging state before it scrolls.
		/// </summary>
		private void ReplyReceived(string line)
		{
			int bar = commandsToExecute.IndexOf("|");
			string head = bar == -1 ? commandsToExecute : commandsToExecute.Substring(0, bar);
			if (head.Length == 0 || !line.StartsWith(head + ":"))
			{
				return;
			}
			comTimeoutTimer.Stop();
			string rest = bar == -1 ? "" : commandsToExecute.Substring(bar + 1);
			if (commandPromptShowing)
			{
				My.MyProject.Forms.CommandPrompt.OutputTextBox.AppendText(line + "\r\n");
			}
			if (Operators.CompareString(head, "ver", false) == 0 && (initTimeoutTimer.Enabled || !mantaInitialized))
			{
				mantaInitialized = true;
				portOpenCount = 0;
				initTimeoutTimer.Stop();
				keepAliveTimer.Start();
				rest = "logstatus|scroll -on -t " + savedSettings.ScrollInterval.ToString();
			}
			else if (Operators.CompareString(head, "logstatus", false) == 0)
			{
				string[] state = line.Substring(head.Length + 1).Trim().Split(' ');
				loggingIsOn = Operators.CompareString(state[0], "ON", false) == 0;
				loggingInterval = int.Parse(state[1]);
				My.MyProject.Forms.LoggingSetup.LogIntervalIsSeconds = Operators.CompareString(state[2], "SEC", false) == 0;
				logFileName = state[3];
			}
			commandsToExecute = rest;
			Invalidate();
			if (rest.Length > 0)
			{
				SendSerialData(rest.Split('|')[0]);
			}
		}

		/// <summary>Row 0 is the sonde: its link, then the reading's date and time. Each row after it is one parameter: name, value, units.</summary>
		internal void AddToMainListViewItem(string reading)
		{
			if (reading == null)
			{
				return;
			}
			string[] parts = reading.Split(',');
			int rows = parts.Length / 3;
			if (ListView1.Items.Count != rows)
			{
				ListView1.Items.Clear();
				for (int i = 0; i < rows; i++)
				{
					ListView1.Items.Add(new ListViewItem(new string[3] { "", "", "" }));
				}
			}
			for (int i = 0; i < rows * 3; i++)
			{
				ListView1.Items[i / 3].SubItems[i % 3].Text = parts[i];
			}
			ListView1.Items[0].Text = usingBT != 0 ? btName : currentPort;
			My.MyProject.Forms.Graphs.AddReading(parts);
		}

		/// <summary>Appends a reading to the snapshot file, with the user's note when the snapshot is annotated.</summary>
		private void SaveSnapshot(string reading)
		{
			try
			{
				if (annotateSnapshot)
				{
					reading = reading + "," + Interaction.InputBox("Note for this snapshot:", "Snapshot");
				}
				File.AppendAllText(savedSettings.SnapshotFileLocation, reading + "\r\n");
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				HandleError(Name, ex, SHOWMSG + LOGASEXC);
				ProjectData.ClearProjectError();
			}
		}

		/// <summary>True when the sonde has answered over an open link; otherwise, when asked, the port search starts again.</summary>
		internal bool TestMantaConnected(bool searchAgain)
		{
			if (mantaInitialized && comsOpen())
			{
				return true;
			}
			if (searchAgain && usingBT == 0)
			{
				initTimeoutTimer.Start();
			}
			return false;
		}

		internal void TurnOffScrolling()
		{
			commandsToExecute = "scroll -off";
			SendSerialData(commandsToExecute);
		}

		internal void TurnOnScrolling()
		{
			commandsToExecute = "scroll -on -t " + savedSettings.ScrollInterval.ToString();
			SendSerialData(commandsToExecute);
		}

		internal void showFileForm()
		{
			fileFormShowing = true;
			TurnOffScrolling();
			My.MyProject.Forms.FileForm.ShowDialog();
			fileFormShowing = false;
			TurnOnScrolling();
		}

		/// <summary>Every error goes to the trace log; SHOWMSG also shows it, once until a new link clears CustomMessageBox.ShowedError.</summary>
		internal void HandleError(string source, Exception ex, int how)
		{
			myListener.WriteLine(DateTime.Now.ToString() + " " + source + ": " + ((how & LOGASEXC) != 0 ? ex.ToString() : ex.Message));
			if ((how & SHOWMSG) != 0 && !My.MyProject.Forms.CustomMessageBox.ShowedError)
			{
				My.MyProject.Forms.CustomMessageBox.ShowedError = true;
				MessageBox.Show(ex.Message, source);
			}
		}

		private void Main_FormClosing(object sender, FormClosingEventArgs e)
		{
			FormClosingBool = true;
		}

		private void Button2_Click(object sender, EventArgs e)
		{
			My.MyProject.Forms.DiscoveryForm.Show();
		}

		private void SondeSetupToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (TestMantaConnected(true))
			{
				My.MyProject.Forms.NewMantaSetup.Show();
			}
		}
	}
}
