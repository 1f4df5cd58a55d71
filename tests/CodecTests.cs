/*
 * Checks the packet codec against bytes built by hand. datagram wraps a chat payload in IPv4 and
 * UDP headers so the decoders can read it as a captured packet. The other tests pin exact bytes:
 * header and field offsets in chat payloads, flag bits folded into the game mode, the UDP
 * checksum, dotted addresses as network-order integers, and bytes paired into 16-bit words.
 */
using System;
using System.Net;
using System.Text;
using DrasaNia;
using Xunit;
using static DrasaNia.cncNetcodec.packets;

public class CodecTests
{
	// A captured datagram: 20 bytes of IPv4, 8 of UDP, then the 66-byte chat payload.
	static byte[] datagram(byte[] src, byte[] dst, byte[] payload)
	{
		// 28 header bytes: 20 of IPv4, then 8 of UDP.
		byte[] b = new byte[28 + payload.Length];
		// Version 4 with a header of five 32-bit words, which is 20 bytes.
		b[0] = 0x45;
		// IP protocol 17 is UDP.
		b[9] = 17;
		Array.Copy(src, 0, b, 12, 4);
		Array.Copy(dst, 0, b, 16, 4);
		// UDP length, big-endian, counts its own 8 header bytes; a 66-byte payload gives 74,
		// stored as 0x00 0x4A.
		b[24] = (byte)((8 + payload.Length) >> 8);
		b[25] = (byte)(8 + payload.Length);
		Array.Copy(payload, 0, b, 28, payload.Length);
		return b;
	}

	[Fact]
	public void decodesACapturedChatDatagram()
	{
		byte[] payload = methods.getChatMessage(0x0a000002, 5000, "alice", "hello there");
		byte[] b = datagram(new byte[] { 192, 168, 1, 200 }, new byte[] { 255, 255, 255, 255 }, payload);

		decode.rawCncPacket a = new decode.rawCncPacket(b);
		// The length field is stored big-endian, so NetworkToHostOrder gives the real count, 74
		// here.
		decode.cncData d = new decode.cncData(b, IPAddress.NetworkToHostOrder(a.UDPLength));

		Assert.Equal(-1, a.IPDestAddr);
		// The relay takes the source as the unsigned value it is.
		Assert.Equal(IPAddress.Parse("192.168.1.200"), new IPAddress((uint)a.IPSrcAddr));
		Assert.Equal(encode.serverPacket, a.CNCpacketDirection);
		Assert.Equal(10, a.dataType);
		// Sender and message are fixed-width fields padded with zero bytes.
		Assert.Equal("alice", a.dataSender.TrimEnd('\0'));
		Assert.Equal("hello there", a.dataMessage.TrimEnd('\0'));
		Assert.Equal(payload, d.packetData);
		Assert.True(methods.isCnCPacket(b));
		// The payload starts 01 34 12 00 at b[28], so b[31] is 0 rather than the 0x01 that
		// isBroadcast needs.
		Assert.False(methods.isBroadcast(b));
	}

	[Fact]
	public void isBroadcastNeedsTheGameTagTheBroadcastByteAndAZeroAt49()
	{
		// 94 bytes is the size of a datagram with a 66-byte chat payload.
		byte[] b = new byte[94];
		Assert.False(methods.isCnCPacket(b));
		b[29] = 0x34;
		b[30] = 0x12;
		b[31] = 0x01;
		Assert.True(methods.isBroadcast(b));
		b[49] = 0x07;
		Assert.False(methods.isBroadcast(b));
	}

	[Fact]
	public void chatEncodesNetworkOrderAndItsLengthMarker()
	{
		byte[] c = methods.getChatMessage(0x0a000002, 5000, "bob", "gg");

		Assert.Equal(66, c.Length);
		// b[29..31] of a datagram are bytes 1 to 3 here.
		Assert.Equal(new byte[] { 0x01, 0x34, 0x12, 0x00 }, sub(c, 0, 4));
		Assert.Equal(new byte[] { 10, 0, 0, 2 }, sub(c, 12, 4));
		// Port 5000 is 0x1388, big-endian, then 0x01AA and the data type 10.
		Assert.Equal(new byte[] { 0x13, 0x88, 0x01, 0xAA, 10 }, sub(c, 16, 5));
		Assert.Equal("bob", Encoding.ASCII.GetString(c, 21, 12).TrimEnd('\0'));
		// The marker is 65 for a two-character message and 81 for three; a one-character message
		// is expected to throw.
		Assert.Equal(65, c[61]);
		Assert.Equal(81, methods.getChatMessage(1, 1, "bob", "ggg")[61]);
		Assert.Throws<IndexOutOfRangeException>(() => methods.getChatMessage(1, 1, "bob", "g"));
	}

	[Fact]
	public void settingsFoldTheFlagsIntoTheModeBits()
	{
		// Mode 3 with the first two flags on stays 3, and all four flags on mode 0 give 15, so the
		// flags are the bits 1, 2, 4 and 8.
		encode.settings s = new encode.settings(3, 7, 5000, 1, 9, 4, 5000, true, true, false, false, true);
		byte[] b = methods.RawSerialize(s);

		Assert.Equal(66, b.Length);
		Assert.Equal(3, s.gameMode);
		Assert.Equal(56, s.gameTiberium);
		Assert.Equal(1, s.gameCtfEnable);
		Assert.Equal(b, methods.RawSerializeEx(s));
		Assert.Equal(15, new encode.settings(0, 0, 0, 0, 0, 0, 0, true, true, true, true, false).gameMode);
	}

	[Fact]
	public void udpChecksumMatchesTheSumWorkedByHand()
	{
		byte[] src = { 10, 0, 0, 1 };
		byte[] dst = { 10, 0, 0, 2 };
		// ports 1 and 2, length 8: 1 + 2 + 8 + 0x0a01 + 0x0a02 + 0x11 + 8 = 0x1427, inverted 0xebd8
		Assert.Equal(0xebd8, methods.udpChecksum(8, src, dst, new byte[] { 0, 1, 0, 2, 0, 8, 0, 0 }));
		// one more byte 0xff, padded to 0xff00: 0x1427 + 2 + 0xff00 = 0x11329, folded 0x132a, inverted 0xecd5
		byte[] odd = { 0, 1, 0, 2, 0, 9, 0, 0, 0xff, 0x55 };
		Assert.Equal(0xecd5, methods.udpChecksum(9, src, dst, odd));
		// udpChecksum writes zero into the byte after the counted length.
		Assert.Equal(0, odd[9]);
	}

	[Fact]
	public void dotToIntIPKeepsTheAddressInNetworkOrder()
	{
		// The first octet lands in the high byte: 192 is 0xc0.
		Assert.Equal(unchecked((int)0xc0a801c8), methods.dotToIntIP("192.168.1.200"));
		Assert.Equal(0, methods.dotToIntIP(""));
	}

	[Fact]
	public void getUshortArrayPadsAnOddByteCountToOneMoreWord()
	{
		// Pairs are little-endian, so 1,2 gives 0x0201, and the lone 3 is padded with a zero byte
		// to 0x0003.
		Assert.Equal(new ushort[] { 0x0201, 0x0003 }, methods.getUshortArray(new byte[] { 1, 2, 3 }));
	}

	static byte[] sub(byte[] b, int start, int length)
	{
		byte[] r = new byte[length];
		Array.Copy(b, start, r, 0, length);
		return r;
	}
}
