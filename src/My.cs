/*
 * Starts the program and keeps one instance of each form. Main calls StartStandIns before any form
 * exists, then runs the message loop on the Main form taken from MyProject.Forms. Other code
 * reaches every form through these properties rather than holding its own references.
 */
using System;
using System.Windows.Forms;

namespace Manta2_Control_Software
{
	internal static partial class Program
	{
		/// <summary>
		/// WinForms needs the UI thread in a single-threaded apartment.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			// This runs before the first form is built, so whatever it starts is in place when
			// Main loads.
			StartStandIns();
			Application.EnableVisualStyles();
			Application.Run(My.MyProject.Forms.Main);
		}

		/// <summary>Starts what stands in for the parts of the machine this program runs on that it lacks.</summary>
		static partial void StartStandIns();
	}
}

namespace Manta2_Control_Software.My
{
	internal static class MyProject
	{
		internal static readonly MyForms Forms = new MyForms();

		/// <summary>One instance of each form, made when first asked for and again after it was disposed.</summary>
		internal sealed class MyForms
		{
			private Main m_Main;
			private SetBP m_SetBP;
			private Graphs m_Graphs;
			private CommandPrompt m_CommandPrompt;
			private FileForm m_FileForm;
			private NewMantaSetup m_NewMantaSetup;
			private LoggingSetup m_LoggingSetup;
			private CustomMessageBox m_CustomMessageBox;
			private DebugScrolling m_DebugScrolling;
			private DiscoveryForm m_DiscoveryForm;

			/// <summary>
			/// The field is passed by ref so the new instance replaces it. A form closed modelessly
			/// is disposed, so the next access builds a fresh one with fresh state. A form that
			/// only hides, like DiscoveryForm, keeps its state.
			/// </summary>
			private static T Create<T>(ref T instance) where T : Form, new()
			{
				if (instance == null || instance.IsDisposed)
				{
					instance = new T();
				}
				return instance;
			}

			public Main Main => Create(ref m_Main);
			public SetBP SetBP => Create(ref m_SetBP);
			public Graphs Graphs => Create(ref m_Graphs);
			public CommandPrompt CommandPrompt => Create(ref m_CommandPrompt);
			public FileForm FileForm => Create(ref m_FileForm);
			public NewMantaSetup NewMantaSetup => Create(ref m_NewMantaSetup);
			public LoggingSetup LoggingSetup => Create(ref m_LoggingSetup);
			public CustomMessageBox CustomMessageBox => Create(ref m_CustomMessageBox);
			public DebugScrolling DebugScrolling => Create(ref m_DebugScrolling);
			public DiscoveryForm DiscoveryForm => Create(ref m_DiscoveryForm);
		}
	}
}
