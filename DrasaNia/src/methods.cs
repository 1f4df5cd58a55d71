using System;
using System.Runtime.InteropServices;

namespace DrasaNia
{
	public static class methods
	{
		/// <summary>
		/// Reads bytes 12 to 23, so the packet must hold at least 24 bytes or this throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static int getHashCode(byte[] b)
		{
			int hash=b[12]+b[13]+b[14]+b[15];
			hash += b[16]+b[17]+b[18]+b[19];
			hash += (b[20]+b[21])*(b[22]+b[23]); 
			return hash;
		}
		
		public static byte[] RawSerializeEx(object o)
		{
		    // The array is pinned so StructureToPtr writes straight into it; it must be freed only
		    // after the write, or the GC could move it.
		    int rawsize = Marshal.SizeOf(o);
		    byte[] rawdatas = new byte[rawsize];
		    GCHandle handle = GCHandle.Alloc(rawdatas, GCHandleType.Pinned);
		    IntPtr buffer = handle.AddrOfPinnedObject();
		    Marshal.StructureToPtr(o, buffer, false);
		    handle.Free();
		    return rawdatas;
		}
		
		public static byte[] RawSerialize(object o)
		{
			// Same result as RawSerializeEx, but marshals through unmanaged memory and copies
			// back.
			int size = Marshal.SizeOf( o );
			IntPtr buffer = Marshal.AllocHGlobal( size );
			Marshal.StructureToPtr(o, buffer, false);
			byte[] data = new byte[size];
			Marshal.Copy( buffer, data, 0, size );
			Marshal.FreeHGlobal( buffer );
			return data;
		}

		private static byte[] StructureToByteArray(object o)
		{
          int objsize = Marshal.SizeOf(o);
          byte[] arr = new byte[objsize];

          IntPtr buff = Marshal.AllocHGlobal(objsize);
          Marshal.StructureToPtr(o, buff, true);
          Marshal.Copy(buff, arr, 0, objsize);
          Marshal.FreeHGlobal(buff);
          return arr;
		}

		public static ushort[] getUshortArray(byte[] b)
		{
			int Length = b.Length/2;
			if(b.Length%2!=0)
			{
				Length = b.Length/2+1;
			}
			ushort[] u = new ushort[Length];
			Buffer.BlockCopy(b, 0,u, 0, b.Length);
			return u;
		}
		
		public static int dotToIntIP(string DottedIP)
		{
			// An empty string maps to 0 rather than failing in int.Parse.
			if(DottedIP=="")
				return 0;
			double localIPaddress=0;
			string[] ipOctets = DottedIP.Split('.');
				
			for(int i=ipOctets.Length-1; i>=0; i--)
			{
				localIPaddress += int.Parse(ipOctets[i])%256 * Math.Pow(256,3-i);
			}
			return unchecked((int)(uint)localIPaddress);
		}

		public static byte[] getChatMessage(int dst, short port, string sender, string message)
		{
			cncNetcodec.packets.encode.chat c = new cncNetcodec.packets.encode.chat(dst, port, sender, message);
			return methods.RawSerialize(c);
		}

		/// <summary>
		/// Computes the checksum of packet
		/// </summary>
		/// <returns>Returns checksum</returns>
		public static ushort udpChecksum(ushort udpLength, byte[] src, byte[] dst, byte[] buffer)
		{
			//add udp protocol and udpLength
			ushort protocol = 0x0011;
			
			// the to-be-checksumed UDP packet is byte array
			// if udp packet is odd number of bytes
			// add an extra all zero byte to the end
			// so it has even number of bytes
			// but DONT change the actual udp length
			ushort hasZeroByte = 0x0000;
			// With an odd length, buffer must have room for index udpLength, because the pad byte
			// is written into the caller's buffer.
			if(udpLength %2 !=0)
			{
				hasZeroByte = 0x0001;
				buffer[udpLength]=0;
			}

	        // add all 16 bit words together with carries
	        uint sum = 0;
	        for(int i=0;i<udpLength+hasZeroByte;i=i+2)
	        {
	        	// to treat them as unassigned ints
	        	ushort word16 = (ushort)(((buffer[i]<<8) & 0xFF00)+(buffer[i+1] & 0xFF));
	        	sum+=word16;
	        }
			
	        // add ip source
	        for(int i=0;i<4;i=i+2)
	        {
	        	// to treat them as unassigned ints
	        	ushort word16 = (ushort)(((src[i]<<8) & 0xFF00)+(src[i+1] & 0xFF));
	        	sum+=word16;
	        }
			
	        // add ip dest
	        for(int i=0;i<4;i=i+2)
	        {
	        	// to treat them as unassigned ints
	        	ushort word16 = (ushort)(((dst[i]<<8) & 0xFF00)+(dst[i+1] & 0xFF));
	        	sum+=word16;
	        }
	        
	        // add protocol;
	        sum += protocol;

	        // add udpLength;
	        sum += udpLength;

	        //keep only the last 16 bits of the 32 bit calculated sum and add the carries
	        while(((sum) >> 16)!=0x0000)
	        {
	        	// Folds the carries back into 16 bits, e.g. 0x1FFFE becomes 0xFFFE + 0x1 = 0xFFFF;
	        	// it loops because one fold can carry again.
	        	sum = (sum & 0xFFFF) + (sum >> 16);
	        }
			// take the ones complement (invert) and you get 1 16bit unsigned integer
			sum = ~sum;

			// The ones complement of 0xFFFF is 0 after the cast.
			return (ushort) sum;
		}
		
		static public bool isCnCPacket(byte[] b)
		{
			// Needs at least 31 bytes.
			if(b[29].Equals(0x34) && b[30].Equals(0x12))
				return true;
			else
				return false;
		}
		
		static public bool isBroadcast(byte[] b)
		{
			// Reads up to index 49, so the packet must hold at least 50 bytes.
			if( isCnCPacket(b) &&
			    b[31].Equals(0x01) &&
			    b[49].Equals(0x00)
			  )
				return true;
			else
				return false;
		}
	}
}
