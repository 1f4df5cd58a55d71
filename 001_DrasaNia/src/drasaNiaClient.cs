using System.Net;

namespace DrasaNia
{
	public struct drasaNiaClient
	{
		public string myName;
		public IPAddress myIPAddress;
		public int myIPint;
		public short myPort;
		public IPEndPoint myIPEndPoint;
		public EndPoint myEndPoint;
		
		public drasaNiaClient(string name, string ip, string port)
		{
			myName = name;
			// IPAddress.Parse and short.Parse throw FormatException or OverflowException on bad
			// input, which is why ClientList catches both.
			myIPAddress = IPAddress.Parse(ip);
			myIPint = methods.dotToIntIP(ip);
			myPort = short.Parse(port);
			// A port above 32767 cannot pass short.Parse, and a negative one makes IPEndPoint
			// throw ArgumentOutOfRangeException.
			myIPEndPoint = new IPEndPoint(myIPAddress, myPort);
			// Holds the same object as myIPEndPoint.
			myEndPoint = myIPEndPoint;
		}
	}
}
