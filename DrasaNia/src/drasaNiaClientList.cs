using System;
using System.Collections;
using System.Text;

namespace DrasaNia
{
	
	public class drasaNiaClientList : ArrayList
	{
	    public drasaNiaClientList() : base()
	    {
	    }
		
		// called when we get the list of clients from the server
		public void fillList (byte[] buffer)
		{
			// The list is rebuilt from scratch on every update, so clients missing from the new
			// buffer disappear.
			Clear();
			string bufferAsString = Encoding.ASCII.GetString(buffer);

			string[] clients = bufferAsString.Split('@');
			// Text before the first '@' is discarded; an empty buffer gives one piece and so an
			// empty list.
			string[] clients2 = new String[clients.Length-1];
			Array.Copy (clients, 1, clients2, 0, clients.Length-1);
			foreach ( string c in clients2 )
			{
				string[] c2 = c.Split(':'); // 0=name, 1=ip, 2=port
				// Entries with fewer than three ':' fields are skipped; extra fields are ignored.
				if (c2.Length < 3)
					continue;
				// add a new client from the list sent to us by the server
				drasaNiaClient newClient;
				try
				{
					newClient = new drasaNiaClient(c2[0], c2[1], c2[2]);
				}
				catch (FormatException)
				{
					// A bad entry is skipped without aborting the rest of the list.
					continue;
				}
				catch (OverflowException)
				{
					continue;
				}
				catch (ArgumentException)
				{
					continue;
				}
				Add(newClient);		
			}
		}
	}
}
