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
			if(Process.GetProcessesByName("DrasaNia").Length+countMonoCopies()>1)
			{
				System.Windows.Forms.MessageBox.Show("DrasaNia is already running");
				return;
			}

			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
			System.Windows.Forms.Application.Run(new DrasaNia.drasaNiaForm());
		}

		/// <summary>
		/// Mono names another copy started as "mono DrasaNia.exe" after the runtime, so those
		/// copies are found by their command line.
		/// </summary>
		static int countMonoCopies()
		{
			int count = 0;
			foreach(Process p in Process.GetProcesses())
			{
				try
				{
					if(p.ProcessName.StartsWith("mono") && Array.Exists(System.IO.File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0'), a => System.IO.Path.GetFileName(a) == "DrasaNia.exe"))
						count++;
				}
				catch(Exception)
				{
				}
			}
			return count;
		}
	}
}
