/*
 * Drives UPnPSharp against the stub router, whose one static table every instance sees, so each
 * test removes what it adds. One constructor takes a single port and the other a protocol and a
 * port range. Each add method only works for its own constructor and otherwise throws
 * NullReferenceException without mapping anything. A range given high end first is still mapped
 * and unmapped in full.
 */
using System;
using System.Linq;
using NATUPNPLib;
using Xunit;

public class UPnPSharpTests
{
	static int[] mapped(string protocol)
	{
		return new UPnPNATClass().StaticPortMappingCollection.Cast<IStaticPortMapping>()
			.Where(m => m.Protocol == protocol).Select(m => m.ExternalPort).OrderBy(p => p).ToArray();
	}

	[Fact]
	public void mapsAndUnmapsOnePort()
	{
		UPnPSharp.UPnPSharp forwarder = new UPnPSharp.UPnPSharp(5000, 5000, "UDP", true, "DrasaNia.exe");
		forwarder.UpnpAddEntry();
		Assert.Equal(new[] { 5000 }, mapped("UDP"));
		forwarder.UpnpRemoveEntry();
		Assert.Empty(mapped("UDP"));
	}

	[Fact]
	public void anotherMachinesMappingDoesNotLendItsAddress()
	{
		IStaticPortMappingCollection router = new UPnPNATClass().StaticPortMappingCollection;
		router.Add(7000, "TCP", 7000, "192.0.2.77", true, "another machine");
		UPnPSharp.UPnPSharp forwarder = new UPnPSharp.UPnPSharp(5000, 5000, "UDP", true, "DrasaNia.exe");
		forwarder.UpnpAddEntry();
		router.Remove(7000, "TCP");
		// With the other machine's mapping gone, only the forwarder's entry is left.
		string mine = router.Cast<IStaticPortMapping>().Single().InternalClient;
		forwarder.UpnpRemoveEntry();
		Assert.NotEqual("192.0.2.77", mine);
	}

	[Fact]
	public void addsTellTheCallerWhatTheyCouldNotMap()
	{
		Assert.Throws<NullReferenceException>(() => new UPnPSharp.UPnPSharp(5000, 5000, "UDP", true, "one").UpnpAddRange());
		Assert.Throws<NullReferenceException>(() => new UPnPSharp.UPnPSharp("UDP", 6000, 6001, true, "range").UpnpAddEntry());
		Assert.Empty(mapped("UDP"));
	}

	[Fact]
	public void mapsAndUnmapsARangeGivenHighEndFirst()
	{
		UPnPSharp.UPnPSharp forwarder = new UPnPSharp.UPnPSharp("TCP", 6003, 6000, true, "range");
		forwarder.UpnpAddRange();
		Assert.Equal(new[] { 6000, 6001, 6002, 6003 }, mapped("TCP"));
		forwarder.UpnpRemoveRange();
		Assert.Empty(mapped("TCP"));
	}
}
