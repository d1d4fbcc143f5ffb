using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace HDProtocol
{
    public class BaseUpgradeMsg : HDMsg
    {
        /***
         * This event can be registered to in order to receive messages about the upload progress. The ints are
         * percentages 1-100. <br />
         */
        public delegate void UploadEvent(int progress);
        public event UploadEvent UploadProgress;

        /**
         * This event is called when the sensor should be reset. Microwave functions might require a call back later.
         * INT is used to indicate delay. delay < 0 means reset and pop up window continue asking to reset. delay = 0
         * means to reset and be silent. delay > 0 means to reset and then sleep for delay milli-seconds afterwards.
        */
        public delegate void ResetEvent(int delay);
        public event ResetEvent SensorReset;

        protected byte[] _dataArr;
        protected bool _dataReady;

        public static uint CRC_32_INITIAL_CRC_VAL = 0xFFFFFFFF;
        public static int MAX_BYTES_PER_MSG = 240;

        private uint[] _crcTable;
        public BaseUpgradeMsg()
        {
            RequestPacket.Payload.MsgSubID = 0;
            HDDriver.CancelUpload = false;

            _crcTable = new uint[256];
            GenerateCrc32Table();
        }

        public bool IsDataArrCRCValid
        {
            get
            {
                uint incomingCRC = 0x0;
                if (_dataArr.Length > 4)
                {
                    incomingCRC = (uint)(_dataArr[_dataArr.Length - 4] << 24);
                    incomingCRC += (uint)(_dataArr[_dataArr.Length - 3] << 16);
                    incomingCRC += (uint)(_dataArr[_dataArr.Length - 2] << 8);
                    incomingCRC += (uint)(_dataArr[_dataArr.Length - 1]);
                }

                uint expectedCRC = CalculateCRC32();

                if (incomingCRC == expectedCRC)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// This field is a read-only property that can be queried to determine if the firmware image has
        /// been read into memory and is ready to upload to the Smart HD.
        /// </summary>
        public bool IsDataReady
        {
            get
            {
                return _dataReady;
            }
        }

        /// <summary>
        /// This property is used to store the current sensor digital version which is used when we receive a new
        /// sensor upgrade.  If the current board is HD, and new image is not HD_X, we need to reset board version
        /// to 1.3.
        /// </summary>
        public string SensorDigitalVersion
        {
            get;
            set;
        }

        /// <summary>
        /// This property is to indicate whether we will need to reset sensor version in the middle of sensor upgrade
        /// because we are converting sensor to HD_X
        /// </summary>
        public bool NeedToResetBoardInfo
        {
            get;
            set;
        }

        /// <summary>
        /// This property is used to record whether it is a transceiver or not
        /// </summary>
        public bool IsTranceiver
        {
            get;
            set;
        }


        /**
         * This method reads the file from the stream into a byte array which is donwloaded to the Smart HD Sensor flash firmware image.
         * 
         * @param stream is the input stream that will receive the file.
         * @return true if the stream is opened and read successfully and false if not.
         */
        public bool StoreData(System.IO.Stream stream)
        {
            if (stream == null || stream.Length < 4)
                return false;

            _dataArr = new byte[stream.Length];

            int byteIn = 0;
            for (int i = 0; i < _dataArr.Length; i++)
            {
                byteIn = stream.ReadByte();
                if (byteIn != -1)
                    _dataArr[i] = ((byte)byteIn);
            }

            return true;
        }

        /**
         * This field is required for this upgrade message.
         * 
         * @return true if the message transaction succeeds. False if not. This means a good connection existed between the PC and
         * the Smart HD. It doesn't necessarily mean the upload of the firmware data.
         */
        public bool Upload()
        {
            bool bRet = false;
            if (_dataArr == null || !IsDataArrCRCValid)
                return false;

            int maxRetriesOccured = 0;

            //Turn pushing off for new Wizard code until we receive a checksum from the Sensor's final flash message.
            GlobalPushEnableDisableMsg globalPushEnableDisableMsg = new GlobalPushEnableDisableMsg(AccessType.write);
            globalPushEnableDisableMsg.Communicate();

            //Check external sensor type 
            if (SensorDigitalVersion != null && !SensorDigitalVersion.EndsWith("0"))
            {
                if ((SensorDigitalVersion == "20014404") || (SensorDigitalVersion == "20014401") || SensorDigitalVersion.Contains("20014"))
                    ChangeRFBoardInfo(false, true);
            }

            bool bIsTranceiverBoard = IsTranceiverBoard();

            int numMsgs = _dataArr.Length / MAX_BYTES_PER_MSG + 1;
            int byteLoc = 0;
            int percentDone = 0;
            RequestPacket.Payload.MsgSubID = 0;

            for (int i = 0x0; i < numMsgs; i++)
            {
                RequestPacket.Header.Sequence = (byte)i;

                if (i == numMsgs - 1)
                {
                    //last msg.
                    RequestPacket.Payload.MsgSubID = 2;
                    if (SensorReset != null)
                        SensorReset(20000);

                    AddedTimeout = 20000;
                }

                else if (i > 0)
                {
                    if (SensorDigitalVersion != null && NeedToResetBoardInfo)
                        ChangeRFBoardInfo(true, false);

                    RequestPacket.Payload.MsgSubID = 1; //middle flash msg.
                }



                int msgStartLoc = byteLoc;
                byte[] dataBt = null;
                if (numMsgs == 1)
                {
                    RequestPacket.Payload.MsgSubID = 3;//request for only one flash msg, need to sleep 20 seconds
                    AddedTimeout = 20000;

                    dataBt = new byte[_dataArr.Length];
                    _dataArr.CopyTo(dataBt, 0);
                }

                else
                {
                    dataBt = new byte[Math.Min(_dataArr.Length - byteLoc, MAX_BYTES_PER_MSG)];

                    int intVersion = 0;

                    try
                    {
                        string firstTwoChars;
                        if (SensorDigitalVersion.EndsWith("0"))
                            firstTwoChars = SensorDigitalVersion.Substring(0, 3);
                        else
                            firstTwoChars = SensorDigitalVersion.Substring(0, 2);

                        intVersion = Int32.Parse(firstTwoChars);
                    }

                    catch (Exception)
                    {
                    }
                    bool switchToTranceiverDLC = false;
                    switchToTranceiverDLC = intVersion > 20 & RequestPacket.Payload.MsgSubID == 0 & bIsTranceiverBoard;
                    if (switchToTranceiverDLC)
                    {
                        dataBt[0] = 0x54; //'T'
                        dataBt[1] = 0x58; //'X'
                        dataBt[2] = 0x43; //'C'
                        dataBt[3] = 0x56; //'V'
                        dataBt[4] = 0x52; //'R'

                        for (int m = 0, incomingLoc = 5; incomingLoc < dataBt.Length && m < _dataArr.Length; incomingLoc++)
                            dataBt[incomingLoc] = _dataArr[m++];

                        byteLoc = dataBt.Length - 5;
                        numMsgs = (_dataArr.Length + 5) / MAX_BYTES_PER_MSG + 1;
                    }

                    else
                    {
                        for ( int j =0; j < dataBt.Length; j++)
                            dataBt[j] = _dataArr[j + byteLoc];

                        byteLoc = byteLoc + dataBt.Length;
                    }
                }

                RequestPacket.Payload = new Z1Payload(RequestPacket.Payload.Mode, RequestPacket.Payload.MsgID, RequestPacket.Payload.MsgSubID,
                     (byte)RequestPacket.Payload.Access, dataBt);

                int maxRetries = 0;
                bRet = false;
                float percentOfGlobalProcess = ((float)i / (float)numMsgs) * 100;

                if (percentOfGlobalProcess > percentDone + 1)
                {
                    percentDone = (int)percentOfGlobalProcess;
                    if (UploadProgress != null)
                        UploadProgress(percentDone);

                }

                //Enable sending message again to the sensor for retransmission, and retransmit only
                //upto a maximum number of messages, then quit
                while (maxRetries < 10 && bRet == false)
                {

                    bRet = Communicate();
                    if (MessageResult == 61)
                    {
                        byteLoc = msgStartLoc;
                        i--;
                        break;
                    }

                    else if (MessageResult == 6)
                    {
                        bRet = false;
                    }

                    else if (MessageResult == 4)
                    {
                        bRet = false;
                    }

                    maxRetries++;
                    if (!bRet && maxRetries < 10)
                    {
                        if (maxRetries > maxRetriesOccured)
                            maxRetriesOccured = maxRetries;

                        HDDriver.SequenceNumber = (byte)(RequestPacket.Header.Sequence - 1);
                        System.Threading.Thread.Sleep(300);
                    }

                    if (HDDriver.CancelUpload)
                        break;
                }

                if (!bRet)
                    break;

                else
                {
                    if (HDDriver.CancelUpload)
                    {
                        bRet = false;
                        break;
                    }

                }
            }

            return bRet;
        }

        public uint CalculateCRC32()
        {
            uint CRC = CRC_32_INITIAL_CRC_VAL;

            uint tempLong = 0;
            uint exit = 0;
            Byte tableIndex;
            for (int j = 0; j < _dataArr.Length - 4; j += 4)
            {
                tempLong = (uint)_dataArr[j] << 24;
                exit = (uint)(tempLong & 0xFF000000);

                tempLong = (uint)(_dataArr[j + 1]) << 16;
                exit += (tempLong & 0x00FF0000);

                tempLong = (uint)(_dataArr[j + 2]) << 8;
                exit += (tempLong & 0x0000FF00);

                tempLong = (uint)_dataArr[j + 3];
                exit += (tempLong & 0x000000FF);

                tableIndex = (Byte)(CRC ^ exit);
                tableIndex = (Byte)(tableIndex & 0xFF);

                CRC = CRC >> 8 & 0x00FFFFFF;
                CRC = CRC ^ _crcTable[tableIndex];
                exit = exit >> 8 & 0x00FFFFFF;

                tableIndex = (Byte)(CRC ^ exit);
                tableIndex = (Byte)(tableIndex & 0xFF);

                CRC = CRC >> 8 & 0x00FFFFFF;
                CRC = CRC ^ _crcTable[tableIndex];
                exit = exit >> 8 & 0x00FFFFFF;

                tableIndex = (Byte)(CRC ^ exit);
                tableIndex = (Byte)(tableIndex & 0xFF);

                CRC = CRC >> 8 & 0x00FFFFFF;
                CRC = CRC ^ _crcTable[tableIndex];
                exit = exit >> 8 & 0x00FFFFFF;

                tableIndex = (Byte)(CRC ^ exit);
                tableIndex = (Byte)(tableIndex & 0xFF);

                CRC = CRC >> 8 & 0x00FFFFFF;
                CRC = CRC ^ _crcTable[tableIndex];
            }

            return CRC;
        }

        private void GenerateCrc32Table()
        {
            uint i, j;
            uint testVal;
            uint polynomial = 0xEDB88320;

            for (i = 0; i < 256; i++)
            {
                testVal = i;
                for (j = 8; j > 0; j--)
                {
                    if ((testVal & 1) != 0)
                    {
                        testVal = testVal >> 1;
                        testVal = testVal & 0x7FFFFFFF;
                        testVal = testVal ^ polynomial;
                    }

                    else
                    {
                        //no xor required
                        testVal = testVal >> 1;
                        testVal = testVal & 0x7FFFFFFF;
                    }
                }

                _crcTable[i] = testVal;
            }

        }

        private bool ChangeRFBoardInfo(bool isRfBoardTxcvr, bool reboot)
        {
            RFHardwareInfoMsg rfInfoMessage = new RFHardwareInfoMsg(AccessType.read);
            if (rfInfoMessage.Communicate() && !rfInfoMessage.Error)
            {
                rfInfoMessage.RequestPacket.Payload.Data = rfInfoMessage.ResponsePacket.Payload.Data;
                if (isRfBoardTxcvr)
                    rfInfoMessage.RFBoardType = "HD_TRANSCEIVER";
                else
                    rfInfoMessage.RFBoardType = "HD_TTTTTTTTTTT";

                rfInfoMessage.RequestPacket.Payload.Access = AccessType.write;
                rfInfoMessage.RequestPacket.Payload.MsgSubID = (byte)0xA6;
                if (rfInfoMessage.Communicate() && !rfInfoMessage.Error)
                {
                    NeedToResetBoardInfo = false;

                    if (!isRfBoardTxcvr) //Need to revert back to HD_TTTTTTTTTTT
                        NeedToResetBoardInfo = true;

                    if (reboot)
                    {
                        //MUST Reboot to sync up RF H2ware infomration
                        RebootSensorMsg rebootMessage = new RebootSensorMsg();
                        rebootMessage.Communicate();
                        Cursor.Current = Cursors.WaitCursor;
                        System.Threading.Thread.Sleep(4000);
                        Cursor.Current = Cursors.Default;
                    }

                    return true;
                }
            }

            return false;
        }

        private bool IsTranceiverBoard()
        {
            RFHardwareInfoMsg rfInfoMessage = new RFHardwareInfoMsg(AccessType.read);
            if (rfInfoMessage.Communicate() && !rfInfoMessage.Error && rfInfoMessage.RFBoardType.Contains("HD_TRANSCEIVER\0"))
                return true;

            return false;
        }


    }
}
