// Stands in for the VR patient panel (a Unity program on the training-room PCs, not part of this repository) as the
// therapist's training room reaches it: the panel announces itself with a UDP beacon and takes one TCP connection,
// on which both sides send packets "BPVR" (XML) or "BPV0" (binary) + the length (int32) + the encrypted payload.
// It only carries the packets: what to answer is up to whoever drives it. The encryption is handed in, as the key
// lives with the program. A panel multicasts its beacon to 239.157.78.213:51493; on Linux a finder bound to
// 127.0.0.1 gets only datagrams sent to that address, so on 127.0.0.1 the beacon goes there directly.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evvanor.Stubs
{
    public class PatientPanelStandIn : IDisposable
    {
        private readonly Guid instanceId;
        private readonly uint adminIdCrc;
        private readonly Func<byte[], byte[]> encrypt;
        private readonly Func<byte[], byte[]> decrypt;
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Task<TcpClient> connection;

        public PatientPanelStandIn(Guid instanceId, uint adminIdCrc, Func<byte[], byte[]> encrypt, Func<byte[], byte[]> decrypt)
        {
            this.instanceId = instanceId;
            this.adminIdCrc = adminIdCrc;
            this.encrypt = encrypt;
            this.decrypt = decrypt;
            listener.Start();
            connection = AcceptAsync();
        }

        /// <summary>
        /// The XML packets received, in order.
        /// </summary>
        public BlockingCollection<XElement> Received { get; } = new BlockingCollection<XElement>();

        /// <summary>
        /// Sends the beacon: 'BPVR', the panel's IP and TCP port, flags (1: a panel of the local server), the CRC of
        /// the admin's id and the panel's instance id.
        /// </summary>
        public void SendBeacon(IPEndPoint to)
        {
            var endPoint = (IPEndPoint)listener.LocalEndpoint;
            var beacon = new byte[32];
            Encoding.ASCII.GetBytes("BPVR").CopyTo(beacon, 0);
            endPoint.Address.GetAddressBytes().CopyTo(beacon, 4);
            BitConverter.GetBytes((ushort)endPoint.Port).CopyTo(beacon, 8);
            BitConverter.GetBytes((ushort)1).CopyTo(beacon, 10);
            BitConverter.GetBytes(adminIdCrc).CopyTo(beacon, 12);
            instanceId.ToByteArray().CopyTo(beacon, 16);
            using (var udp = new UdpClient())
            {
                udp.Send(beacon, beacon.Length, to);
            }
        }

        public async Task Send(XElement message)
        {
            var payload = encrypt(Encoding.UTF8.GetBytes(message.ToString()));
            var packet = new byte[payload.Length + 8];
            Encoding.ASCII.GetBytes("BPVR").CopyTo(packet, 0);
            BitConverter.GetBytes(payload.Length).CopyTo(packet, 4);
            payload.CopyTo(packet, 8);
            await (await connection).GetStream().WriteAsync(packet, 0, packet.Length);
        }

        private async Task<TcpClient> AcceptAsync()
        {
            var client = await listener.AcceptTcpClientAsync();
            var _ = Task.Run(() => Receive(client.GetStream()));
            return client;
        }

        private void Receive(NetworkStream stream)
        {
            try
            {
                while (true)
                {
                    var header = Read(stream, 8);
                    var payload = decrypt(Read(stream, BitConverter.ToInt32(header, 4)));
                    if (header[3] == (byte)'R')
                    {
                        Received.Add(XElement.Parse(Encoding.UTF8.GetString(payload)));
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int received = stream.Read(buffer, read, count - read);
                if (received == 0)
                {
                    throw new IOException("The connection was closed");
                }
                read += received;
            }
            return buffer;
        }

        public void Dispose()
        {
            listener.Stop();
            if (connection.Status == TaskStatus.RanToCompletion)
            {
                connection.Result.Close();
            }
        }
    }
}
