// Stand-in for the three servers drasaNia.xml names, which are outside the project: the update host
// (serves the files of update/), the page that tells a caller its external address, and the lobby
// server (the database host and port). Run it in the folder that holds drasaNia.xml, which gives
// their addresses, read through the program's own drasaNiaXml; it ends by itself after the seconds
// given as its argument, if any.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInServer
{
	static class standInServer
	{
		static string myExternalIpPage;
		// name -> "ip:port" of every registered player
		static Dictionary<string, string> myPlayers = new Dictionary<string, string>();

		static void Main(string[] args)
		{
			DrasaNia.drasaNiaXml settings = new DrasaNia.drasaNiaXml();
			string updateHost = settings.DRASANIA_USER_UPDATECLIENTHOST;
			myExternalIpPage = settings.DRASANIA_USER_EXTERNALIP;
			HttpListener http = new HttpListener();
			http.Prefixes.Add(updateHost);
			http.Prefixes.Add(myExternalIpPage);
			http.Start();
			TcpListener lobby = new TcpListener(IPAddress.Parse(settings.DRASANIA_DATABASE_HOST), settings.DRASANIA_DATABASE_PORT);
			lobby.Start();
			Console.WriteLine("Stand-in servers: updates " + updateHost + ", external address " + myExternalIpPage + ", lobby " + lobby.LocalEndpoint);

			background(() => { while (true) answerPage(http.GetContext()); });
			background(() =>
			{
				while (true)
				{
					Socket player = lobby.AcceptSocket();
					background(() => servePlayer(player));
				}
			});
			Thread.Sleep(args.Length > 0 ? int.Parse(args[0]) * 1000 : Timeout.Infinite);
		}

		static void background(ThreadStart run)
		{
			Thread thread = new Thread(run);
			thread.IsBackground = true;
			thread.Start();
		}

		static void answerPage(HttpListenerContext context)
		{
			byte[] body;
			if (context.Request.Url.ToString().StartsWith(myExternalIpPage))
			{
				body = Encoding.ASCII.GetBytes(context.Request.RemoteEndPoint.Address + "\n");
			}
			else
			{
				string file = Path.Combine("update", context.Request.Url.AbsolutePath.TrimStart('/'));
				if (!File.Exists(file))
				{
					context.Response.StatusCode = 404;
					context.Response.Close();
					return;
				}
				body = File.ReadAllBytes(file);
			}
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		/// <summary>
		/// A registration "u@rate:name:password:ip:port" adds or renews the player; each poll "8" is
		/// answered in one send with "@name:ip:port" for every player; the player is dropped when
		/// its connection closes.
		/// </summary>
		static void servePlayer(Socket socket)
		{
			string name = null;
			byte[] buffer = new byte[1024];
			try
			{
				int read;
				while ((read = socket.Receive(buffer)) > 0)
				{
					string text = Encoding.ASCII.GetString(buffer, 0, read);
					// The client sends its registration and its first poll back to back and then waits
					// for the reply, so once it is quiet the last '8' is that poll, whatever digit the
					// port ends in.
					while (socket.Poll(200000, SelectMode.SelectRead) && socket.Available > 0)
					{
						read = socket.Receive(buffer);
						text += Encoding.ASCII.GetString(buffer, 0, read);
					}
					if (text.StartsWith("u@"))
					{
						bool polled = text.EndsWith("8");
						string[] fields = text.Substring(2, text.Length - (polled ? 3 : 2)).Split(':');
						name = fields[1];
						string address = fields[3] + ":" + fields[4];
						lock (myPlayers)
							myPlayers[name] = address;
						Console.WriteLine("Lobby: " + name + " registered at " + address);
						sendPortCheck(fields[3], int.Parse(fields[4]));
						if (!polled)
							continue;
					}
					StringBuilder list = new StringBuilder();
					lock (myPlayers)
					{
						foreach (KeyValuePair<string, string> player in myPlayers)
							list.Append("@" + player.Key + ":" + player.Value);
					}
					socket.Send(Encoding.ASCII.GetBytes(list.ToString()));
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Lobby: " + e.Message);
			}
			socket.Close();
			if (name != null)
			{
				lock (myPlayers)
					myPlayers.Remove(name);
				Console.WriteLine("Lobby: " + name + " left");
			}
		}

		// The datagram that tells the client its port is forwarded: "uuuu" then byte 1.
		static void sendPortCheck(string ip, int port)
		{
			using (UdpClient udp = new UdpClient())
				udp.Send(new byte[] { (byte)'u', (byte)'u', (byte)'u', (byte)'u', 1 }, 5, ip, port);
		}
	}
}
