using System.Windows.Forms;

namespace Manta2_Control_Software
{
	/// <summary>The sonde's logging setup; LogIntervalIsSeconds holds whether its log interval is in seconds.</summary>
	public class LoggingSetup : Form
	{
		public bool LogIntervalIsSeconds;
	}
}
