/*
 * Integration tests that drive the application against a separate sonde process started for each
 * test. Ui queues all form work onto one background STA thread and blocks until it ends,
 * rethrowing any failure. Until pumps that thread's messages while polling. Answer fills in
 * dialogs that open later, modal ones included. Each line the sonde process prints is recorded
 * without its first two characters, and Received reads these back. Signal pauses and resumes the
 * process to make the sonde go silent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Manta2_Control_Software;
using Manta2_Control_Software.My;
using Xunit;

/// <summary>Each test runs the main form on one UI thread against a new sonde stand-in (stubs/sonde.py).</summary>
public class SondeTests : IDisposable
{
	/// <summary>
	/// The queue is shared by all tests and drained by a single thread, so every form is built and
	/// used on that one thread, as WinForms controls and the MyForms cache require.
	/// </summary>
	static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
	readonly Process sonde;
	readonly List<string> received = new List<string>();
	Main main;

	static SondeTests()
	{
		// A background thread lets the test process exit while the loop still waits for work.
		Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		// StartStandIns is private, so it is called by reflection, once per process, before any
		// test.
		typeof(Main).Assembly.GetType("Manta2_Control_Software.Program").GetMethod("StartStandIns", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
	}

	public SondeTests()
	{
		// The script path comes from SONDE_STANDIN and is quoted so a path with spaces stays one
		// argument.
		sonde = Process.Start(new ProcessStartInfo("python3", "\"" + Environment.GetEnvironmentVariable("SONDE_STANDIN") + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
		ManualResetEventSlim ready = new ManualResetEventSlim();
		// Output arrives on a pool thread, so received is locked; e.Data is null when the stream
		// ends.
		sonde.OutputDataReceived += (s, e) => { if (e.Data == "ready") ready.Set(); else if (e.Data != null) lock (received) received.Add(e.Data.Substring(2)); };
		sonde.BeginOutputReadLine();
		Assert.True(ready.Wait(10000), "the sonde stand-in did not start");
	}

	public void Dispose()
	{
		if (main != null) Ui(main.Close);
		// The process is waited on so the next test never starts while this one's process still
		// runs.
		sonde.Kill();
		sonde.WaitForExit();
	}

	static void Ui(Action body)
	{
		ExceptionDispatchInfo error = null;
		ManualResetEventSlim done = new ManualResetEventSlim();
		// done is set even after an exception, so Wait never hangs; Capture keeps the original
		// stack trace when rethrown.
		work.Add(() => { try { body(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } done.Set(); });
		done.Wait();
		error?.Throw();
	}

	/// <summary>
	/// Until is called from inside Ui bodies, so DoEvents pumps the UI thread. Without it Main's
	/// timers and serial callbacks would never run while a test waits.
	/// </summary>
	static void Until(Func<bool> condition, int seconds = 15)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition())
		{
			Assert.True(DateTime.Now < end, "timed out");
			Application.DoEvents();
			Thread.Sleep(10);
		}
	}

	/// <summary>Acts on the first visible form that fits, once it is shown (a modal dialog included).</summary>
	static void Answer(Func<Form, bool> fits, Action<Form> act)
	{
		// A message-based timer still ticks inside a modal dialog's own loop. It disposes itself
		// on the first match, so act runs once.
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
		timer.Tick += (s, e) =>
		{
			Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && fits(f));
			if (form != null) { timer.Dispose(); act(form); }
		};
		timer.Start();
	}

	/// <summary>
	/// This returns a copy taken under the lock, safe to enumerate while output keeps arriving.
	/// </summary>
	string[] Received() { lock (received) return received.ToArray(); }

	/// <summary>
	/// The kill command is run with "-STOP" or "-CONT", which freezes or resumes the process
	/// without ending it.
	/// </summary>
	void Signal(string signal) => Process.Start("kill", signal + " " + sonde.Id).WaitForExit();

	/// <summary>
	/// Invokes a private handler by name with a null sender, as if its timer had ticked.
	/// </summary>
	static void Call(Main form, string handler) => typeof(Main).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });

	Main Connect()
	{
		main = MyProject.Forms.Main;
		main.Show();
		// Item 0 is the port row, so more than one row means at least one reading has arrived.
		Until(() => main.mantaInitialized && main.ListView1.Items.Count > 1);
		return main;
	}

	[Fact]
	public void Start_LoadsShippedSettingsAndStartsPortSearch() => Ui(() =>
	{
		main = MyProject.Forms.Main;
		main.Show();
		Assert.Equal("2.2.", main.ProdVer);
		Assert.Equal("COM3", main.savedSettings.Port);
		Assert.Equal(2, main.savedSettings.ScrollInterval);
		Assert.Equal("snapshots.csv", main.savedSettings.SnapshotFileLocation);
		Assert.Equal("COM3", main.currentPort);
		Assert.True(main.initTimeoutTimer.Enabled);
		// This runs right after Show, before any reply, so these are the shipped settings and the
		// start of the port search.
		Assert.Equal("", MyProject.Forms.NewMantaSetup.fieldValues[34]);
		Assert.False(main.Restart2.Visible);
	});

	[Fact]
	public void Connect_ShowsUpdatingReadingsAndStatus() => Ui(() =>
	{
		Connect();
		Assert.Equal("COM3", main.ListView1.Items[0].Text);
		Assert.Equal(new[] { "Temp", "pH", "SpCond", "DO", "Depth" }, main.ListView1.Items.Cast<ListViewItem>().Skip(1).Select(i => i.Text));
		// The status text is split across labels: label 1 holds "Connected on " and label 6 the
		// port.
		Until(() => main.ToolStripStatusLabel1.Text == "Connected on ");
		Assert.Equal("COM3", main.ToolStripStatusLabel6.Text);
		Assert.Equal("| Scuba Logging is ON", main.ToolStripStatusLabel3.Text);
		Assert.Equal("| Log Interval: 2 hr 15 min", main.ToolStripStatusLabel4.Text);
		Assert.Equal("| Log File: LOG003.CSV", main.ToolStripStatusLabel5.Text);
		Assert.True(main.comsOpen());
		string time = main.ListView1.Items[0].SubItems[2].Text;
		Until(() => main.ListView1.Items[0].SubItems[2].Text != time);
	});

	[Fact]
	public void PortSearch_DropsUnlistedPortAndWrapsCountingPasses() => Ui(() =>
	{
		Connect();
		// An unlisted port moves to "nextport"; the next tick wraps to COM3 without counting a
		// pass, and the one after reopens COM3 and counts one.
		main.currentPort = "COM9";
		main.fromPortSelection = true;
		Call(main, "initTimeoutHandler");
		Assert.Equal("nextport", main.currentPort);
		int passes = main.portOpenCount;
		Call(main, "initTimeoutHandler");
		Assert.Equal("COM3", main.currentPort);
		Assert.Equal(passes, main.portOpenCount);
		System.IO.Ports.SerialPort before = main.mantaPort;
		Call(main, "initTimeoutHandler");
		Assert.False(before.IsOpen);
		Assert.Equal("COM3", main.currentPort);
		Assert.Equal(passes + 1, main.portOpenCount);
		Assert.True(main.mantaPort.IsOpen);
	});

	[Fact]
	public void PortSearch_AsksToTryAgainAfterFivePassesWithNoReply() => Ui(() =>
	{
		// Paused before Show, the sonde never replies. Cancel on the "try again?" box must stop
		// the search timer, and the 20 s limit covers five passes of 1 s ticks.
		Signal("-STOP");
		string asked = null;
		Answer(f => f is CustomMessageBox, f => { asked = ((CustomMessageBox)f).Line1 + " " + ((CustomMessageBox)f).Line2; f.DialogResult = DialogResult.Cancel; });
		main = MyProject.Forms.Main;
		main.Show();
		Until(() => asked != null, 20);
		Assert.Equal("Could not find Scuba, try all ports again?", asked);
		Until(() => !main.initTimeoutTimer.Enabled);
		Signal("-CONT");
	});

	[Fact]
	public void Watchdog_MasksReadingsWhenSilentAndRecovers() => Ui(() =>
	{
		Connect();
		// While silent, readings show "***" and the keep-alive interval drops to 1000 ms. After
		// resuming, it returns to 5000 ms.
		Signal("-STOP");
		Until(() => main.ListView1.Items[1].SubItems[1].Text == "***" && main.ToolStripStatusLabel1.Text == "Scuba Not Connected", 20);
		Assert.False(main.mantaInitialized);
		Assert.Equal(1000, main.keepAliveTimer.Interval);
		Signal("-CONT");
		Until(() => main.mantaInitialized && main.keepAliveTimer.Interval == 5000 && !main.initTimeoutTimer.Enabled, 20);
	});

	[Fact]
	public void Queue_ResendsHeadAdvancesOnReplyAndWritesInChunks() => Ui(() =>
	{
		Connect();
		// '|' separates queued commands. One tick sends the head, and "wipe" must be received just
		// before "wconfig".
		main.commandsToExecute = "wipe|wconfig";
		Call(main, "comTimeoutHandler");
		Until(() => Received().Contains("wconfig") && main.commandsToExecute == "");
		Assert.Equal("wipe", Received()[Array.IndexOf(Received(), "wconfig") - 1]);
		// 1100 characters arrive as writes of 512, 512 and 76.
		main.SendSerialData(new string('a', 1100));
		Until(() => Received().Count(c => c.StartsWith("a")) == 3);
		Assert.Equal(new[] { 512, 512, 76 }, Received().Where(c => c.StartsWith("a")).Select(c => c.Length));
		Signal("-STOP");
		// While the sonde is paused, a large write must leave the same port open.
		main.SendSerialData(new string('b', 200000));
		Assert.Equal("COM3", main.mantaPort.PortName);
		Assert.True(main.mantaPort.IsOpen);
		Signal("-CONT");
	});

	[Fact]
	public void SetBP_SendsBPThenSavesAndResumesScrolling_CancelOnlyResumes() => Ui(() =>
	{
		Connect();
		Answer(f => f is SetBP, f => { ((SetBP)f).BPTextBox.Text = "755"; f.DialogResult = DialogResult.OK; });
		main.SetBPToolStripMenuItem.PerformClick();
		// Reversed, so newest first: "BP 755" is followed by "wconfig" and then scrolling resumes.
		// Cancel only toggles scrolling, and "BP 755" appears once in all.
		Until(() => Received().Reverse().Take(3).SequenceEqual(new[] { "scroll -on -t 2", "wconfig", "BP 755" }));
		Answer(f => f is SetBP, f => f.DialogResult = DialogResult.Cancel);
		main.SetBPToolStripMenuItem.PerformClick();
		Until(() => Received().Reverse().Take(2).SequenceEqual(new[] { "scroll -on -t 2", "scroll -off" }));
		Assert.Single(Received(), "BP 755");
	});

	[Fact]
	public void CommandPrompt_ShowsRepliesWithScrollingOff() => Ui(() =>
	{
		Connect();
		string output = null;
		// This runs in a timer tick while the prompt is open; the nested Until pumps messages so
		// replies reach OutputTextBox.
		Answer(f => f is CommandPrompt, f =>
		{
			CommandPrompt prompt = (CommandPrompt)f;
			foreach (string command in new[] { "ver", "BP 760" })
			{
				prompt.CommandTextBox.Text = command;
				prompt.SendButton.PerformClick();
				Until(() => prompt.OutputTextBox.Text.Contains(command + ": "));
			}
			output = prompt.OutputTextBox.Text;
			f.Close();
		});
		main.CommandPromptToolStripMenuItem.PerformClick();
		// These checks rely on the click returning only after the prompt has closed.
		Assert.Contains("ver: sonde stand-in 2.2", output);
		Assert.Contains("BP 760: barometric pressure 760 mmHg", output);
		Assert.DoesNotContain("scroll -on", output);
		Until(() => Received().Last() == "scroll -on -t 2");
		Assert.False(main.commandPromptShowing);
	});

	[Fact]
	public void RunWiper_SendsWipe() => Ui(() =>
	{
		Connect().RunWiper.PerformClick();
		Until(() => Received().Contains("wipe"));
	});

	[Fact]
	public void Snapshot_AppendsNextReadingWithOrWithoutNote() => Ui(() =>
	{
		Connect();
		string file = Path.GetTempFileName();
		main.savedSettings.SnapshotFileLocation = file;
		// The note dialog is found by its title; its first TextBox gets the note and AcceptButton
		// confirms.
		Answer(f => f.Text == "Snapshot", f => { f.Controls.OfType<TextBox>().First().Text = "at the dock"; f.AcceptButton.PerformClick(); });
		main.TakeaSnapshot.PerformClick();
		Until(() => File.ReadAllText(file).Length > 0);
		main.TakeaSnapshotWithout.PerformClick();
		Until(() => File.ReadAllLines(file).Length == 2);
		string[] lines = File.ReadAllLines(file);
		Assert.StartsWith("DATA,", lines[0]);
		Assert.EndsWith(",m,at the dock", lines[0]);
		Assert.EndsWith(",m", lines[1]);
		main.savedSettings.SnapshotFileLocation = "";
		main.TakeaSnapshot.PerformClick();
		// With no snapshot file set, no "snapshot" command is queued.
		Assert.NotEqual("snapshot", main.commandsToExecute);
	});

	[Fact]
	public void Graphing_ShowsGraphOfReadings() => Ui(() =>
	{
		Connect();
		// Graph readings are static, so after an earlier test in the same process this may hold at
		// once.
		Until(() => MyProject.Forms.Graphs.IsGraphInitialized);
		main.GraphingToolStripMenuItem.PerformClick();
		Assert.True(MyProject.Forms.Graphs.Visible);
		MyProject.Forms.Graphs.Close();
	});

	[Fact]
	public void ExportAllFiles_CopiesSondeMemoryByteForByte() => Ui(() =>
	{
		Connect();
		string[] names = Directory.GetFiles("SondeMemory").Select(Path.GetFileName).ToArray();
		// Local copies are deleted first, so stale files cannot pass the byte comparison.
		foreach (string name in names) File.Delete(name);
		main.ExportAllFiles.PerformClick();
		Assert.Equal(3, names.Length);
		foreach (string name in names) Assert.Equal(File.ReadAllBytes(Path.Combine("SondeMemory", name)), File.ReadAllBytes(name));
		Assert.False(main.receivingFiles);
		string time = main.ListView1.Items[0].SubItems[2].Text;
		Until(() => main.ListView1.Items[0].SubItems[2].Text != time);
	});

	[Fact]
	public void SondeSetup_ProgramsValuesThenRestartsAndLinkReturns() => Ui(() =>
	{
		Connect();
		main.SondeSetupToolStripMenuItem.PerformClick();
		NewMantaSetup setup = MyProject.Forms.NewMantaSetup;
		// Only changed fields are sent, as "sn INDEX VALUE" followed by "restart". A second
		// Program with no edits sends "restart" but no new "sn" lines.
		setup.FieldTextBoxes[1].Text = "A100";
		setup.FieldTextBoxes[7].Text = "B7";
		setup.ProgramButton.PerformClick();
		Until(() => setup.IsDisposed);
		Assert.Equal(new[] { "sn 1 A100", "sn 7 B7", "restart" }, Received().Where(c => c.StartsWith("sn") || c == "restart"));
		Assert.True(main.restartNextTime);
		Assert.False(main.settingSNs);
		int vers = Received().Count(c => c == "ver");
		// Up to 30 s covers the sonde restarting, a new "ver" and live readings returning.
		Until(() => Received().Count(c => c == "ver") > vers && main.mantaInitialized && main.ListView1.Items[1].SubItems[1].Text != "***", 30);
		main.SondeSetupToolStripMenuItem.PerformClick();
		MyProject.Forms.NewMantaSetup.ProgramButton.PerformClick();
		Until(() => Received().Count(c => c == "restart") == 2);
		Assert.Equal(2, Received().Count(c => c.StartsWith("sn")));
	});

	[Fact]
	public void Bluetooth_ConnectsCarriesReadingsAndDisconnects() => Ui(() =>
	{
		Connect().Button2.PerformClick();
		DiscoveryForm discovery = MyProject.Forms.DiscoveryForm;
		// COM5 must be listed from the registry for the selection to take.
		discovery.ListBox1.SelectedItem = "COM5";
		discovery.ConnectButton.PerformClick();
		Assert.False(main.Button2.Enabled);
		Until(() => main.mantaInitialized && main.ListView1.Items[0].Text == "COM5" && main.ToolStripStatusLabel6.Text == "COM5");
		Assert.True(main.comsOpen());
		// Disconnect removes the COM5 row, shows "Scuba Not Connected" and enables the Bluetooth
		// button again.
		discovery.DisconnectButton.PerformClick();
		Assert.DoesNotContain(main.ListView1.Items.Cast<ListViewItem>(), i => i.Text == "COM5");
		Assert.Equal("Scuba Not Connected", main.ToolStripStatusLabel1.Text);
		Assert.True(main.Button2.Enabled);
		Assert.False(main.comsOpen());
	});
}
