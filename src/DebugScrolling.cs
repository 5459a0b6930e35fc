/*
 * A form with no controls or handlers of its own, which MyForms can still create.
 */
using System.Windows.Forms;

namespace Manta2_Control_Software
{
	public class DebugScrolling : Form
	{
	}
}
