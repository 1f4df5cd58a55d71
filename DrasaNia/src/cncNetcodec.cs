/*
 * Turns received datagrams into typed structs, and fills typed structs for outgoing packets. Each
 * decode struct opens a MemoryStream window over the caller's byte array and reads its fields in
 * order with BinaryReader, which reads little-endian. Every decode struct except rawCncPacket
 * starts its window at offset 28. That skips the 20 bytes that rawCncPacket reads as IP fields and
 * the 8 it reads as UDP fields. Each encode struct only assigns fields in its constructor. Its
 * sequential Pack = 1 layout, with a fixed Size on most of them, sets the byte image they marshal
 * to. Several encode layouts match a decode layout byte for byte, such as joinRequestReply with
 * joinRequest and the two gamePacket structs.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace DrasaNia
{
    /// <summary>
    /// Holds no members of its own, only the nested packets type, so all the behaviour sits in the
    /// decode and encode structs below.
    /// </summary>
    public class cncNetcodec
    {
        /// <summary>
        /// Groups the readers for incoming packets (decode) and the builders for outgoing packets
        /// (encode). Both nested types declare structs named cncChatPacket, broadCastTwo and
        /// gamePacket.
        /// </summary>
        public class packets
        {
            /// <summary>
            /// Each decode constructor needs the array to cover its whole window, or the
            /// MemoryStream constructor throws ArgumentException. Inside the window, ReadInt16,
            /// ReadInt32 and ReadInt64 throw EndOfStreamException at the end, while ReadBytes
            /// returns a shorter array.
            /// </summary>
            public class decode
            {
                /// <summary>
                /// Uses a 75-byte window at offset 28, so the packet needs at least 103 bytes. It
                /// reads 57 of them: a 20-byte header, an id byte and 36 text bytes, leaving the
                /// last 18 unread. The window size equals the Size of encode.cncChatPacket.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                public struct cncChatPacket
                {
                    public Int32 packetType;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDestination;
                    public Int16 packetPort;
                    public UInt16 packetInfoEnd;
                    public byte dataId;
                    public string data;
                    public cncChatPacket(byte[] packet)
                    {
                        MemoryStream stream = new MemoryStream(packet, 28, 75);
                        BinaryReader r = new BinaryReader(stream);
                        packetType = r.ReadInt32();
                        packetNumber = r.ReadInt32();
                        packetSource = r.ReadInt32();
                        packetDestination = r.ReadInt32();
                        packetPort = r.ReadInt16();
                        // Reading as Int16 and casting to UInt16 keeps the same 16 bits, so for
                        // example bytes FF FF give 65535 rather than -1.
                        packetInfoEnd = (UInt16)r.ReadInt16();
                        dataId = r.ReadByte();
                        // Encoding.ASCII maps each byte to one char, and bytes above 0x7F become
                        // '?'. Zero bytes stay as '\0' characters, so a name shorter than 36 bytes
                        // leaves trailing nulls in data.
                        data = new String(Encoding.ASCII.GetChars(r.ReadBytes(36)));
                    }
                }

                /// <summary>
                /// Reads from offset 0, so the packet needs at least 94 bytes, and all 94 are
                /// consumed: 20 bytes of IP fields, 8 of UDP fields, then 66 payload bytes in the
                /// same order that messagePacket reads from offset 28.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                public struct rawCncPacket
                {
                    public byte IPVerLen;
                    public byte IPTOS;
                    public Int16 IPLength;
                    public Int16 IPID;
                    public Int16 IPOffset;
                    public byte IPTTL;
                    public byte IPProtocol;
                    public Int16 IPChecksum;
                    public Int32 IPSrcAddr;
                    public Int32 IPDestAddr;
                    public Int16 UDPsourcePort;
                    public Int16 UDPdestPort;
                    public Int16 UDPLength;
                    public Int16 UDPcheckSum;
                    public Int32 CNCpacketDirection;
                    public Int32 CNCpacketNumber;
                    public Int32 CNCpacketSource;
                    public Int32 CNCpacketDest;
                    public Int16 CNCpacketPort;
                    public Int16 CNCpacketHeaderEnd;
                    public byte dataType;
                    public byte[] dataSenderBytes;
                    public string dataSender;
                    public byte[] dataMessageBytes;
                    public string dataMessage;
                    public Int32 dataPackOne;
                    public Int32 dataPackTwo;
                    public byte dataPackEnd;

                    public rawCncPacket(byte[] packet)
                    {
                        MemoryStream stream = new MemoryStream(packet, 0, 94);
                        BinaryReader r = new BinaryReader(stream);
                        // BinaryReader is little-endian, and IP and UDP headers carry multi-byte
                        // values big-endian. So the Int16 and Int32 fields here hold byte-swapped
                        // values. For example, wire bytes 00 5E for IPLength give 0x5E00, not
                        // 0x005E.
                        IPVerLen = r.ReadByte();
                        IPTOS = r.ReadByte();
                        IPLength = r.ReadInt16();
                        IPID = r.ReadInt16();
                        IPOffset = r.ReadInt16();
                        IPTTL = r.ReadByte();
                        IPProtocol = r.ReadByte();
                        IPChecksum = r.ReadInt16();
                        IPSrcAddr = r.ReadInt32();
                        IPDestAddr = r.ReadInt32();
                        UDPsourcePort = r.ReadInt16();
                        UDPdestPort = r.ReadInt16();
                        UDPLength = r.ReadInt16();
                        UDPcheckSum = r.ReadInt16();
                        CNCpacketDirection = r.ReadInt32();
                        CNCpacketNumber = r.ReadInt32();
                        CNCpacketSource = r.ReadInt32();
                        CNCpacketDest = r.ReadInt32();
                        CNCpacketPort = r.ReadInt16();
                        CNCpacketHeaderEnd = r.ReadInt16();
                        dataType = r.ReadByte();
                        // The raw sender and message bytes are kept next to their decoded strings.
                        // The strings keep any zero padding as '\0' characters.
                        dataSenderBytes = r.ReadBytes(12);
                        dataMessageBytes = r.ReadBytes(24);
                        dataSender = Encoding.ASCII.GetString(dataSenderBytes);
                        dataMessage = Encoding.ASCII.GetString(dataMessageBytes);
                        dataPackOne = r.ReadInt32();
                        dataPackTwo = r.ReadInt32();
                        dataPackEnd = r.ReadByte();
                    }
                }

                /// <summary>
                /// Copies a variable-length payload that starts at offset 28 into a new array,
                /// without interpreting it.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                public struct cncData
                {
                    public byte[] packetData;
                    public cncData(byte[] packet, short length)
                    {
                        // Takes length - 8 bytes from offset 28, so the array must hold at least
                        // 20 + length bytes. For example, length 74 gives a 66-byte array from
                        // packet[28] to packet[93], and length 8 gives an empty array. A length
                        // below 8 gives a negative count, and the MemoryStream constructor then
                        // throws ArgumentOutOfRangeException.
                        MemoryStream stream = new MemoryStream(packet, 28, length - 8);
                        BinaryReader r = new BinaryReader(stream);
                        packetData = r.ReadBytes(length - 8);
                    }
                }

                /// <summary>
                /// Uses a 66-byte window that it reads completely: an 18-byte header, then six
                /// Int64 values. It does not read the two-byte field that the other structs read
                /// after the port, so packetDataOne starts at payload offset 18 and takes in those
                /// two bytes.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                public struct lobbyPacket
                {
                    public Int32 packetDirection;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDest;
                    public Int16 packetPort;
                    public Int64 packetDataOne;
                    public Int64 packetDataTwo;
                    public Int64 packetDataThree;
                    public Int64 packetDataFour;
                    public Int64 packetDataFive;
                    public Int64 packetDataSix;

                    public lobbyPacket(byte[] packet)
                    {
                        MemoryStream stream = new MemoryStream(packet, 28, 66);
                        BinaryReader r = new BinaryReader(stream);
                        packetDirection = r.ReadInt32();
                        packetNumber = r.ReadInt32();
                        packetSource = r.ReadInt32();
                        packetDest = r.ReadInt32();
                        packetPort = r.ReadInt16();
                        packetDataOne = r.ReadInt64();
                        packetDataTwo = r.ReadInt64();
                        packetDataThree = r.ReadInt64();
                        packetDataFour = r.ReadInt64();
                        packetDataFive = r.ReadInt64();
                        packetDataSix = r.ReadInt64();

                    }
                }

                /// <summary>
                /// Reads a 32-byte window completely. Its layout is the 32 field bytes of
                /// encode.broadCastTwo, with the name left as 11 raw bytes and no string form.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                public struct broadCastTwo
                {
                    public Int32 packetDirection;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDest;
                    public Int16 packetPort;
                    public Int16 packetHeaderEnd;
                    public byte packetDataId;
                    public byte[] packetDataName;

                    public broadCastTwo(byte[] packet)
                    {
                        MemoryStream stream = new MemoryStream(packet, 28, 32);
                        BinaryReader r = new BinaryReader(stream);
                        packetDirection = r.ReadInt32();
                        packetNumber = r.ReadInt32();
                        packetSource = r.ReadInt32();
                        packetDest = r.ReadInt32();
                        packetPort = r.ReadInt16();
                        packetHeaderEnd = r.ReadInt16();
                        packetDataId = r.ReadByte();
                        packetDataName = r.ReadBytes(11);
                    }
                }

                /// <summary>
                /// Reads a 35-byte window completely, matching the 35 field bytes of
                /// encode.joinRequestReply. The name is kept both as 11 raw bytes and as an ASCII
                /// string.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                public struct joinRequest
                {
                    public Int32 packetDirection;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDest;
                    public Int16 packetPort;
                    public Int16 packetHeaderEnd;
                    public byte packetDataId;
                    public byte[] packetDataName;
                    public string packetDataNameString;
                    public byte packetDataSide;
                    public byte packetDataColour;

                    public joinRequest(byte[] packet)
                    {
                        MemoryStream stream = new MemoryStream(packet, 28, 35);
                        BinaryReader r = new BinaryReader(stream);
                        packetDirection = r.ReadInt32();
                        packetNumber = r.ReadInt32();
                        packetSource = r.ReadInt32();
                        packetDest = r.ReadInt32();
                        packetPort = r.ReadInt16();
                        packetHeaderEnd = r.ReadInt16();
                        packetDataId = r.ReadByte();
                        packetDataName = r.ReadBytes(11);
                        packetDataNameString = Encoding.ASCII.GetString(packetDataName);
                        // Skips the byte between the name and the side; in joinRequestReply this
                        // byte is dataPadOne. Without this read, side and colour would each come
                        // from one byte too early.
                        r.ReadByte();
                        packetDataSide = r.ReadByte();
                        packetDataColour = r.ReadByte();
                    }
                }

                /// <summary>
                /// Reads the same 66 bytes that rawCncPacket reads after its first 28. The total
                /// also equals the 66 field bytes of encode.chat. Chat splits the last nine bytes
                /// as UInt16, two chars, byte and Int32, while this struct reads them as Int32,
                /// Int32 and byte.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                public struct messagePacket
                {
                    public Int32 packetDirection;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDest;
                    public Int16 packetPort;
                    public Int16 packetEnd;
                    public byte dataType;
                    public byte[] dataSenderBytes;
                    public string dataSender;
                    public byte[] dataMessageBytes;
                    public string dataMessage;
                    public Int32 dataPackOne;
                    public Int32 dataPackTwo;
                    public byte dataPackEnd;

                    public messagePacket(byte[] packet)
                    {
                        MemoryStream stream = new MemoryStream(packet, 28, 66);
                        BinaryReader r = new BinaryReader(stream);
                        packetDirection = r.ReadInt32();
                        packetNumber = r.ReadInt32();
                        packetSource = r.ReadInt32();
                        packetDest = r.ReadInt32();
                        packetPort = r.ReadInt16();
                        packetEnd = r.ReadInt16();
                        dataType = r.ReadByte();
                        dataSenderBytes = r.ReadBytes(12);
                        dataMessageBytes = r.ReadBytes(24);
                        dataSender = Encoding.ASCII.GetString(dataSenderBytes);
                        dataMessage = Encoding.ASCII.GetString(dataMessageBytes);
                        dataPackOne = r.ReadInt32();
                        dataPackTwo = r.ReadInt32();
                        dataPackEnd = r.ReadByte();
                    }
                }

                /// <summary>
                /// Reads 21 bytes at offset 28 with no 20-byte header before them. The order and
                /// sizes match encode.gamePacket, startPosition and positionUpdate, so bytes from
                /// any of those decode field for field.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                public struct gamePacket
                {
                    public Int32 packetId;
                    public Int32 packetNumber;
                    public byte dataType;
                    public Int16 dataNumber;
                    public byte dataInfoOne;
                    public Int16 dataLocation;
                    public Int32 dataScenario;
                    public Int16 dataInfoTwo;
                    public byte dataPackEnd;

                    public gamePacket(byte[] packet)
                    {
                        MemoryStream stream = new MemoryStream(packet, 28, 21);
                        BinaryReader r = new BinaryReader(stream);
                        packetId = r.ReadInt32();
                        packetNumber = r.ReadInt32();
                        dataType = r.ReadByte();
                        dataNumber = r.ReadInt16();
                        dataInfoOne = r.ReadByte();
                        dataLocation = r.ReadInt16();
                        dataScenario = r.ReadInt32();
                        dataInfoTwo = r.ReadInt16();
                        dataPackEnd = r.ReadByte();
                    }
                }

                /// <summary>
                /// Opens a 21-byte window but reads only its first 5 bytes. The packet still has to
                /// be at least 49 bytes long for the MemoryStream constructor to succeed.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                public struct portCheck
                {
                    public Int32 packetId;
                    public byte packetTest;

                    public portCheck(byte[] packet)
                    {
                        MemoryStream stream = new MemoryStream(packet, 28, 21);
                        BinaryReader r = new BinaryReader(stream);
                        packetId = r.ReadInt32();
                        packetTest = r.ReadByte();
                    }
                }

            }

            /// <summary>
            /// Fields keep host byte order unless a constructor passes them through
            /// IPAddress.HostToNetworkOrder. Which fields get converted differs from struct to
            /// struct, and the comments below name them.
            /// </summary>
            public class encode
            {
                /// <summary>
                /// clientPacket is the packetType of cncChatPacket, broadCastOne and broadCastTwo.
                /// serverPacket is the type of the reply, settings, gameStart, chat and keep-alive
                /// structs. replyPacket is used only by confirmationPacket. infoEnd fills
                /// packetInfoEnd in every struct here that has a 20-byte header.
                /// </summary>
                public static readonly int clientPacket = 17970176;
                public static readonly int serverPacket = 1192961;
                public static readonly int replyPacket = 34747393;
                public static readonly UInt16 infoEnd = 43521;

                /// <summary>
                /// Its fields take 57 bytes, and Size = 75 pads the marshalled form to the same 75
                /// bytes that decode.cncChatPacket reads.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 75)]
                public struct cncChatPacket
                {
                    public Int32 packetType;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDestination;
                    public Int16 packetPort;
                    public UInt16 packetInfoEnd;
                    public byte dataId;
                    /// <summary>
                    /// With the ANSI CharSet that StructLayout uses by default, this string takes
                    /// 36 inline bytes, one per character.
                    /// </summary>
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)]
                    public string data;
                    public cncChatPacket(string	text)
                    {
                        packetType = cncNetcodec.packets.encode.clientPacket;
                        packetNumber = 0;
                        // -1 sets every byte of source, destination and port to 0xFF.
                        packetSource = -1;
                        packetDestination = -1;
                        packetPort = -1;
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                        dataId = 75;
                        data = text;
                    }       
                }

                /// <summary>
                /// Its six fields take exactly 20 bytes, so the marshalled packet is the bare
                /// header with no data id.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 20)]
                public struct confirmationPacket
                {
                    public Int32 packetType;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDestination;
                    public Int16 packetPort;
                    public UInt16 packetInfoEnd;
                    public confirmationPacket(Int32 dst, Int16 port, Int32 number)
                    {
                        packetType = cncNetcodec.packets.encode.replyPacket;
                        packetNumber = number;
                        packetSource = 0;
                        packetDestination = dst;
                        // The port is stored as given, as in gameStart. The reply, settings, chat
                        // and keep-alive structs instead pass it through HostToNetworkOrder.
                        packetPort = port;
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                    }
                }

                /// <summary>
                /// Only the 20 header bytes are declared. Size = 66 pads the other 46 bytes, so the
                /// marshalled length matches the other 66-byte server packets.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 66)]
                public struct broadCastOne
                {
                    public Int32 packetType;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDestination;
                    public Int16 packetPort;
                    public UInt16 packetInfoEnd;
                    public broadCastOne(Int32 number)
                    {
                        packetType = cncNetcodec.packets.encode.clientPacket;
                        packetNumber = number;
                        packetSource = -1;
                        packetDestination = -1;
                        packetPort = -1;
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                    }
                }

                /// <summary>
                /// Its fields take 32 bytes: the header, data id 2 and an 11-byte name. That is the
                /// layout decode.broadCastTwo reads, padded here to 66.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 66)]
                public struct broadCastTwo
                {
                    public Int32 packetType;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDestination;
                    public Int16 packetPort;
                    public UInt16 packetInfoEnd;
                    public byte dataId;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
                    public string dataName;
                    public broadCastTwo(Int32 number, string serverName)
                    {
                        packetType = cncNetcodec.packets.encode.clientPacket;
                        packetNumber = number;
                        packetSource = -1;
                        packetDestination = -1;
                        packetPort = -1;
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                        dataId = 2;
                        dataName = serverName;
                    }
                }

                /// <summary>
                /// Its fields fill exactly 66 bytes: 32 bytes of header, id and name, then an Int16
                /// and eight 32-bit constants.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 66)]
                public struct broadCastReplyOne
                {
                    public Int32 packetType;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDestination;
                    public Int16 packetPort;
                    public UInt16 packetInfoEnd;
                    public byte dataId;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
                    public string dataName;
                    public Int16 dataPadOne;
                    public UInt32 dataPadTwo;
                    public Int32 dataPadThree;
                    public Int32 dataPadFour;
                    public Int32 dataPadFive;
                    public Int32 dataPadSix;
                    public UInt32 dataPadSeven;
                    public Int32 dataPadEight;
                    public UInt32 dataPadNine;
                    public broadCastReplyOne(Int32 number, Int32 dst,Int16 port, string name, bool compat)
                    {
                        packetType = cncNetcodec.packets.encode.serverPacket;
                        packetNumber = number;
                        packetSource = 0;
                        packetDestination = dst;
                        // HostToNetworkOrder swaps the two bytes on a little-endian host. For
                        // example, port 0x1234 becomes 0x3412, which marshals as the bytes 12 34,
                        // so the port goes out big-endian.
                        packetPort = IPAddress.HostToNetworkOrder(port);
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                        dataId = 1;
                        dataName = name;
                        // compat only chooses which of two fixed Int16 values fills the two bytes
                        // right after the name. Every other field is the same either way.
                        if (compat)
                        {
                            dataPadOne = 359;
                        }
                        else
                        {
                            dataPadOne = 615;
                        }
                        dataPadTwo = 3976200192;
                        dataPadThree = 7;
                        // dataPadFour through dataPadNine carry the same values as in
                        // broadCastReplyTwo. In both structs they sit at payload offsets 42 to 65,
                        // so the two packets share that tail.
                        dataPadFour = 446169088;
                        dataPadFive = 443023444;
                        dataPadSix = 446169172;
                        dataPadSeven = 3989569620;
                        dataPadEight = 447086599;
                        dataPadNine = 3698851924;
                    }
                }

                /// <summary>
                /// Its fields fill exactly 66 bytes. After the name come a zero byte at offset 32,
                /// side at 33, colour as an Int32 at 34 to 37, then seven 32-bit constants.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 66)]
                public struct broadCastReplyTwo
                {
                    public Int32 packetType;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDestination;
                    public Int16 packetPort;
                    public UInt16 packetInfoEnd;
                    public byte dataId;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
                    public string dataName;
                    public byte dataPadOne;
                    public byte dataSide;
                    public Int32 dataColour;
                    public Int32 dataPadThree;
                    public Int32 dataPadFour;
                    public Int32 dataPadFive;
                    public Int32 dataPadSix;
                    public UInt32 dataPadSeven;
                    public Int32 dataPadEight;
                    public UInt32 dataPadNine;
                    /// <summary>
                    /// Sets packetSource from src; the constructor below sets 0. In every other
                    /// field the two produce the same bytes.
                    /// </summary>
                    public broadCastReplyTwo(Int32 number, Int32 src, Int32 dst, Int16 port, string name, byte side, Int32 colour)
                    {
                        packetType = cncNetcodec.packets.encode.serverPacket;
                        packetNumber = number;
                        packetSource = src;
                        packetDestination = dst;
                        packetPort = IPAddress.HostToNetworkOrder(port);
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                        dataId = 3;
                        dataName = name;
                        dataPadOne = 0;
                        dataSide = side;
                        dataColour = colour;
                        dataPadThree = 40087;
                        dataPadFour = 446169088;
                        dataPadFive = 443023444;
                        dataPadSix = 446169172;
                        dataPadSeven = 3989569620;
                        dataPadEight = 447086599;
                        dataPadNine = 3698851924;
                    }
                    public broadCastReplyTwo(Int32 number, Int32 dst, Int16 port, string name, byte side, Int32 colour)
                    {
                        packetType = cncNetcodec.packets.encode.serverPacket;
                        packetNumber = number;
                        packetSource = 0;
                        packetDestination = dst;
                        packetPort = IPAddress.HostToNetworkOrder(port);
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                        dataId = 3;
                        dataName = name;
                        dataPadOne = 0;
                        dataSide = side;
                        dataColour = colour;
                        dataPadThree = 40087;
                        dataPadFour = 446169088;
                        dataPadFive = 443023444;
                        dataPadSix = 446169172;
                        dataPadSeven = 3989569620;
                        dataPadEight = 447086599;
                        dataPadNine = 3698851924;
                    }
                }

                /// <summary>
                /// Its fields take 35 bytes: header, id 5, name, a zero byte, side and colour. That
                /// is the layout decode.joinRequest reads. Here colour is a single byte, while
                /// broadCastReplyTwo uses an Int32.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 66)]
                public struct joinRequestReply
                {
                    public Int32 packetType;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDestination;
                    public Int16 packetPort;
                    public UInt16 packetInfoEnd;
                    public byte dataId;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
                    public string dataName;
                    public byte dataPadOne;
                    public byte dataSide;
                    public byte dataColour;
                    public joinRequestReply(Int32 number, Int32 dst, Int16 port, string name, byte side, byte colour)
                    {
                        packetType = cncNetcodec.packets.encode.serverPacket;
                        packetNumber = number;
                        packetSource = 0;
                        packetDestination = dst;
                        packetPort = IPAddress.HostToNetworkOrder(port);
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                        dataId = 5;
                        dataName = name;
                        dataPadOne = 0;
                        dataSide = side;
                        dataColour = colour;
                    }
                }

                /// <summary>
                /// Its fields take 53 bytes, and Size pads them to 66. The flag arguments do not
                /// map one to one onto fields: four of them become bits of gameMode, and tiberium
                /// also changes gameTiberium.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 66)]
                public struct settings
                {
                    public Int32 packetType;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDestination;
                    public Int16 packetPort;
                    public UInt16 packetInfoEnd;
                    public byte dataId;

                    public Int64 dataPadOne;
                    public Int32 dataPadTwo;
                    public byte gameScenario;
                    public Int32 gameCredits;
                    public Int32 gameMode;
                    public byte gameTechLevel;
                    public byte gameUnitCount;
                    public Int32 gameUniqueID;
                    public byte gameStaticOne;
                    public byte gameCtfEnable;
                    public byte gameTiberium;
                    public Int16 gameSettingsEnd;

                    public settings(Int32 number, Int32 dst, Int16 port, byte scenario, byte units, byte tech, Int32 credits, bool bases, bool tiberium, bool crates, bool ai, bool ctf)
                    {
                        packetType = cncNetcodec.packets.encode.serverPacket;
                        packetNumber = number;
                        packetSource = 0;
                        packetDestination = dst;
                        packetPort = IPAddress.HostToNetworkOrder(port);
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                        dataId = 7;
                        // game settings
                        dataPadOne = 0;
                        dataPadTwo = 0;
                        gameScenario = scenario;
                        gameCredits = credits;
                        gameMode = 0;
                        gameTechLevel = tech;
                        gameUnitCount = units;
                        gameUniqueID = 2366;
                        gameStaticOne = 33;
                        gameCtfEnable = 0;
                        gameTiberium = 32;
                        gameSettingsEnd = 578;

                        // Each flag ORs its own bit into gameMode, which starts at 0: ai 8, crates
                        // 4, tiberium 2, bases 1. For example, bases plus tiberium gives 3, and
                        // all four give 15.
                        if (ai)
                        {
                            gameMode = gameMode | 8;
                        }

                        if (crates)
                        {
                            gameMode = gameMode | 4;
                        }

                        if (tiberium)
                        {
                            gameMode = gameMode | 2;
                            // Besides setting bit 2, tiberium changes the gameTiberium byte from
                            // its default of 32 to 56.
                            gameTiberium = 56;
                        }

                        if (bases)
                        {
                            gameMode = gameMode | 1;
                        }

                        // ctf is kept out of gameMode and only sets its own byte to 1.
                        if (ctf)
                        {
                            gameCtfEnable = 1;
                        }
                    }
                }

                /// <summary>
                /// Its fields take 34 bytes, padded to 66. The port stays in host order, while the
                /// player count is converted to network order.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 66)]
                public struct gameStart
                {
                    public Int32 packetType;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDestination;
                    public Int16 packetPort;
                    public UInt16 packetInfoEnd;
                    public byte dataId;
                    public byte dataPadOne;
                    public Int32 dataPadTwo;
                    public Int32 dataPadThree;
                    public Int32 dataLaunch;
                    public gameStart(Int32 dst, Int16 port, Int32 number, Int32 playerCount)
                    {
                        packetType = encode.serverPacket;
                        packetNumber = number;
                        packetSource = 0;
                        packetDestination = dst;
                        packetPort = port;
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                        dataId = 9;
                        dataPadOne = 0;
                        dataPadTwo = 0;
                        dataPadThree = 0;
                        // On a little-endian host, a playerCount of 2 becomes 0x02000000, which
                        // marshals as the bytes 00 00 00 02.
                        dataLaunch = IPAddress.HostToNetworkOrder(playerCount);
                    }
                }

                /// <summary>
                /// Its fields fill exactly 66 bytes: a 20-byte header, id 10, 12 bytes of sender,
                /// 24 of message, then a UInt16, two chars, a byte and an Int32.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 66)]
                public struct chat
                {
                    public Int32 packetType;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDestination;
                    public Int16 packetPort;
                    public UInt16 packetInfoEnd;
                    public byte dataId;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
                    public string dataSender;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
                    public string dataMessage;
                    public UInt16 dataPart;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
                    public string dataEndCodeOne;
                    public byte dataIsInLength;
                    public Int32 dataEndCodeTwo;
                    public chat(Int32 dst, Int16 port, string sender, string message)
                    {
                        packetType = encode.serverPacket;
                        packetNumber = 0;
                        packetSource = 0;
                        // Of the structs here, only this one also converts the destination to
                        // network byte order.
                        packetDestination = IPAddress.HostToNetworkOrder(dst);
                        packetPort = IPAddress.HostToNetworkOrder(port);
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                        dataId = 10;
                        dataSender = sender;
                        dataMessage = message;
                        dataPart = 64206;
                        // Indexes message[0] and message[1]. A message shorter than two characters
                        // throws IndexOutOfRangeException, and a null message throws
                        // NullReferenceException.
                        dataEndCodeOne = new String(new char[] { message[0], message[1] });
                        // The byte is 81 when the message has more than two characters and 65 when
                        // it has exactly two.
                        if (message.Length > 2)
                        {
                            dataIsInLength = 81;
                        }
                        else
                        {
                            dataIsInLength = 65;
                        }
                        dataEndCodeTwo = 1221;
                    }
                }

                /// <summary>
                /// Its fields take 21 bytes, padded to 66. The two constructors differ only in
                /// packetSource, which is 0 in the first and src in the second.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 66)]
                public struct inGameKeepAlive
                {
                    public Int32 packetType;
                    public Int32 packetNumber;
                    public Int32 packetSource;
                    public Int32 packetDestination;
                    public Int16 packetPort;
                    public UInt16 packetInfoEnd;
                    public byte dataId;
                    public inGameKeepAlive(Int32 dst, Int16 port, Int32 number)
                    {
                        packetType = cncNetcodec.packets.encode.serverPacket;
                        packetNumber = number;
                        packetSource = 0;
                        packetDestination = dst;
                        packetPort = IPAddress.HostToNetworkOrder(port);
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                        dataId = 11;
                    }
                    public inGameKeepAlive(Int32 src, Int32 dst, Int16 port, Int32 number)
                    {
                        packetType = cncNetcodec.packets.encode.serverPacket;
                        packetNumber = number;
                        packetSource = src;
                        packetDestination = dst;
                        packetPort = IPAddress.HostToNetworkOrder(port);
                        packetInfoEnd = cncNetcodec.packets.encode.infoEnd;
                        dataId = 11;
                    }
                }

                /// <summary>
                /// Has no Size, so the marshalled length is the sum of the fields: 1 + 11 + 11 + 2
                /// = 25 bytes. The port is stored in host order.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1)]
                public struct clientRegistration
                {
                    public byte packetId;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
                    public string senderName;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
                    public string senderPassword;
                    public Int16 senderPort;

                    public clientRegistration(string name, string password, string ip, Int16 port)
                    {
                        packetId = 117;
                        senderName = name;
                        senderPassword = password;
                        senderPort = port;
                    }
                }

                /// <summary>
                /// Its fields fill exactly 21 bytes and are copied from the arguments without byte
                /// swapping. decode.gamePacket reads this same layout back from offset 28.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 21)]
                public struct gamePacket
                {
                    public Int32 packetId;
                    public Int32 packetNumber;
                    public byte dataType;
                    public Int16 dataNumber;
                    public byte dataInfoOne;
                    public Int16 dataLocation;
                    public Int32 dataScenario;
                    public Int16 dataInfoTwo;
                    public byte dataPackEnd;
                    public gamePacket(
                        Int32 id,
                        Int32 number,
                        byte type,
                        Int16 dNumber,
                        byte infoOne,
                        Int16 location,
                        Int32 scenario,
                        Int16 infoTwo,
                        byte dataEnd)
                    {
                        packetId = id;
                        packetNumber = number;
                        dataType = type;
                        dataNumber = dNumber;
                        dataInfoOne = infoOne;
                        dataLocation = location;
                        dataScenario = scenario;
                        dataInfoTwo = infoTwo;
                        dataPackEnd = dataEnd;
                    }
                }

                /// <summary>
                /// Has the same field layout, size and constructor as gamePacket. Only the type
                /// name differs.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 21)]
                public struct startPosition
                {
                    public Int32 packetId;
                    public Int32 packetNumber;
                    public byte dataType;
                    public Int16 dataNumber;
                    public byte dataInfoOne;
                    public Int16 dataLocation;
                    public Int32 dataScenario;
                    public Int16 dataInfoTwo;
                    public byte dataPackEnd;
                    public startPosition(
                        Int32 id,
                        Int32 number,
                        byte type,
                        Int16 dNumber,
                        byte infoOne,
                        Int16 location,
                        Int32 scenario,
                        Int16 infoTwo,
                        byte dataEnd)
                    {
                        packetId = id;
                        packetNumber = number;
                        dataType = type;
                        dataNumber = dNumber;
                        dataInfoOne = infoOne;
                        dataLocation = location;
                        dataScenario = scenario;
                        dataInfoTwo = infoTwo;
                        dataPackEnd = dataEnd;
                    }
                }

                /// <summary>
                /// Also has the same layout and constructor as gamePacket, so its 21 marshalled
                /// bytes are built the same way.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 21)]
                public struct positionUpdate
                {
                    public Int32 packetId;
                    public Int32 packetNumber;
                    public byte dataType;
                    public Int16 dataNumber;
                    public byte dataInfoOne;
                    public Int16 dataLocation;
                    public Int32 dataScenario;
                    public Int16 dataInfoTwo;
                    public byte dataPackEnd;
                    public positionUpdate(
                        Int32 id,
                        Int32 number,
                        byte type,
                        Int16 dNumber,
                        byte infoOne,
                        Int16 location,
                        Int32 scenario,
                        Int16 infoTwo,
                        byte dataEnd)
                    {
                        packetId = id;
                        packetNumber = number;
                        dataType = type;
                        dataNumber = dNumber;
                        dataInfoOne = infoOne;
                        dataLocation = location;
                        dataScenario = scenario;
                        dataInfoTwo = infoTwo;
                        dataPackEnd = dataEnd;
                    }
                }
            }
        }
    }
}
