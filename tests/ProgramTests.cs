using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DrasaNia;
using Microsoft.Win32;
using Xunit;

public class ProgramTests
{
	static Process mono(string exe, string arguments, string folder, StringBuilder output)
	{
		ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
		start.WorkingDirectory = folder;
		start.UseShellExecute = false;
		start.RedirectStandardOutput = true;
		Process process = Process.Start(start);
		// Lines arrive on another thread, so every reader and writer locks output.
		process.OutputDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
		process.BeginOutputReadLine();
		return process;
	}

	// Runs DrasaNia.exe from its output folder, as a user would, beside the stand-in servers.
	[Fact]
	public void theProgramMapsItsPortAndJoinsTheLobby()
	{
		string here = Path.GetDirectoryName(typeof(ProgramTests).Assembly.Location);
		// Same configuration subfolder, under DrasaNia/bin instead of tests/bin.
		string folder = here.Replace(Path.Combine("tests", "bin"), Path.Combine("DrasaNia", "bin"));
		drasaNiaXml settings = new drasaNiaXml();
		StringBuilder output = new StringBuilder();
		Process server = mono(Path.Combine(here, "StandInServer.exe"), "120", folder, new StringBuilder());
		Process program = null;
		// True only when no key exists, so the test never deletes a key it did not create.
		bool madeGameKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Westwood") == null;
		try
		{
			TcpClient player = new TcpClient();
			DateTime deadline = DateTime.Now.AddSeconds(60);
			// Retries every 200 ms; the Assert fails once the 60-second deadline passes.
			while (!player.Connected)
			{
				try
				{
					player.Connect(settings.DRASANIA_DATABASE_HOST, settings.DRASANIA_DATABASE_PORT);
				}
				catch (SocketException)
				{
					Assert.True(DateTime.Now < deadline, "the stand-in lobby never answered");
					Thread.Sleep(200);
				}
			}
			// The game's key without its install path, as an uninstall can leave it, must not stop the start.
			if (madeGameKey)
				Registry.LocalMachine.CreateSubKey("SOFTWARE\\Westwood\\Command & Conquer Windows 95 Edition").Close();
			program = mono(Path.Combine(folder, "DrasaNia.exe"), "", folder, output);
			Socket lobby = player.Client;
			lobby.Send(Encoding.ASCII.GetBytes("u@500:tester:secret:127.0.0.1:5001" + "8"));
			byte[] reply = new byte[1024];
			string players = "";
			// Shares the deadline with the connect wait.
			while (!players.Contains("@" + settings.DRASANIA_USER_NAME + ":") && DateTime.Now < deadline)
			{
				players = Encoding.ASCII.GetString(reply, 0, lobby.Receive(reply));
				Thread.Sleep(200);
				lobby.Send(Encoding.ASCII.GetBytes("8"));
			}
			Assert.Contains("@tester:127.0.0.1:5001", players);
			Assert.Contains("@" + settings.DRASANIA_USER_NAME + ":127.0.0.1:" + settings.DRASANIA_USER_PORT, players);
			player.Close();
			lock (output)
				Assert.Contains("UPnP port mapping added: " + settings.DRASANIA_USER_PORT + " UDP", output.ToString());
		}
		finally
		{
			if (madeGameKey)
				Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Westwood", false);
			if (program != null)
				program.Kill();
			server.Kill();
		}
	}
}
