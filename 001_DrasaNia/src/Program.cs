using System;
using System.Diagnostics;

namespace DrasaNia
{
	static class drasaNia
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// The count includes this process, so more than 1 means another copy is running.
			if(Process.GetProcessesByName("DrasaNia").Length>1)
			{
				System.Windows.Forms.MessageBox.Show("DrasaNia is already running");
				return;
			}

			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
			System.Windows.Forms.Application.Run(new DrasaNia.drasaNiaForm());
		}
	}
}
