using System;
using System.Collections;
using System.Timers;
using System.Threading;
using System.Windows.Forms;

namespace DrasaNia
{
	public class drasaNiaServerList : ArrayList
	{
		/// <summary>
		/// Static, so each new list overwrites the reference to the thread started by the previous
		/// one.
		/// </summary>
		public static Thread myServerBouncer;
		public drasaNiaServerList() : base()
		{
			myServerBouncer = new Thread(new ThreadStart(run));
			myServerBouncer.Start();

		}
		
		public void run ()
		{
			try
			{
				// Checks once a second, so a server is dropped about one to two seconds after its
				// count goes below zero.
				while (true)
				{
					// Walks a snapshot so Remove does not invalidate the enumeration; the lock keeps out
					// the adds and removes of the receiving thread.
					lock(SyncRoot)
					foreach(drasaNiaServer server in ToArray())
					{
						// no keepalives left, stop its countdown and drop the server
						if(server.myKeepAliveCurrent<0)
						{
							server.stop();
							Remove(server);
						}
					}
					System.Threading.Thread.Sleep(1000);
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		public bool addServer(string serverName)
	    {
	    	try
	    	{
	    		// Names are unique: a second add of the same name returns false without starting
	    		// another timer.
	    		lock(SyncRoot)
	    		{
	    		foreach(drasaNiaServer s in ToArray())
	    		{
	    			if(s.myName.Equals(serverName))
	    				return false;
	    		}
	    		drasaNiaServer cs = new drasaNiaServer(serverName);
	    		// The countdown starts before the server is visible in the list.
	    		cs.start();
	    		Add(cs);
	    		}
	    		return true;
	    	}
	    	catch(Exception)
	    	{
	    		return false;
	    	}
			
		}

		public void removeServer(string serverName)
		{
			try
			{
				lock(SyncRoot)
				foreach(drasaNiaServer s in ToArray())
	    		{
	    			if(s.myName.Equals(serverName))
	    			{
	    				// The timer is disposed before removal so it stops counting down.
	    				s.stop();
	    				Remove(s);
	    			}
	    		}
			}
			catch(Exception)
			{
				return;
			}	    	
		}
		
		public drasaNiaServer getServer(string serverName)
		{
			lock(SyncRoot)
	    	foreach(drasaNiaServer s in ToArray())
	    	{
				if(s.myName.Equals(serverName))
					return s;
			}
			return null;
		}
		
	    public bool serverExists(string serverName)
	    {
			lock(SyncRoot)
		    foreach(drasaNiaServer s in ToArray())
    		{
				if(s.myName.Equals(serverName))
					return true;
			}
			return false;
	    }
	}
	

	public class drasaNiaServer
	{
		public string myName;
		public int myKeepAliveCurrent;
		public int myKeepAliveDefault;
		public System.Timers.Timer myKeepAliveTimer;
		public bool myAskedToJoin;

		public drasaNiaServer(string name)
		{
			myName = name;
			// Integer division: 5000 ms gives 5*5 = 25 seconds, 1500 ms gives 1*5 = 5; the clamp
			// at 500 ms gives 0, so the server drops after about one tick without a reset.
			myKeepAliveDefault = drasaNiaForm.myXMLSettings.DRASANIA_USER_UPDATERATE/1000*5; // default update rate is 5 seconds, so 5*5
			myKeepAliveCurrent = myKeepAliveDefault;
			myKeepAliveTimer = new System.Timers.Timer(1000);
			myKeepAliveTimer.Elapsed += new ElapsedEventHandler(myKeepAliveTimer_Elapsed);
			myAskedToJoin = false;
		}
		
		protected void myKeepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Runs on a thread-pool thread once a second; reset() must be called on each keepalive
			// to keep the server listed.
			// Interlocked, so a reset() on the receiving thread is not overwritten.
			Interlocked.Decrement(ref myKeepAliveCurrent);
		}
		
		public void reset()
		{
			myKeepAliveCurrent = myKeepAliveDefault;
		}
		
		public void start()
		{
			myKeepAliveTimer.Start();
		}

		public void stop()
		{
			myKeepAliveTimer.Dispose();
		}
	}
}
