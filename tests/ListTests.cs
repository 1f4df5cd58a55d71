/*
 * Checks the lobby's player list parser and the game server list. fillList skips the text before
 * the first '@' and any entry with a missing port, a bad address or a negative port, but keeps
 * extra fields after the port. The server list refuses duplicate names, and a background timer
 * drops a game once its keepalive reaches zero.
 */
using System.Text;
using System.Threading;
using DrasaNia;
using Xunit;

public class ListTests
{
	[Fact]
	public void fillListKeepsGoodEntriesAndSkipsTheRest()
	{
		drasaNiaClientList list = new drasaNiaClientList();
		byte[] buffer = new byte[256];
		Encoding.ASCII.GetBytes("text@alice:10.0.0.1:5000@short:10.0.0.9@bob:ten.0.0.2:5000@carl:10.0.0.3:40000"
			+ "@dora:10.0.0.4:-1@eve:10.0.0.5:5001:more").CopyTo(buffer, 0);

		list.fillList(buffer);

		Assert.Equal(3, list.Count);
		drasaNiaClient alice = (drasaNiaClient)list[0];
		Assert.Equal("alice", alice.myName);
		Assert.Equal(new System.Net.IPEndPoint(System.Net.IPAddress.Parse("10.0.0.1"), 5000), alice.myEndPoint);
		// A port above 32767 is as good as any other.
		Assert.Equal(40000, ((drasaNiaClient)list[1]).myIPEndPoint.Port);
		Assert.Equal("eve", ((drasaNiaClient)list[2]).myName);

		// An all-zero buffer empties the list, dropping the earlier entries.
		list.fillList(new byte[16]);
		Assert.Empty(list);
	}

	[Fact]
	public void serverListKeepsNamesUniqueAndDropsAGameWhoseKeepaliveRunsOut()
	{
		drasaNiaServerList list = new drasaNiaServerList();

		Assert.True(list.addServer("10.0.0.1"));
		Assert.False(list.addServer("10.0.0.1"));
		Assert.True(list.addServer("10.0.0.2"));
		Assert.Equal(2, list.Count);
		list.removeServer("10.0.0.2");
		Assert.False(list.serverExists("10.0.0.2"));

		drasaNiaServer game = list.getServer("10.0.0.1");
		Assert.Equal(25, game.myKeepAliveDefault);
		game.myKeepAliveCurrent = 0;
		// Waits up to five seconds for the timer to remove the game.
		for (int i = 0; i < 50 && list.serverExists("10.0.0.1"); i++)
			Thread.Sleep(100);
		Assert.Empty(list);
	}
}
