/*
 * Loads the saved settings from SondeControl.settings in the running assembly's folder into three
 * public fields.
 */
using System.IO;

namespace Manta2_Control_Software
{
	/// <summary>The saved settings: a file of "Name=value" lines beside the program.</summary>
	internal class SondeSettings
	{
		public string Port = "";
		public ushort ScrollInterval = 1;
		public string SnapshotFileLocation = "";

		public void LoadSettings()
		{
			string file = Path.Combine(Path.GetDirectoryName(typeof(SondeSettings).Assembly.Location), "SondeControl.settings");
			foreach (string line in File.ReadAllLines(file))
			{
				// The line is split at the first '=' only, so a value may itself contain '='.
				// Unknown names are ignored, and a later line for the same name overrides an
				// earlier one.
				string[] pair = line.Split(new char[1] { '=' }, 2);
				switch (pair[0].Trim())
				{
					case "Port":
						Port = pair[1].Trim();
						break;
					case "ScrollInterval":
						// ushort.Parse allows surrounding spaces, so no Trim is needed; a value
						// outside 0..65535 throws.
						ScrollInterval = ushort.Parse(pair[1]);
						break;
					case "SnapshotFileLocation":
						SnapshotFileLocation = pair[1].Trim();
						break;
				}
			}
		}
	}
}
