/*
 * Exports the sonde's files as a small state machine fed by Main. When the form is shown with
 * exportAll set, it sets Main.receivingFiles and sends "dir". Main then passes what arrives to
 * Receive, which parses the listing, asks for each file in turn through NextFile and writes each
 * body into the working folder. After the last file NextFile closes the form, and FormClosed
 * resets everything so the next export starts clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Manta2_Control_Software
{
	/// <summary>
	/// With exportAll, copies every file in the sonde's memory to the working folder: "dir" lists them, and
	/// "type NAME" answers "type NAME: SIZE" and then the file's SIZE bytes.
	/// </summary>
	public class FileForm : Form
	{
		public bool exportAll;
		internal Label StatusLabel = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
		/// <summary>
		/// These are the file names still to be requested, in listing order.
		/// </summary>
		private readonly Queue<string> files = new Queue<string>();
		/// <summary>
		/// Text not yet consumed, kept because a reply can arrive split across several Receive
		/// calls.
		/// </summary>
		private string received = "";
		private string current = "";
		/// <summary>
		/// -1 while reading header lines; otherwise the number of body characters still expected
		/// for the current file.
		/// </summary>
		private int remaining = -1;

		public FileForm()
		{
			Text = "Files";
			ClientSize = new System.Drawing.Size(360, 80);
			Controls.Add(StatusLabel);
			Shown += FileForm_Shown;
			FormClosed += FileForm_FormClosed;
		}

		private void FileForm_Shown(object sender, EventArgs e)
		{
			if (exportAll)
			{
				StatusLabel.Text = "Asking the sonde for its files";
				My.MyProject.Forms.Main.receivingFiles = true;
				My.MyProject.Forms.Main.SendSerialData("dir");
			}
		}

		/// <summary>Takes what the sonde sent while Main.receivingFiles is set.</summary>
		internal void Receive(string text)
		{
			received += text;
			while (true)
			{
				if (remaining >= 0)
				{
					// For example, after "type A.CSV: 5" the body "ab" then "cde" first returns
					// with 2 < 5, then writes "abcde" and keeps anything after it for the next
					// line.
					if (received.Length < remaining)
					{
						return;
					}
					File.WriteAllText(current, received.Substring(0, remaining), Encoding.GetEncoding("Windows-1252"));
					received = received.Substring(remaining);
					remaining = -1;
					NextFile();
					continue;
				}
				int end = received.IndexOf('\n');
				if (end == -1)
				{
					return;
				}
				// Lines end at '\n' with a trailing '\r' trimmed, so both CRLF and LF replies
				// parse.
				string line = received.Substring(0, end).TrimEnd('\r');
				received = received.Substring(end + 1);
				if (line.StartsWith("dir:"))
				{
					// "dir: A.CSV  B.CSV" queues A.CSV and B.CSV, and the doubled space yields no
					// empty name.
					foreach (string name in line.Substring(4).Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
					{
						files.Enqueue(name);
					}
					NextFile();
				}
				else if (current.Length > 0 && line.StartsWith("type " + current + ":"))
				{
					// Only the header for the file just requested counts, and other lines are
					// dropped. The offset skips "type " (5), the name and ":" (1). For "type
					// A.CSV: 12" it skips 11 characters, leaving " 12", which int.Parse accepts.
					remaining = int.Parse(line.Substring(current.Length + 6));
				}
			}
		}

		private void NextFile()
		{
			// An empty listing closes the form at once.
			if (files.Count == 0)
			{
				Close();
				return;
			}
			current = files.Dequeue();
			StatusLabel.Text = "Copying " + current;
			My.MyProject.Forms.Main.SendSerialData("type " + current);
		}

		private void FileForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			My.MyProject.Forms.Main.receivingFiles = false;
			exportAll = false;
			files.Clear();
			received = "";
			current = "";
			remaining = -1;
		}
	}
}
