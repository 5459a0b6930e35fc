/*
 * Runs the main window of a tool that talks to a device over a serial port or Bluetooth: menu and
 * button handlers, startup, the status bar, port discovery and command sending. The field
 * commandsToExecute is a shared queue of commands separated by '|'; handlers and timers put
 * commands in it and send its first segment. initTimeoutTimer drives initTimeoutHandler, which
 * picks a port, opens it and sends "ver". keepAliveTimer sends keep-alive lines and resets the
 * display when the device seems gone, and comTimeoutTimer resends the first queued command. Most
 * writes pass through SendSerialData, which splits text into chunks and rewrites some commands,
 * then through rawWrite, which chooses the link.
 */
using System;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Manta2_Control_Software
{
	public partial class Main : global::System.Windows.Forms.Form
	{
		/// <summary>
		/// Opens the SetBP dialog as a modal form, but only when TestMantaConnected(true) returns
		/// true.
		/// </summary>
		private void SetBPToolStripMenuItem_Click(object sender, global::System.EventArgs e)
		{
			if (TestMantaConnected(true))
			{
				try
				{
					// bpFormShowing is cleared on every way out, including the catch block, so it
					// stays set only while the dialog is open.
					bpFormShowing = true;
					// Scrolling is off while the dialog is open. Cancel turns it back on at once;
					// OK leaves that to the queued "scroll -on" segment.
					TurnOffScrolling();
					if (My.MyProject.Forms.SetBP.ShowDialog() == global::System.Windows.Forms.DialogResult.OK)
					{
						// Example: BP text "12" and ScrollInterval 5 give "BP 12|wconfig|scroll
						// -on -t 5". Only "BP 12" is sent here, and the other segments stay in
						// commandsToExecute.
						commandsToExecute = "BP " + My.MyProject.Forms.SetBP.BPTextBox.Text + "|wconfig|scroll -on -t " + savedSettings.ScrollInterval.ToString();
						SendSerialData(commandsToExecute.Substring(0, commandsToExecute.IndexOf("|")));
					}
					else
					{
						TurnOnScrolling();
					}
					bpFormShowing = false;
				}
				catch (global::System.Exception ex)
				{
					global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
					bpFormShowing = false;
					HandleError(Name, ex, SHOWMSG + LOGASEXC);
					global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
				}
			}
		}

		private void GraphingToolStripMenuItem_Click(object sender, global::System.EventArgs e)
		{
			if (TestMantaConnected(true))
			{
				try
				{
					// The graph window is shown only if it has already been initialized; otherwise
					// nothing happens.
					if (My.MyProject.Forms.Graphs.IsGraphInitialized)
					{
						My.MyProject.Forms.Graphs.Show();
					}
				}
				catch (global::System.Exception ex)
				{
					global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
					// Errors here go to the trace only, with no message shown to the user.
					HandleError(ex.Message, ex, TRACEONLY);
					global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
				}
			}
		}

		/// <summary>
		/// Has no connection check, so the command prompt can be opened with no device attached.
		/// </summary>
		private void CommandPromptToolStripMenuItem_Click(object sender, global::System.EventArgs e)
		{
			try
			{
				commandPromptShowing = true;
				// Scrolling is off while the modal prompt is open and comes back on after it
				// closes.
				TurnOffScrolling();
				My.MyProject.Forms.CommandPrompt.ShowDialog();
				TurnOnScrolling();
				commandPromptShowing = false;
			}
			catch (global::System.Exception ex)
			{
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
				HandleError(Name, ex, LOGASEVENT);
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
			}
		}

		private void TakeaSnapshot_Click(object sender, global::System.EventArgs e)
		{
			if (TestMantaConnected(true))
			{
				try
				{
					// The sender must be a Button; any other sender throws here and lands in the
					// catch block.
					global::System.Windows.Forms.Button button = (global::System.Windows.Forms.Button)sender;
					// A button whose caption contains "without" takes the snapshot without
					// annotation; any other caption sets annotation on.
					if (!(button.Text.IndexOf("without") == -1))
					{
						annotateSnapshot = false;
					}
					else
					{
						annotateSnapshot = true;
					}
					// Visual Basic string comparison treats null and "" as equal, so this test
					// together with the length check needs a non-empty location before "snapshot"
					// is queued.
					if (!(Operators.CompareString(savedSettings.SnapshotFileLocation, null, false) == 0) && savedSettings.SnapshotFileLocation.Length > 0)
					{
						commandsToExecute = "snapshot";
					}
				}
				catch (global::System.Exception ex)
				{
					global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
					HandleError(Name, ex, LOGASEVENT);
					global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
				}
			}
		}

		private void ExportAllFiles_Click(object sender, global::System.EventArgs e)
		{
			try
			{
				// The flag is set on the shared FileForm instance before showFileForm is called.
				My.MyProject.Forms.FileForm.exportAll = true;
				showFileForm();
			}
			catch (global::System.Exception ex)
			{
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
				HandleError(Name, ex, LOGASEVENT);
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
			}
		}

		private void RunWiper_Click(object sender, global::System.EventArgs e)
		{
			if (TestMantaConnected(true))
			{
				try
				{
					// The "wipe" command goes straight to the device; nothing is queued.
					SendSerialData("wipe");
				}
				catch (global::System.Exception ex)
				{
					global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
					HandleError(Name, ex, LOGASEVENT);
					global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
				}
			}
		}

		private void Main_Load(object sender, global::System.EventArgs e)
		{
			try
			{
				// CurrentDeployment throws when the application is not network-deployed. The catch
				// then sets a fallback version string.
				ProdVer = global::System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
			}
			catch (global::System.Exception ex)
			{
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
				// The trailing dot keeps at least two parts after a split: "2.2." splits into "2",
				// "2" and "", so Main_Paint can index parts 0 and 1.
				ProdVer = "2.2.";
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
			}
			try
			{
				savedSettings.LoadSettings();
				// Entries 1 to 34 are cleared; index 0 is left as it is.
				for (int field = 1; field <= 34; field++)
				{
					My.MyProject.Forms.NewMantaSetup.fieldValues[field] = "";
				}
				ToolStripProgressBar1.Visible = true;
				// The bar starts visible with a maximum of 5 and is hidden again by Main_Paint
				// once the device is initialized.
				ToolStripProgressBar1.Maximum = 5;
				captureIsOn = false;
				circulatorIsOn = false;
				loggingIsOn = false;
				portOpenCount = 0;
				ReceivedString = "";
				// The saved port and fromPortSelection = true make the first initTimeoutHandler
				// pass try that port, instead of moving on to the next one in the list.
				currentPort = savedSettings.Port;
				fromPortSelection = true;
				// Starting this timer begins the port search in initTimeoutHandler.
				initTimeoutTimer.Start();
				// The path is relative, so restart.bat is looked for in the current working
				// directory.
				if (!File.Exists("restart.bat"))
				{
					Restart2.Visible = false;
				}
				if (DebugCOM)
				{
					global::System.Windows.Forms.MessageBox.Show("Program Loaded");
				}
			}
			catch (global::System.Exception ex)
			{
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
				HandleError(Name, ex, LOGASEVENT);
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
			}
		}

		private void Main_Paint(object sender, global::System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// The status bar is rebuilt from state fields on every paint, so other code
				// refreshes it by calling Invalidate.
				ToolStripStatusLabel2.Text = "| Snapshot: " + savedSettings.SnapshotFileLocation;
				if (mantaInitialized)
				{
					ToolStripStatusLabel1.Text = "Connected on ";
					// A non-zero usingBT means a Bluetooth link, so the device name is shown in
					// place of the COM port.
					if (usingBT != 0)
					{
						ToolStripStatusLabel6.Text = btName;
					}
					else
					{
						ToolStripStatusLabel6.Text = currentPort;
					}
					ToolStripStatusLabel3.Text = "| Scuba Logging is ";
					if (loggingIsOn)
					{
						ToolStripStatusLabel3.Text += "ON";
					}
					else
					{
						ToolStripStatusLabel3.Text += "OFF";
					}
					ToolStripStatusLabel4.Text = "| Log Interval: ";
					// Convert.ToUInt16 throws for values outside 0 to 65535; the exception is
					// logged by the catch below.
					ushort interval = Convert.ToUInt16(loggingInterval);
					if (My.MyProject.Forms.LoggingSetup.LogIntervalIsSeconds)
					{
						ToolStripStatusLabel4.Text += interval.ToString() + " sec";
					}
					else
					{
						// In minutes mode the value is split into hours and minutes: 135 shows as
						// "2 hr 15 min" and 45 as "45 min".
						if (interval >= 60)
						{
							ToolStripStatusLabel4.Text += (interval / 60).ToString() + " hr ";
						}
						ToolStripStatusLabel4.Text += (interval % 60).ToString() + " min";
					}
					ToolStripStatusLabel5.Text = "| Log File: " + logFileName;
					ToolStripProgressBar1.Visible = false;
				}
				else
				{
					ToolStripStatusLabel3.Text = " ";
					ToolStripStatusLabel4.Text = " ";
					ToolStripStatusLabel5.Text = " ";
					ToolStripStatusLabel6.Text = " ";
					// When the device is not initialized, the first label depends on the UI
					// culture, the Bluetooth state and whether the port object exists and is open.
					if (Operators.CompareString(global::System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "fr-FR", false) == 0)
					{
						if (!Information.IsNothing(mantaPort))
						{
							if (mantaPort.IsOpen)
							{
								ToolStripStatusLabel1.Text = "Initialisation Scuba sur " + currentPort;
							}
							else if (Operators.CompareString(currentPort, "nextport", false) == 0)
							{
								ToolStripStatusLabel1.Text = "Scuba non connectée";
							}
							else
							{
								ToolStripStatusLabel1.Text = "Scuba non connectée";
							}
						}
						else
						{
							ToolStripStatusLabel1.Text = "Scuba non connectée";
						}
					}
					else if (usingBT != 0)
					{
						ToolStripStatusLabel1.Text = "Bluetooth device " + btName + " connected";
					}
					else if (!Information.IsNothing(mantaPort))
					{
						if (mantaPort.IsOpen)
						{
							ToolStripStatusLabel1.Text = "Scuba Initializing on " + currentPort;
						}
						else if (Operators.CompareString(currentPort, "nextport", false) != 0)
						{
							ToolStripStatusLabel1.Text = "Scuba Not Connected";
						}
						else
						{
							ToolStripStatusLabel1.Text = "Manta Not Connected";
						}
					}
					else
					{
						ToolStripStatusLabel1.Text = "Manta Not Connected";
					}
				}
				// Only the first two version parts go into the window title, and only for fr-FR:
				// "2.2." gives "2.2".
				string[] versionParts = ProdVer.Split(new char[1] { '.' });
				if (Operators.CompareString(global::System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "fr-FR", false) == 0)
				{
					Text = "Logiciel Contrôle Scuba - " + versionParts[0] + "." + versionParts[1];
				}
			}
			catch (global::System.Exception ex)
			{
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
				HandleError(Name, ex, LOGASEXC);
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
			}
		}

		/// <summary>
		/// Works as a one-shot: it stops its own timer, and SendSerialData starts it again on each
		/// write.
		/// </summary>
		private void comTimeoutHandler(object sender, global::System.EventArgs e)
		{
			comTimeoutTimer.Stop();
			myListener.WriteLine("comtimeout");
			// & binds tighter than &&, so this reads (not receiving files and not setting SNs) &&
			// (queue non-empty & link open). comsOpen() runs even when the queue is empty.
			if (!receivingFiles & !settingSNs && commandsToExecute.Length > 0 & comsOpen())
			{
				// Only the first segment is resent, and the queue is left unchanged. A queue with
				// no '|' is sent whole.
				if (!(commandsToExecute.IndexOf("|") == -1))
				{
					SendSerialData(commandsToExecute.Substring(0, commandsToExecute.IndexOf("|")));
				}
				else if (commandsToExecute.Length > 0)
				{
					SendSerialData(commandsToExecute);
				}
			}
		}
		/// <summary>
		/// Checks mantaPort.IsOpen before usingBT, so mantaPort must exist even on a Bluetooth-only
		/// link.
		/// </summary>
		public bool comsOpen()
		{
			return ((mantaPort.IsOpen ? 1 : 0) | usingBT) != 0;
		}
		/// <summary>
		/// While serial numbers are being set, each tick sends one queued segment. In any other
		/// state it runs once to add toAdd to the list.
		/// </summary>
		private void halfsecondTimerHandler(object sender, global::System.EventArgs e)
		{
			if (settingSNs)
			{
				if (!(commandsToExecute.IndexOf("|") == -1))
				{
					// The substring keeps the trailing '|', so the message shows the segment
					// followed by a pipe.
					My.MyProject.Forms.CustomMessageBox.Line1 = "Programming Scuba, " + commandsToExecute.Substring(0, checked(commandsToExecute.IndexOf("|") + 1));
					if (!My.MyProject.Forms.CustomMessageBox.Visible)
					{
						My.MyProject.Forms.CustomMessageBox.Show();
					}
					SendSerialData(commandsToExecute.Substring(0, commandsToExecute.IndexOf("|")));
					// Example: "A|B|C" sends A and leaves "B|C", then sends B and leaves "C". The
					// next tick takes the else branch with "C".
					commandsToExecute = commandsToExecute.Substring(checked(commandsToExecute.IndexOf("|") + 1));
				}
				else
				{
					My.MyProject.Forms.CustomMessageBox.Line1 = "Scuba is Restarting";
					// The last segment has no '|'. It is sent whole, the progress box and setup
					// form close, the queue is emptied and restartNextTime is set.
					SendSerialData(commandsToExecute);
					My.MyProject.Forms.CustomMessageBox.Hide();
					My.MyProject.Forms.NewMantaSetup.Close();
					commandsToExecute = "";
					restartNextTime = true;
				}
			}
			else
			{
				// Stopping the timer first makes this branch a one-shot deferred add.
				halfsecondTimer.Stop();
				AddToMainListViewItem(toAdd);
			}
		}
		private void keepAliveTimerHandler(object sender, global::System.EventArgs e)
		{
			int row;
			try
			{
				// When enableCTTimer is false, the timer stops for good until other code starts it
				// again.
				if (!enableCTTimer)
				{
					keepAliveTimer.Stop();
					return;
				}
				// In debug mode, gotResponseFromDebug is cleared each time, so at most one debug
				// command is sent per response received.
				if (commandsToExecute.StartsWith("easter"))
				{
					if (gotResponseFromDebug)
					{
						gotResponseFromDebug = false;
						if (My.MyProject.Forms.DebugScrolling.Visible)
						{
							SendSerialData("dv");
						}
						else if (debugStep == 1)
						{
							// This path stops the timer and returns early, which skips the
							// keep-alive send and the re-enable at the end.
							keepAliveTimer.Enabled = false;
							SendSerialData("scr");
							commandsToExecute = "";
							return;
						}
						else
						{
							debugStep = 0;
							SendSerialData("exit");
						}
					}
				}
				else if (clearScreenTimeout)
				{
					clearedScreenBefore = true;
					// While disconnected the timer polls every second. The recovery branch below
					// returns it to 5 seconds.
					keepAliveTimer.Interval = 1000;
					int lastRow = checked(ListView1.Items.Count - 1);
					// Starts at row 1, so the first list row keeps its values while the others are
					// blanked with "***".
					row = 1;
					while (row <= lastRow)
					{
						ListView1.Items[row].SubItems[1].Text = "***";
						ListView1.Items[row].SubItems[2].Text = "***";
						row = checked(row + 1);
					}
					if (mantaInitialized)
					{
						// A port that was initialized is closed and the connection is tested again
						// with true; otherwise TestMantaConnected(false) is called.
						mantaPort.Close();
						mantaInitialized = false;
						TestMantaConnected(true);
					}
					else
					{
						TestMantaConnected(false);
					}
					ToolStripProgressBar1.Visible = true;
					ToolStripProgressBar1.Value = 0;
					ToolStripStatusLabel1.Text = "Scuba Not Connected";
					ToolStripStatusLabel6.Text = " ";
					parametersChanged = true;
				}
				else if (!clearScreenTimeout && clearedScreenBefore && !receivingFiles && !fileFormShowing && !calibrationFormShowing)
				{
					clearedScreenBefore = false;
					keepAliveTimer.Interval = 5000;
					initTimeoutTimer.Enabled = true;
					parametersChanged = true;
				}
				// A keep-alive is sent only when nothing is queued. "GHJK" is written by
				// SendSerialData as a blank line.
				if (comsOpen() & commandsToExecute.Length == 0)
				{
					if (calibrationFormShowing)
					{
						SendSerialData("KEEPALIVE");
					}
					else
					{
						SendSerialData("GHJK");
					}
				}
				keepAliveTimer.Enabled = true;
				// The timeout is not armed while the calibration or file form is showing, so those
				// forms never trigger the screen clear.
				if (!calibrationFormShowing & !fileFormShowing)
				{
					clearScreenTimeout = true;
				}
			}
			catch (global::System.Exception ex)
			{
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
				// Any failure sets "nextport", so the next port search moves on to another port.
				currentPort = "nextport";
				global::System.Windows.Forms.MessageBox.Show(ex.Message);
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
			}
		}

		private void initTimeoutHandler(object sender, global::System.EventArgs e)
		{
			global::Microsoft.Win32.RegistryKey serialCommKey;
			global::Microsoft.Win32.RegistryKey localMachine;
			string portList;
			string valueName;
			string portName;
			bool portListed;
			string listedPort;
			try
			{
				localMachine = global::Microsoft.Win32.Registry.LocalMachine;
				// Each pass reads the port list again from the registry key where Windows lists
				// current serial devices.
				serialCommKey = localMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM\\", false);
				portList = "";
				Array.Clear(PortsString, 0, PortsString.Length);
				string[] valueNames = serialCommKey.GetValueNames();
				int valueIndex = 0;
				while (valueIndex < valueNames.Length)
				{
					valueName = valueNames[valueIndex];
					// Only values whose names contain "Serial" are used, and their data is joined
					// with commas. For example "COM3,COM4," becomes ["COM3","COM4"] after the trim
					// and split.
					if (!(valueName.IndexOf("Serial") == -1))
					{
						portList = Conversions.ToString(Operators.AddObject(portList, Operators.AddObject(serialCommKey.GetValue(valueName), ",")));
					}
					valueIndex = checked(valueIndex + 1);
				}
				serialCommKey.Close();
				if (portList.Length > 0)
				{
					portList = portList.Trim(new char[1] { ',' });
					PortsString = portList.Split(',');
					if (DebugCOM)
					{
						global::System.Windows.Forms.MessageBox.Show("Trying ports");
					}
					// A new SerialPort object replaces mantaPort on each pass that finds ports.
					mantaPort = new global::System.IO.Ports.SerialPort();
					// Moves to the port after currentPort: with [COM3,COM4,COM5] and COM4 current,
					// COM4 sets "nextport" and COM5 is chosen. After the last entry "nextport"
					// remains, and a port not in the list is left unchanged.
					if (!fromPortSelection)
					{
						string[] portsString = PortsString;
						int portIndex = 0;
						while (portIndex < portsString.Length)
						{
							portName = portsString[portIndex];
							if (Operators.CompareString(currentPort, portName, false) == 0)
							{
								currentPort = "nextport";
							}
							else if (Operators.CompareString(currentPort, "nextport", false) == 0)
							{
								currentPort = portName;
								break;
							}
							portIndex = checked(portIndex + 1);
						}
					}
					// Cleared so that later ticks advance through the list, unless the
					// UnauthorizedAccessException handler sets it again.
					fromPortSelection = false;
					// portOpenCount rises by one each time the search reaches this point with
					// "nextport". With the count at 5, the next wrap resets it and asks the user
					// whether to scan again.
					if (Operators.CompareString(currentPort, "nextport", false) == 0 & portOpenCount > 4)
					{
						portOpenCount = 0;
						initTimeoutTimer.Stop();
						My.MyProject.Forms.CustomMessageBox.Line1 = "Could not find Scuba,";
						My.MyProject.Forms.CustomMessageBox.Line2 = "try all ports again?";
						My.MyProject.Forms.CustomMessageBox.autoClose = false;
						if (My.MyProject.Forms.CustomMessageBox.ShowDialog() == global::System.Windows.Forms.DialogResult.OK)
						{
							errorNotShown = 0;
							initTimeoutTimer.Start();
							if (PortsString.Length > 0)
							{
								currentPort = PortsString[0];
							}
						}
						else
						{
							// Cancel returns with the timer already stopped, so the search ends
							// until something restarts initTimeoutTimer.
							return;
						}
					}
					else if (Operators.CompareString(currentPort, "nextport", false) == 0)
					{
						portOpenCount = checked(portOpenCount + 1);
						if (PortsString.Length > 0)
						{
							currentPort = PortsString[0];
						}
					}
					if (DebugCOM)
					{
						global::System.Windows.Forms.MessageBox.Show("Trying port " + currentPort);
					}
					// Only names containing "COM" are tried; any other value skips the opening
					// step.
					if (!(currentPort.IndexOf("COM") == -1))
					{
						try
						{
							portListed = false;
							string[] portsString = PortsString;
							int listedIndex = 0;
							while (listedIndex < portsString.Length)
							{
								listedPort = portsString[listedIndex];
								if (Operators.CompareString(currentPort, listedPort, false) == 0)
								{
									portListed = true;
								}
								listedIndex = checked(listedIndex + 1);
							}
							// A port that is no longer in the registry list is dropped, and the
							// next tick advances.
							if (!portListed)
							{
								fromPortSelection = false;
								currentPort = "nextport";
								return;
							}
							else
							{
								// Settings are 19200 baud, 8 data bits, no parity, 1 stop bit,
								// Windows-1252 text and a 2-second write timeout.
								mantaPort.PortName = currentPort;
								mantaPort.Encoding = global::System.Text.Encoding.GetEncoding("Windows-1252");
								mantaPort.BaudRate = 19200;
								mantaPort.DataBits = 8;
								mantaPort.Parity = global::System.IO.Ports.Parity.None;
								mantaPort.StopBits = global::System.IO.Ports.StopBits.One;
								mantaPort.WriteTimeout = 2000;
								if (!mantaPort.IsOpen)
								{
									mantaPort.Open();
								}
								if (DebugCOM)
								{
									global::System.Windows.Forms.MessageBox.Show("Opened port " + currentPort);
								}
							}
						}
						catch (global::System.UnauthorizedAccessException ex)
						{
							global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
							// The first access denial sets fromPortSelection so the next tick
							// retries the same port. A second denial is traced. Both return before
							// "ver" is sent.
							if (triedToOpenOnceAlready)
							{
								HandleError(ex.Message, ex, TRACEONLY);
							}
							else
							{
								triedToOpenOnceAlready = true;
								fromPortSelection = true;
							}
							global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
							return;
						}
						catch (global::System.ArgumentException ex)
						{
							global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
							// A bad name or a missing device moves the search to the next port.
							currentPort = "nextport";
							global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
						}
						catch (global::System.IO.FileNotFoundException ex)
						{
							global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
							currentPort = "nextport";
							global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
						}
						catch (global::System.IO.IOException ex)
						{
							global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
							// currentPort is kept after an IO error, so the next tick retries the
							// same port.
							global::System.Windows.Forms.MessageBox.Show("Cannot open " + currentPort + ", you may need to restart the Program.");
							global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
						}
						catch (global::System.Exception ex)
						{
							global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
							HandleError(ex.Message, ex, TRACEONLY);
							global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
						}
						// Repaints so that Main_Paint shows the new port state.
						Invalidate();
					}
				}
				if (comsOpen())
				{
					triedToOpenOnceAlready = false;
					// "ver" is queued and sent with the timeout armed, so comTimeoutHandler
					// resends it if no reply comes.
					commandsToExecute = "ver";
					if (enableCTTimer)
					{
						comTimeoutTimer.Start();
					}
					SendSerialData("ver");
					if (DebugCOM)
					{
						global::System.Windows.Forms.MessageBox.Show("Waiting for reply from " + currentPort);
					}
				}
				else
				{
					myListener.WriteLine("OpenSerialPort failed to open " + currentPort + ".");
				}
				if (mantaPort.IsOpen)
				{
					myListener.WriteLine("OpenSerialPort finished.");
				}
				else
				{
					// Shown whenever the port is not open after this pass, even when ports were
					// listed.
					ToolStripStatusLabel1.Text = "No COM Ports Found";
				}
			}
			catch (global::System.TimeoutException ex)
			{
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
				// Messages appear only while errorNotShown is below 2; the OK choice in the rescan
				// prompt sets it back to 0.
				if (errorNotShown < 2)
				{
					global::System.Windows.Forms.MessageBox.Show(currentPort + " did not respond");
				}
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
			}
			catch (global::System.Exception ex)
			{
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
				if (errorNotShown < 2)
				{
					global::System.Windows.Forms.MessageBox.Show(ex.Message);
				}
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
			}
		}
		public void SendSerialData(string data)
		{
			int chunkSize;
			string remainder;
			try
			{
				// All sends are dropped while programmingMode is set. It is turned on by the
				// program commands below.
				if (!programmingMode)
				{
					// Long text goes out in 512-character writes: 1200 characters become 512, 512
					// and 176.
					chunkSize = 512;
					if (data.Length == 0)
					{
						return;
					}
					do
					{
						if (data.Length == 0)
						{
							return;
						}
						if (!(data.IndexOf("snapshot") == -1))
						{
							break;
						}
						remainder = "";
						myListener.WriteLine("About to write.");
						if (data.Length > chunkSize)
						{
							remainder = data.Substring(chunkSize);
							data = data.Substring(0, chunkSize);
						}
						// Matching is by substring and the first match wins. With the calibration
						// form open, "ENTER", "OK", "Quit"/"Sort", "z" and "ontinuer" are replaced
						// by fixed replies. "GHJK" becomes a blank line.
						if (!Information.IsNothing(mantaPort) && comsOpen())
						{
							if (!(data.IndexOf("ENTER") == -1) & calibrationFormShowing)
							{
								rawWrite("");
							}
							else if (!(data.IndexOf("GHJK") == -1))
							{
								rawWrite("");
							}
							else if (!(data.IndexOf("OK") == -1) & calibrationFormShowing)
							{
								rawWrite("Y");
							}
							else if ((!(data.IndexOf("Quit") == -1) | !(data.IndexOf("Sort") == -1)) & calibrationFormShowing)
							{
								rawWrite("EXIT");
							}
							else if (!(data.IndexOf("rogram") == -1) | !(data.IndexOf("ROGRAM") == -1))
							{
								// Text containing "rogram" or "ROGRAM" switches to programmingMode
								// before writing, so every later SendSerialData call does nothing
								// until the flag is cleared.
								programmingMode = true;
								rawWrite("program");
							}
							else if (!(data.IndexOf("pgm_sensor") == -1) | !(data.IndexOf("PGM_SENSOR") == -1))
							{
								programmingMode = true;
								rawWrite("pgm_sensor");
							}
							else if (!(data.IndexOf("z") == -1) & calibrationFormShowing)
							{
								rawWrite("reset");
							}
							else if (!(data.IndexOf("ontinuer") == -1) & calibrationFormShowing)
							{
								rawWrite("continue");
							}
							else
							{
								rawWrite(data);
							}
							// The log records the text passed in, not the rewritten text that was
							// actually written.
							myListener.WriteLine("Wrote: " + data);
							if (enableCTTimer)
							{
								// Each write restarts the communication timeout, so
								// comTimeoutHandler fires only after a quiet period.
								comTimeoutTimer.Start();
							}
						}
						else
						{
							myListener.WriteLine("Cannot write: " + data + ".  No port open.");
						}
						data = remainder;
					}
					while (remainder.Length > 0);
				}
			}
			catch (global::System.TimeoutException ex)
			{
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
				// A write timeout, which can come from the 2-second WriteTimeout, is handled by
				// closing and reopening the port.
				if (mantaPort.IsOpen)
				{
					mantaPort.Close();
					mantaPort.Open();
				}
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
			}
			catch (global::System.Exception ex)
			{
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
				HandleError(Name, ex, TRACEONLY);
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
			}
		}
		public void rawWrite(string toWrite)
		{
			// CRLF is appended to every write. A non-zero usingBT sends the text through
			// DiscoveryForm, and otherwise it goes to the serial port.
			if (usingBT != 0)
			{
				My.MyProject.Forms.DiscoveryForm.btwrite(toWrite + "\r\n");
			}
			else
			{
				mantaPort.Write(toWrite + "\r\n");
			}
		}
		private void DataReceived(object sender, global::System.IO.Ports.SerialDataReceivedEventArgs e)
		{
			global::System.IAsyncResult asyncResult;
			string text;
			try
			{
				// Serial events arrive on a worker thread, so the update is marshalled to the UI
				// thread with BeginInvoke and this thread waits for it to finish. It is skipped
				// while the form is closing.
				if (!FormClosingBool)
				{
					asyncResult = ListView1.BeginInvoke(new myDelegate(updateTextBox), new object[0]);
					while (!asyncResult.IsCompleted)
					{
						global::System.Threading.Thread.Sleep(10);
					}
					text = Conversions.ToString(ListView1.EndInvoke(asyncResult));
				}
			}
			catch (global::System.Threading.ThreadAbortException ex)
			{
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
			}
			catch (global::System.Exception ex)
			{
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
				HandleError(Name, ex, LOGASEVENT);
				global::Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
			}
		}
		public void BluetoothConnected(bool useBT, string useName)
		{
			global::System.Collections.IEnumerator enumerator = null;
			My.MyProject.Forms.CustomMessageBox.ShowedError = false;
			enableCTTimer = true;
			btName = useName;
			global::System.Windows.Forms.ListViewItem listViewItem;
			// usingBT counts Bluetooth links: a connect adds one, and a disconnect subtracts one
			// only while it is above zero.
			bool flag = useBT;
			bool flag2;
			if (flag)
			{
				usingBT = checked(usingBT + 1);
			}
			else
			{
				flag = usingBT > 0;
				if (flag)
				{
					try
					{
						// On disconnect, list rows whose text equals btName are removed. btName
						// has already been set to useName, so rows are matched against the name
						// passed in.
						enumerator = ListView1.Items.GetEnumerator();
						while (enumerator.MoveNext())
						{
							listViewItem = (global::System.Windows.Forms.ListViewItem)enumerator.Current;
							flag2 = Operators.CompareString(listViewItem.Text, btName, false) == 0;
							if (flag2)
							{
								listViewItem.Remove();
							}
						}
					}
					finally
					{
						flag2 = enumerator is global::System.IDisposable;
						if (flag2)
						{
							(enumerator as global::System.IDisposable).Dispose();
						}
					}
					usingBT = checked(usingBT - 1);
				}
			}
			// Either way the device must initialize again, so the status bar returns to its
			// not-initialized text.
			mantaInitialized = false;
			flag2 = useBT;
			if (flag2)
			{
				// On connect, "ver" is written straight through DiscoveryForm. This skips
				// SendSerialData and its programmingMode check, and "ver" is also queued for the
				// timeout resend.
				My.MyProject.Forms.DiscoveryForm.btwrite("ver\r\n");
				commandsToExecute = "ver";
				ToolStripProgressBar1.Visible = true;
				ToolStripProgressBar1.Value = 0;
				Button2.Enabled = false;
			}
			else
			{
				ToolStripStatusLabel1.Text = "Scuba Not Connected";
				ToolStripStatusLabel6.Text = "";
				// On disconnect all three timers stop, so no keep-alive, resend or port search
				// runs until they are started again.
				comTimeoutTimer.Stop();
				initTimeoutTimer.Stop();
				keepAliveTimer.Stop();
				Button2.Enabled = true;
			}
		}
	}
}
