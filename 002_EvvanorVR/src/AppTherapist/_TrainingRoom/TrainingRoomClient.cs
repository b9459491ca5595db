/*
 * Keeps one TCP connection to a training room endpoint, sending encrypted framed messages and
 * receiving them on a background worker. ConnectAsync opens the socket, then Start creates the
 * encryptor and runs worker_DoWork, which reads 8-byte headers and their payloads, decrypts them
 * and passes each to worker_ProgressChanged, which raises Received. BeginSend and EndSend wrap
 * payloads in the same frame layout and write them asynchronously. When the read loop ends,
 * worker_RunWorkerCompleted closes the socket, clears the fields and raises Closed.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using Evvanor.Common.Utility;

namespace Evvanor.VR.Business.AppTherapist._TrainingRoom {
    internal class TrainingRoomClient {
        private TcpClient tcp;
        private BackgroundWorker worker;
        private SymmetricEncryptionUtility encryptor;

        /// <summary>
        /// Only reports whether the tcp field is set; Close and worker_RunWorkerCompleted clear it.
        /// </summary>
        internal bool IsConnected {
            get { return this.tcp!=null; }
        }

        internal IPEndPoint EndPoint { get; private set; }
        internal Guid InstanceId { get; set; }

        internal event Action<TrainingRoomClient> Closed;
        internal event Action<TrainingRoomClient, byte[], TrainingRoomClient.DataType> Received;

        internal TrainingRoomClient(Guid instanceId, IPEndPoint endPoint) {
            this.InstanceId = instanceId;
            this.EndPoint = endPoint;
        }

        /// <summary>
        /// Any connection error is swallowed and reported as false.
        /// </summary>
        internal async Task<bool> ConnectAsync() {
			try {
				this.tcp = new TcpClient();
				await this.tcp.ConnectAsync(this.EndPoint.Address, this.EndPoint.Port);
			}
			catch (Exception) {
				return false;
			}

			return true;
        }

        /// <summary>
        /// Call after a successful ConnectAsync and before BeginSend, because StartWorker creates
        /// the encryptor that both sending and receiving use.
        /// </summary>
        internal void Start() {
            this.CreateWorker();
            this.StartWorker();
        }

        private void CreateWorker() {
            this.worker = new BackgroundWorker();
            this.worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            this.worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            this.worker.WorkerSupportsCancellation = true;
            this.worker.WorkerReportsProgress = true;
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        private void StartWorker() {
            this.encryptor = new SymmetricEncryptionUtility("ENCRYPTION_KEY_PLACEHOLDER");

            // The worker gets the current TcpClient as its argument, so it keeps reading that
            // socket even if the field changes later.
            this.worker.RunWorkerAsync(this.tcp);
        }

        /// <summary>
        /// Returns null when there is no connection or when building or starting the write throws,
        /// in which case the socket is also closed.
        /// </summary>
        internal IAsyncResult BeginSend(byte[] data, AsyncCallback callback, object state) {
            if(this.tcp!=null) {
                data = this.encryptor.Encrypt(data);
                try {
                    // The frame is the tag "BPVR", a 4-byte length in platform byte order, then
                    // the encrypted bytes; a 100-byte encrypted payload gives a 108-byte buffer
                    // with the length at bytes 4 to 7.
                    byte[] buffer = new byte[data.Length+8];
                    buffer[0] = (byte)'B';
                    buffer[1] = (byte)'P';
                    buffer[2] = (byte)'V';
                    buffer[3] = (byte)'R';
                    byte[] lenInBytes = BitConverter.GetBytes(data.Length);

                    Array.Copy(lenInBytes, 0, buffer, 4, lenInBytes.Length);
                    Array.Copy(data, 0, buffer, 8, data.Length);

                    return this.tcp.GetStream().BeginWrite(buffer, 0, buffer.Length, callback, state);
                }
                catch(Exception) {
                    try {
                        this.tcp.Close();
                    }
                    catch { }
                }
            }
            return null;
        }

        internal void Close() {
            var tcp = this.tcp;
            if(tcp!=null) {
                try {
                    tcp.Close();
                }
                catch { }
                this.tcp = null;
            }
        }

        /// <summary>
        /// Returns true only when the write completes; on error the socket is closed so the read
        /// loop fails and the client shuts down.
        /// </summary>
        internal bool EndSend(IAsyncResult ar) {
            try {
                if(this.tcp!=null) {
                    this.tcp.GetStream().EndWrite(ar);
                    return true;
                }
            }
            catch(Exception) {
                try {
                    this.tcp.Close();
                }
                catch { }
            }
            return false;
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            // Count marks the end of the real types, so only Xml and Binary reports are forwarded.
            if(e.ProgressPercentage<(int)DataType.Count) {
                var data = (byte[])e.UserState;
                var type = (DataType)e.ProgressPercentage;

                var rec = this.Received;
                if(rec!=null) {
                    rec(this, data, type);
                }
            }
        }

        /// <summary>
        /// Runs once the read loop returns, whether it ended by error or cancellation, so Closed is
        /// raised once per Start.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            try {
                var tcp = this.tcp;
                if(tcp!=null) {
                    tcp.Close();
                }
            }
            catch { }

            this.tcp = null;
            this.worker = null;

            var closed = this.Closed;
            if(closed!=null)
                closed(this);
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e) {
            var worker = (BackgroundWorker)sender;
            var cl = (TcpClient)e.Argument;
            var buffer = new byte[8];
            try {
                // Each pass reads one frame: an 8-byte header, then exactly the number of bytes it
                // announces.
                while(!worker.CancellationPending) {
                    int size = 0;
                    do {
                        size += this.Read(cl.GetStream(), buffer, size, buffer.Length-size);
                    } while(size<buffer.Length);

                    bool isBPVRxor0 = (buffer[0]==(byte)'B'&&buffer[1]==(byte)'P'&&buffer[2]==(byte)'V');
                    // A header with the wrong tag is dropped and the next 8 bytes are read as a
                    // new header.
                    if(!isBPVRxor0)
                        continue;

                    if(buffer[3]!=(byte)'R' && buffer[3]!=(byte)'0')
                        continue;

                    int len = BitConverter.ToInt32(buffer, 4);
                    var bytes = new byte[len];
                    size = 0;
                    do {
                        size+=this.Read(cl.GetStream(), bytes, size, bytes.Length-size);
                    } while(size<bytes.Length);
                    bytes = this.encryptor.Decrypt(bytes);
                    // The fourth tag byte picks the type: 'R' means Xml and '0' means Binary.
                    var ptype = (buffer[3]==(byte)'R' ? DataType.Xml : DataType.Binary);
                    worker.ReportProgress((int)ptype, bytes);
                }
            }
            catch(Exception) {
            }
        }

        /// <summary>
        /// Retries a zero-byte read up to three times, then throws, which ends worker_DoWork's loop
        /// and leads to shutdown.
        /// </summary>
        private int Read(NetworkStream stream, byte[] buffer, int offset, int size) {
            int received = 0;
            int cnt = 0;
            do {
                received = stream.Read(buffer, offset, size);
                ++cnt;
            } while(received==0 && cnt<3);

            if(received==0) {
                throw new Exception("Remote host shuts down the connection (read 0 bytes)");
            }

            return received;
        }

        internal enum DataType { Xml, Binary, Count }

        internal class ReceivedEventArgs : EventArgs {
            internal int PacketType { get; private set; }
            internal IPEndPoint EndPoint { get; private set; }
            internal byte[] Data { get; private set; }

            internal ReceivedEventArgs(IPEndPoint endPoint, byte[] data, int packetType) {
                this.EndPoint = endPoint;
                this.Data = data;
                this.PacketType = packetType;
            }
        }
    }
}
