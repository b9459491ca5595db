using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

// SmartCard is the class which is used to communicate with all compatible smart card readers
namespace Evvanor
{
    class SmartCard
    {
        //**********
        // CONSTANTS
        //**********
        // Define here all smart card constants

        // Called SCARD_IO_REQUEST, its a structure to hold card communication protocol informations
        private struct SCARD_IO_REQUEST
        {
            public uint dwProtocol;  //Protocol identifier
            public int cbPciLength;  // Protocol Control Inf Length
        }


        // NUMBER OF SECTORS
        private const int SectorCount = 16;
        // SECTOR SIZE
        private const int SectorSize = 4;
        // BLOCK SIZE
        private const int BlockSize = 16;
        // MAX SIZE
        private const int MaxSize = (SectorCount - 1) * (SectorSize - 1) * BlockSize;
        private IntPtr hContext = IntPtr.Zero;
        private IntPtr hCard = IntPtr.Zero;
        private SCARD_IO_REQUEST ioSendPci = new SCARD_IO_REQUEST();
        private SCARD_IO_REQUEST ioRecv = new SCARD_IO_REQUEST();

        /// <summary>
        /// Creates an established context that is used to identify all resource within the specified scope
        /// </summary>
        /// <param name="dwScope">The context is a user context, and any database operations are performed within the domain of the user.</param>
        /// <param name="notUsed1">Reserved data. Must be Zero.</param>
        /// <param name="notUsed2">Reserved data. Must be Zero.</param>
        /// <param name="phContext">A handle to the established resource manager context</param>
        /// <returns></returns>
        [DllImport("WinScard.dll", EntryPoint = "SCardEstablishContext")]
        private static extern uint SCardEstablishContext(uint dwScope, IntPtr notUsed1, IntPtr notUsed2, out IntPtr phContext);

        /// <summary>
        /// Releases the specified resource manager context, which was previously established through a call tothe SCardEstablishContext function.
        /// </summary>
        /// <param name="phContext">Handle to the established resource manager context</param>
        /// <returns>SCardReleaseContext returns SCARD_S_SUCCESS.</returns>
        [DllImport("WinScard.dll", EntryPoint = "SCardReleaseContext")]
        private static extern uint SCardReleaseContext(IntPtr phContext);

        /// <summary>
        /// Establishes a connection to the designated smart card.
        /// </summary>
        /// <param name="hContext">Resource manager context</param>
        /// <param name="cReaderName">Name of the reader the connection is established through</param>
        /// <param name="dwShareMode">Access mode</param>
        /// <param name="dwPrefProtocol">Protocol mode</param>
        /// <param name="phCard">Connection to the designated smart card</param>
        /// <param name="ActiveProtocol">When you connect to a card, SCardConnect returns the current protocol.</param>
        /// <returns></returns>
        [DllImport("WinScard.dll", EntryPoint = "SCardConnect")]
        private static extern uint SCardConnect(IntPtr hContext, string cReaderName, uint dwShareMode, uint dwPrefProtocol, ref IntPtr phCard, ref uint ActiveProtocol);

        /// <summary>
        /// Disconnect from a smart reader.
        /// </summary>
        /// <param name="hCard">Connection made from SCardConnect</param>
        /// <param name="Disposition">Disposition option</param>
        /// <returns></returns>
        [DllImport("WinScard.dll", EntryPoint = "SCardDisconnect")]
        private static extern uint SCardDisconnect(IntPtr hCard, int Disposition);

        [DllImport("WinScard.dll", EntryPoint = "SCardListReadersA", CharSet = CharSet.Ansi)]
        private static extern uint SCardListReaders(IntPtr hContext, byte[] mszGroups, byte[] mszReaders, ref uint pcchReaders);

        /// <summary>
        /// Sends a service request to the connected smart card.
        /// </summary>
        /// <param name="hCard">Reference value obtained from a previous call to SCardConnect</param>
        /// <param name="pioSendRequest">Protocol Control Information (PCI) for the sent packet</param>
        /// <param name="SendBuff">Actual data to be written to the smart card</param>
        /// <param name="SendBuffLen">Length, in bytes, of the pbSendBuffer parameter</param>
        /// <param name="pioRecvRequest">Protocol Control Information (PCI) for the received packet</param>
        /// <param name="RecvBuff">Responds from the smart card</param>
        /// <param name="RecvBuffLen">Length, in bytes of the pbRecvBuffer parameter and receives the actual number of bytes received from the smart card</param>
        /// <returns></returns>
        [DllImport("WinScard.dll", EntryPoint = "SCardTransmit")]
        private static extern uint SCardTransmit(IntPtr hCard, ref SCARD_IO_REQUEST pioSendRequest, byte[] SendBuff, int SendBuffLen, ref SCARD_IO_REQUEST pioRecvRequest, byte[] RecvBuff, ref int RecvBuffLen);


        //*****************
        // CLASS PROPERTIES
        //*****************
        internal bool HasContext
        {
            get { return hContext != IntPtr.Zero; }
        }
        internal bool IsConnected
        {
            get { return hCard != IntPtr.Zero; }
        }

        internal string ReaderName { get; private set; }


        //*******************
        // PUBLIC METHODS
        //*******************
        // Default constructor
        internal SmartCard()
        {
        }

        /// <summary>
        /// Method SmartCard.EstablishContext
        /// 
        /// Description 
        /// This function must be initiated before communnicating with the card.
        /// 
        /// Returns establish context
        /// </summary>
        internal void EstablishContext()
        {
            uint ret;
            if (hContext == IntPtr.Zero)
            {
                if ((ret = SCardEstablishContext(/* SCARD_SCOPE_USER */ 0x0, IntPtr.Zero, IntPtr.Zero, out hContext)) != 0)
                {
                    throw new Exception("SmartCard: SCardEstablishContext return 0x" + ret.ToString("X2"));
                }
            }
        }

        /// <summary>
        /// SmartCard.ReleaseContext  
        /// This function release connection already established via SmartCard.EstablishContext.
        /// </summary>
        internal void ReleaseContext()
        {
            if (hContext != IntPtr.Zero)
            {
                SCardReleaseContext(hContext);
                hContext = IntPtr.Zero;
            }

        }

        /// <summary>
        /// SmartCard.Connect
        /// 
        /// This function connects to the reader device.
        /// </summary>
        /// <params name="readerName" type="string">Name of the reader device</params>
        /// <returns>True if successful, False if failed.</returns>
        internal bool Connect(string readerName)
        {

            uint ret;
            uint activeProtocol = 0;

            if (hCard == IntPtr.Zero)
            {
                if ((ret = SCardConnect(hContext, readerName,
                    /* SCARD_SHARE_SHARED */ 0x2,
                    /* SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1 */ 0x3,
                    ref hCard, ref activeProtocol)) == 0x80100069)
                {
                    // La carte n'est pas dans le champ
                    return false;
                }
                else if (ret != 0)
                {
                    // Une autre erreur est surveneu
                    throw new Exception("SmartCard: SCardConnect return 0x" + ret.ToString("X2") + " (" + readerName + ")");
                }

                ioSendPci.dwProtocol = activeProtocol;

                ioSendPci.cbPciLength = Marshal.SizeOf(typeof(SCARD_IO_REQUEST));
                ReaderName = readerName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// SmartCard.Disconnect
        /// 
        /// This function disconnects the connection with the reader device. However, EstablishContext still need to be used.
        /// </summary>
        internal void Disconnect()
        {
            if (hCard != IntPtr.Zero)
            {
                ReaderName = null;
                SCardDisconnect(hCard, 0/* SCARD_LEAVE_CARD */);
                hCard = IntPtr.Zero;
            }
        }


        /// <summary>
        /// Get readers devices attached to the machine
        /// </summary>
        /// <returns></returns>
        internal string[] GetReaders()
        {
            List<string> readers = new List<string>();

            uint ret = 0;
            uint pcchReaders = 0;

            int pointer = -1;

            char nul = '\0';

            // First, we have to allocate enough space for all readers with :
            // SCardListReaders(hContext, null, null, ref pcchReaders);
            ret = SCardListReaders(hContext, null, null, ref pcchReaders);

            if (ret == 0x8010002E)  // SCARD_E_NO_READERS_AVAILABLE 
            {
                return new string[] { };
            }
            if (ret != 0)
                throw new Exception("SmartCard: SCardListReaders return 0x" + ret.ToString("X2"));

            // Allocate some space
            byte[] mszReaders = new byte[pcchReaders];

            // Real call to the SCardListReaders with the buffer.
            ret = SCardListReaders(hContext, null, mszReaders, ref pcchReaders);
            if (ret != 0)
                throw new Exception("SmartCard: SCardListReaders return 0x" + ret.ToString("X2"));

            ASCIIEncoding ascii = new ASCIIEncoding();
            string szReaders = ascii.GetString(mszReaders);
            int len = (int)pcchReaders;

            // The list is a nul-terminated multi-string list.
            if (len > 0)
            {
                while (szReaders[0] != nul)
                {
                    // Retrieve name of the reader from multi-string names.
                    pointer = szReaders.IndexOf(nul);

                    string readerName = szReaders.Substring(0, pointer);

                    readers.Add(readerName);

                    // Remove this reader name from the mult-string list and search for the next. => We loop until we havent read all readers
                    len = len - readerName.Length - 1;
                    szReaders = szReaders.Substring(pointer + 1, len);
                }
            }

            return readers.ToArray();
        }

        /// <summary>
        /// Write a specific bloc on the RFID card.
        /// </summary>
        /// <param name="blockNumber">Block to write</param>
        /// <param name="blockData">Data to write</param>
        /// <returns>True if successful</returns>
        internal bool WriteBlock(byte blockNumber, byte[] blockData)
        {
            byte[] bytes = new byte[] { 0xff, 0xd6, 0x00, blockNumber, 0x10,
                blockData[0], blockData[1], blockData[2], blockData[3], blockData[4], blockData[5], blockData[6], blockData[7],
                blockData[8], blockData[9], blockData[10], blockData[11], blockData[12], blockData[13], blockData[14], blockData[15]
            };
            byte[] res = Get(bytes);
            if (res != null)
            {
                byte sw1 = res[res.Length - 2];
                byte sw2 = res[res.Length - 1];

                if (sw1 == 0x90 && sw2 == 0x00)
                {
                    return true;
                }
                else
                {
                    throw new Exception("SmartCard: WriteBlock return sw1=" + sw1.ToString("X2") + " sw2=" + sw2.ToString("X2") + " (" + BytesToString(bytes) + ")");
                }
            }
            return false;
        }

        /// <summary>
        /// Read all blocks data on RFID card and parse them.
        /// </summary>
        /// <param name="patientId">Extracted patient ID</param>
        /// <param name="guid">Extracted GUID</param>
        /// <returns>True if successful</returns>
        internal bool ReadData(ref string patientId, ref Guid guid)
        {
            return Parse(ReadData(), ref patientId, ref guid);
        }

        private byte[] ReadData()
        {

            byte[] uid = GetUIDBytes();
            if (uid == null)
            {
                return null;
            }
            byte uidByte = 0xFB;
            if (uid != null && uid.Length > 0)
            {
                uidByte = uid[0];
            }
            byte[] keyData = new byte[] { uidByte, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] keyDataAlt = new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            LoadAuthenticationKey(0, keyData);
            LoadAuthenticationKey(1, keyDataAlt);

            byte[] res1 = new byte[MaxSize];

            int writeIndex = 0;
            for (byte sectorIndex = 1; sectorIndex < SectorCount; ++sectorIndex)
            {
                byte blockIndex = (byte)(sectorIndex * SectorSize);
                if (!Authentication(blockIndex, 0) && !Authentication(blockIndex, 1))
                {
                    return null;
                }

                for (byte i = 0; i < SectorSize - 1; i++)
                {
                    byte[] res = ReadBlock((byte)(blockIndex + i));
                    if (res == null)
                    {
                        return null;
                    }

                    int length = Math.Max(0, Math.Min(Guid.Empty.ToByteArray().Length - writeIndex, res.Length - 2));
                    for (; length < res.Length - 2 && res[length] != 0x00; length++) ;
                    Array.Copy(res, 0, res1, writeIndex, length);
                    writeIndex += length;

                    if (length < BlockSize)
                    {
                        // Last written block => Retunr to the caller
                        Array.Resize(ref res1, writeIndex);
                        return res1;
                    }
                }
            }
            return null; // Failed to find a null terminated buffer
        }

        /// <summary>
        /// Read a specified block on RFID card.
        /// </summary>
        /// <param name="blockNumber">Block to read</param>
        /// <returns>Data read from the block</returns>
        internal byte[] ReadBlock(byte blockNumber)
        {
            byte[] bytes = new byte[] { 0xff, 0xb0, 0x00, blockNumber, 0x10 };
            byte[] res = Get(bytes);

            if (res != null)
            {
                byte sw1 = res[res.Length - 2];
                byte sw2 = res[res.Length - 1];

                if (sw1 == 0x90 && sw2 == 0x00)
                {
                    return res;
                }
                else
                {
                    throw new Exception("SmartCard: ReadBlock return sw1=" + sw1.ToString("X2") + " sw2=" + sw2.ToString("X2") + " (" + BytesToString(bytes) + ")");
                }
            }
            return null;
        }

        internal bool Authentication(byte blockNumber, byte keyNumber)
        {
            byte[] bytes = new byte[]{ 0xff, 0x86, 0x00, 0x00, 0x05,
                    0x01, 0x00, blockNumber, 0x60, keyNumber };
            byte[] res = Get(bytes);

            if (res != null)
            {
                byte sw1 = res[res.Length - 2];
                byte sw2 = res[res.Length - 1];

                if (sw1 == 0x90 && sw2 == 0x00)
                {
                    return true;
                }
                else if (sw1 == 0x63 && sw2 == 0x00)
                {
                    return false;
                }
                else
                {
                    throw new Exception("SmartCard: Authentication return sw1=" + sw1.ToString("X2") + " sw2=" + sw2.ToString("X2") + " (" + BytesToString(bytes) + ")");
                }

            }

            return false;
        }

        internal bool LoadAuthenticationKey(byte keyNumber, byte[] key)
        {
            if (keyNumber > 0x01)
            {
                throw new Exception("Invalid key number");
            }
            if (key.Length != 0x06)
            {
                throw new Exception("Invalid key length");
            }

            byte[] bytes = new byte[] { 0xff, 0x82, 0x00, keyNumber, 0x06, key[0], key[1], key[2], key[3], key[4], key[5] };
            byte[] res = Get(bytes);

            if (res != null)
            {
                byte sw1 = res[res.Length - 2];
                byte sw2 = res[res.Length - 1];

                if (sw1 == 0x90 && sw2 == 0x00)
                {
                    return true;
                }
                else
                {
                    throw new Exception("SmartCard: LoadAuthenticationKey return sw1=" + sw1.ToString("X2") + " sw2=" + sw2.ToString("X2") + " (" + BytesToString(bytes) + ")");
                }
            }

            return false;
        }

        internal string GetUID()
        {
            byte[] uid = GetUIDBytes();
            if (uid != null)
            {
                return BytesToString(uid);
            }
            return null;
        }

        internal byte[] GetUIDBytes()
        {
            byte[] bytes = new byte[] { 0xff, 0xca, 0x00, 0x00, 0x00 };
            byte[] res = Get(bytes);

            if (res != null)
            {
                byte sw1 = res[res.Length - 2];
                byte sw2 = res[res.Length - 1];

                if (sw1 == 0x90 && sw2 == 0x00)
                {
                    return res;
                }
                else if (sw1 == 0x63 && sw2 == 0x00)
                {
                    // Failed
                    return null;
                }
                else
                {
                    throw new Exception("SmartCard: GetUID return sw1=" + sw1.ToString("X2") + " sw2=" + sw2.ToString("X2") + " (" + BytesToString(bytes) + ")");
                }
            }
            return null;
        }

        internal string GetFirmware()
        {
            byte[] bytes = new byte[] { 0xFF, 0x00, 0x48, 0x00, 0x00 };
            byte[] res = Get(bytes);

            if (res != null)
            {
                return Encoding.ASCII.GetString(res, 0, res.Length);
            }
            return null;
        }


        //*******************
        // PRIVATE METHODS
        //*******************

        /// <summary>
        /// 	  Method SmartCard.Get
        /// 
        /// 	  Description 
        ///     Initiate a new order on a specific result.
        ///     
        ///     
        /// </summary>
        /// <param name="pbSendBuffer"></param>
        /// <returns></returns>
        private byte[] Get(byte[] pbSendBuffer)
        {
            int SendBuffLen = pbSendBuffer.Length;
            ioRecv.cbPciLength = 0xFF;
            byte[] RecvBuff = new byte[ioRecv.cbPciLength];
            int RecvBuffLen = RecvBuff.Length;
            uint ret;
            ret = SCardTransmit(hCard, ref ioSendPci, pbSendBuffer, SendBuffLen, ref ioRecv, RecvBuff, ref RecvBuffLen);

            if (ret == 0)
            {
                Array.Resize(ref RecvBuff, RecvBuffLen);
                return RecvBuff;
            }
            else if (ret == 0x80100069)  // SCARD_W_REMOVED_CARD
            {
                // La carte a ete retirer du champ
                return null;
            }
            else
                throw new Exception("SmartCard: SCardTransmit return 0x" + ret.ToString("X2") + " (" + BytesToString(pbSendBuffer) + ")");
        }

        internal static string BytesToString(byte[] data)
        {
            string str = "";
            for (int i = 0; i < data.Length - 2; ++i)
            {
                str += data[i].ToString("X2");
            }
            return str;
        }

        /// <summary>
        /// Parse raw data extract from RFID card
        /// </summary>
        /// <param name="data">Raw data to parse</param>
        /// <param name="patientId">Return extracted patient ID</param>
        /// <param name="guid">Return extracted GUID</param>
        /// <returns>False if data is null, empty or with incorrect size, otherwise, it returns true</returns>
        internal static bool Parse(byte[] data, ref String patientId, ref Guid guid)
        {
            int guidLength = Guid.Empty.ToByteArray().Length;
            if (data == null || data.Length < guidLength + 1)
            {
                patientId = null;
                guid = Guid.Empty;
                return false;
            }

            byte[] guidData = new byte[guidLength];
            Array.Copy(data, 0, guidData, 0, guidLength);
            guid = new Guid(guidData);
            patientId = System.Text.Encoding.ASCII.GetString(data, guidLength, data.Length - guidLength);
            return true;
        }

        /// <summary>
        /// Read data on RFID card.
        /// </summary>
        /// <param name="patientId">Extracted patient ID</param>
        /// <param name="guid">Extracted GUID</param>
        /// <returns>True if successful</returns>
        internal static bool Read(ref String patientId, ref Guid guid)
        {
            return Parse(Read(), ref patientId, ref guid);
        }

        private static byte[] Read()
        {
            SmartCard card = new SmartCard();

            try
            {
                card.EstablishContext();

                string[] readers = card.GetReaders();

                if (readers.Length > 0 && card.Connect(readers[0]))
                {
                    return card.ReadData();
                }
            }
            finally
            {
                card.Disconnect();
                card.ReleaseContext();
            }
            return null;
        }

        /// <summary>
        /// Write data on RFID card.
        /// </summary>
        /// <param name="patientId">Patient ID to write</param>
        /// <param name="guid">GUID to write</param>
        /// <returns>Flase if write failed, true if successful</returns>
        internal static bool Write(String patientId, Guid guid)
        {
            if (String.IsNullOrEmpty(patientId))
            {
                throw new ArgumentNullException("Patient ID is null or empty");
            }

            if (guid == Guid.Empty)
            {
                throw new Exception("GUID is empty");
            }

            byte[] guidData = guid.ToByteArray();
            byte[] patientIdData = Encoding.ASCII.GetBytes(patientId);

            if (patientIdData.Length + guidData.Length + 1 > MaxSize)
            {
                throw new Exception("Patient ID incorrect size: " + patientIdData.Length + " bytes");
            }

            byte[] data = new byte[guidData.Length + patientIdData.Length + 1];
            Array.Copy(guidData, 0, data, 0, guidData.Length);
            Array.Copy(patientIdData, 0, data, guidData.Length, patientIdData.Length);
            data[data.Length - 1] = 0x00;

            return Write(data);
        }

        /// <summary>
        /// Clear data on RFID card.
        /// </summary>
        /// <returns>Flase if write failed, true if successful</returns>
        internal static bool Clear()
        {
            return Write(new byte[MaxSize], true);
        }

        /// <summary>
        /// Write data on RFID card.
        /// </summary>
        /// <param name="data">Data to write</param>
        /// <param name="inverseKey">Inverse authentication keys</param>
        /// <returns>Flase if write failed, true if successful</returns>
        private static bool Write(byte[] data, bool inverseKey = false)
        {
            SmartCard card = new SmartCard();

            try
            {
                if (data.Length > MaxSize)
                {
                    throw new Exception("Data size greater than max size");
                }

                card.EstablishContext();

                string[] readers = card.GetReaders();

                if (readers.Length > 0 && card.Connect(readers[0]))
                {
                    byte[] uid = card.GetUIDBytes();
                    byte uidByte = 0xFB;
                    if (uid != null && uid.Length > 0)
                    {
                        uidByte = uid[0];
                    }
                    byte[] keyData = new byte[] { uidByte, 0x00, 0x00, 0x00, 0x00, 0x00 };
                    byte[] keyDataAlt = new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
                    card.LoadAuthenticationKey(inverseKey ? (byte)1 : (byte)0, keyData);
                    card.LoadAuthenticationKey(inverseKey ? (byte)0 : (byte)1, keyDataAlt);

                    int offset = 0;
                    for (byte sectorIndex = 1; sectorIndex < SectorCount; ++sectorIndex)
                    {
                        byte blockIndex = (byte)(sectorIndex * SectorSize);

                        if (inverseKey)
                        {
                            if (false == Authenticate(card, blockIndex, keyDataAlt, keyData))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (false == Authenticate(card, blockIndex, keyData, keyDataAlt))
                            {
                                return false;
                            }
                        }

                        for (byte i = 0; i < SectorSize - 1; i++)
                        {
                            byte[] blockData = new byte[BlockSize];

                            Array.Copy(data, offset, blockData, 0, Math.Min(BlockSize, data.Length - offset));

                            if (!card.WriteBlock((byte)(blockIndex + i), blockData))
                            {
                                return false;
                            }

                            offset += BlockSize;

                            if (offset >= data.Length)
                            {
                                return true;
                            }
                        }

                    }
                }
            }
            finally
            {
                card.Disconnect();
                card.ReleaseContext();
            }

            return false;
        }

        private static bool Authenticate(SmartCard smartCard, byte blockIndex, byte[] key0, byte[] key1)
        {
            if (key0.Length != 6)
            {
                throw new Exception("Key 0 invalid length");
            }
            if (key1.Length != 6)
            {
                throw new Exception("Key 1 invalid length");
            }

            if (false == smartCard.Authentication(blockIndex, 0))
            {
                if (false == smartCard.Authentication(blockIndex, 1))
                {
                    return false;
                }

                byte[] keyBlockData = new byte[BlockSize];
                Array.Copy(key0, keyBlockData, key0.Length);
                keyBlockData[key0.Length] = 0xff;
                keyBlockData[key0.Length + 1] = 0x07;
                keyBlockData[key0.Length + 2] = 0x80;

                if (false == smartCard.WriteBlock((byte)(blockIndex + 3), keyBlockData))
                {
                    return false;
                }

                if (false == smartCard.Authentication(blockIndex, 0))
                {
                    return false;
                }

            }

            return true;
        }

    }
}
