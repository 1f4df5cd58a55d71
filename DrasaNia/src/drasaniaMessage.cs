/*
 * Bundles a sending socket, a receiving socket, an endpoint and a fixed-size byte buffer into one
 * object.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace DrasaNia
{
    public class drasaNiaMessage
    {
        public Socket mySendingSocket;
        public Socket myRecievingSocket;
        public EndPoint myEndPoint;
        public byte[] myBuffer;
        public drasaNiaMessage(Socket ss, Socket rs, Int32 bufferSize, IPEndPoint iep)
        {
            this.mySendingSocket = ss;
            this.myRecievingSocket = rs;
            // A negative bufferSize makes the array allocation throw OverflowException.
            this.myBuffer = new Byte[bufferSize];
            this.myEndPoint = iep;
        }
        public void resetBuffer()
        {
            // Allocates a new zero-filled array of the same length instead of clearing the current
            // one. Any holder of the old array still sees its old bytes.
            this.myBuffer = new Byte[this.myBuffer.Length];
        }
    }
}
