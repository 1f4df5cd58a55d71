using System.Net;

namespace DrasaNia
{
	public struct drasaNiaClient
	{
		public string myName;
		public IPAddress myIPAddress;
		public int myIPint;
		public ushort myPort;
		public IPEndPoint myIPEndPoint;
		public EndPoint myEndPoint;
		
		public drasaNiaClient(string name, string ip, string port)
		{
			myName = name;
			// IPAddress.Parse and ushort.Parse throw FormatException or OverflowException on bad
			// input, which is why ClientList catches both.
			myIPAddress = IPAddress.Parse(ip);
			myIPint = methods.dotToIntIP(ip);
			// A port takes 0 to 65535; a negative one or one above cannot pass ushort.Parse.
			myPort = ushort.Parse(port);
			myIPEndPoint = new IPEndPoint(myIPAddress, myPort);
			// Holds the same object as myIPEndPoint.
			myEndPoint = myIPEndPoint;
		}
	}
}
