/*
 * Listens for UDP multicast announcements from training rooms and reports the ones that match
 * through the Found event. The constructor computes a checksum from the admin id and binds to the
 * given address on the multicast port. It then starts a BackgroundWorker at once. The worker
 * creates and joins the socket, receives datagrams, passes them to ParseData, and rebuilds the
 * socket after errors. ParseData filters datagrams by length, header, online flag and checksum,
 * and reports matches through ReportProgress so that ProgressChanged raises Found. Close cancels
 * the worker, which then leaves the group and closes the socket.
 */
using Evvanor.Common.Utility;
using DamienG.Security.Cryptography;
using Evvanor.Common;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Evvanor.VR.Business.AppTherapist
{
    class TrainingRoomFinder
    {
        #region Constants

        // 'BPVR' + training room IP (4 bytes) + telnet port (2 bytes) + flags (2 bytes) + adminIdCrc (4 bytes) + training room ID (16 bytes)
        private const int MulticastPort = 51493;

        private static readonly IPAddress MulticastAddress = new IPAddress(new byte[] { 239, 157, 78, 213 });

        #endregion

        #region Events

        /// <summary>
        /// Found carries the room's Guid and the endpoint taken from the datagram. BackgroundWorker
        /// raises ProgressChanged on the synchronization context that was current at
        /// RunWorkerAsync, if there was one.
        /// </summary>
        internal event Action<Guid, IPEndPoint> Found;

        #endregion

        #region Variables

        /// <summary>
        /// Selects which rooms ParseData accepts: all rooms when true, only rooms flagged offline
        /// when false.
        /// </summary>
        private readonly bool isOnlineServer;

        /// <summary>
        /// Compared with the four bytes at offset 12 of each datagram.
        /// </summary>
        private readonly uint adminIdCrc;

        private readonly IPEndPoint localEndPoint;
        internal IPEndPoint LocalEndPoint
        {
            get { return localEndPoint; }
        }

        private BackgroundWorker worker = null;

        #endregion

        #region Construction

        internal TrainingRoomFinder(IPAddress address, string adminId, bool isOnlineServer)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            if (adminId == null)
            {
                throw new ArgumentNullException("adminId");
            }
            localEndPoint = new IPEndPoint(address, MulticastPort);
            // Combines the protocol version with the UTF-8 bytes of the admin id, so only
            // broadcasts that match both are reported.
            adminIdCrc = Crc32.Compute(VRConsts.ProtocolVersion, Encoding.UTF8.GetBytes(adminId));
            this.isOnlineServer = isOnlineServer;
            worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;
            // Listening starts inside the constructor, so Found can fire as soon as a subscriber
            // is attached.
            worker.RunWorkerAsync();
        }

        #endregion

        #region Methods

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is always the tuple built in ParseData.
            var result = (ValueTuple<Guid, IPEndPoint>)e.UserState;
            this.Found?.Invoke(result.Item1, result.Item2);
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            UdpClient client = null;
            // delay counts 100 ms sleeps, so the value of 100 set after a failure waits about 10
            // seconds before the next socket attempt.
            int delay = 0;
            while (!worker.CancellationPending)
            {
                if (client == null)
                {
                    if (delay > 0)
                    {
                        delay--;
                        Thread.Sleep(100);
                    }
                    else
                    {
                        try
                        {
                            // The socket is bound to the given local address, and the group is
                            // joined on that address's interface.
                            client = new UdpClient(localEndPoint);
                            client.DontFragment = true;
                            // NOTE: JoinMulticastGroup(address) is equivalent to JoinMulticastGroup(0, address) - which does not work
                            // very well on Mono (it uses the wrong network interface when there is more than one).
                            client.JoinMulticastGroup(MulticastAddress, localEndPoint.Address);
                        }
                        catch (Exception exc)
                        {
                            ExceptionHandler.Handle(exc, "Training Room Finder failed while creating client: " + localEndPoint.ToString());
                            if (client != null)
                            {
                                try
                                {
                                    client.DropMulticastGroup(MulticastAddress);
                                    client.Close();
                                }
                                catch (Exception)
                                {
                                }
                                client = null;
                            }
                            delay = 100;
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Each BeginReceive yields one datagram. It is polled in 100 ms waits so
                        // that cancellation is noticed quickly, then the outer loop starts the
                        // next receive.
                        var asyncResult = client.BeginReceive(null, null);
                        while (!worker.CancellationPending)
                        {
                            if (asyncResult.AsyncWaitHandle.WaitOne(100))
                            {
                                IPEndPoint addr = new IPEndPoint(IPAddress.Any, 0);
                                byte[] datagram = client.EndReceive(asyncResult, ref addr);
                                this.ParseData(worker, datagram);
                                break;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        ExceptionHandler.Handle(exc, "Training Room Finder failed while receiving data: " + localEndPoint.ToString());
                        // After a receive error while not cancelling, the socket is dropped.
                        // Because delay is 0 at this point, the next iteration rebuilds it
                        // immediately.
                        if (!worker.CancellationPending)
                        {
                            try
                            {
                                client.DropMulticastGroup(MulticastAddress);
                                client.Close();
                            }
                            catch (Exception)
                            {
                            }
                            client = null;
                        }
                    }
                }
            }
            // When cancellation ends the loop, any pending receive is abandoned and the group is
            // left before the socket is closed.
            if (client != null)
            {
                try
                {
                    client.DropMulticastGroup(MulticastAddress);
                    client.Close();
                }
                catch (Exception)
                {
                }
                client = null;
            }
        }

        private void ParseData(BackgroundWorker worker, byte[] data)
        {
            // 32 bytes is the full layout: 4 header + 4 IP + 2 port + 2 flags + 4 checksum + 16
            // ID.
            if (data.Length == 32 && data[0] == 'B' && data[1] == 'P' && data[2] == 'V' && data[3] == 'R')
            {
                // Bit 0 of the flags at offset 10 marks an offline room. BitConverter reads in the
                // host's byte order.
                bool isServerOnline = (BitConverter.ToUInt16(data, 10) & 0x0001) == 0;
                // An online finder accepts every room, while an offline finder accepts only rooms
                // with bit 0 set.
                if (this.isOnlineServer || this.isOnlineServer == isServerOnline)
                {
                    if (BitConverter.ToUInt32(data, 12) == adminIdCrc)
                    {
                        byte[] address = new byte[4];
                        Array.Copy(data, 4, address, 0, 4);
                        IPAddress ipAddress = new IPAddress(address);
                        // The port is read from offset 8. The four IP bytes at offset 4 are used
                        // in the order they arrive.
                        int port = BitConverter.ToUInt16(data, 8);
                        byte[] guid = new byte[16];
                        Array.Copy(data, 16, guid, 0, 16);
                        worker.ReportProgress(0, new ValueTuple<Guid, IPEndPoint>(new Guid(guid), new IPEndPoint(ipAddress, port)));
                    }
                }
            }
        }

        internal void Close()
        {
            // The worker loop sees the cancellation within about 100 ms and releases the socket on
            // its own thread.
            worker.CancelAsync();
            worker = null;
        }

        #endregion
    }
}
