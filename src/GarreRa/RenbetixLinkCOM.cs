using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;

namespace GarreRa
{
    /// <summary>
    /// Serial link to the dongle. Frames are 0x5B header, two command bytes, a payload length, the
    /// payload, a checksum and a 0x2A tail. Replies start with 0x5D.
    /// </summary>
    public class RenbetixLinkCOM : IDisposable
    {
        public string portName;
        public bool IsExistDongle;//True:if Exist the LPC port device
        private SerialPort sp;
        public bool ENABLE_LOG;
        public bool IsEncrypted;
        public bool IsOpen;
        public TextBoxBase log;
        public string moduleID;
        public string moduleSN;
        public string moduleFV;
        public string moduleBLV;
        public byte moduleFWStatus;
        public byte[] SendBA;
        public byte[] RecievedBA;
        public int success_waitms = 0;
        public List<string[]> currList;
        public string CurrSetting;
        public string _File_Tag;
        public string _File_HeaderSize;
        public string _File_FormatVersion;
        public string _File_Information;
        public string _File_DataSize;
        public string NL_vid = "10C4";
        public string NL_pid = "89A8";
        public string NL_sn = "";
        public string SendStr = "";
        public string RecievedStr = "";
        public string CurrMessage = "";
        private const string DeviceName = "RenbetixLink (USB BOOT LOADER)";
        private const string DeviceVersion = "H.1";
        private const int ReadTimeOut = 1000;//unit:ms

        #region Log Format 

        //Log Foramt
        private const string DTFMT = "HH:mm:ss.fff";

        /// <summary>
        /// Stamps CurrMessage with the current time in DTFMT.
        /// </summary>
        public string GetCurrMessage()
        {
            return "[" + DateTime.Now.ToString(DTFMT) + "] " + CurrMessage;
        }

        #endregion

        public RenbetixLinkCOM()
        {
            try
            {
                // Lookup errors are swallowed. If the primary PID finds no port, the secondary PID
                // is tried and kept in NL_pid.
                portName = RenbetixLinkUtil.GetRenbetixLinkCOMPort(NL_vid, NL_pid, ref NL_sn);
                //if can't find the LPC COM port by input the specific PID , SearchOtherLPCPID
                if (portName.Length == 0 && RenbetixLinkUtil.SecondaryDonglePID.Length > 0)
                {
                    NL_pid = RenbetixLinkUtil.SecondaryDonglePID;
                    portName = RenbetixLinkUtil.GetRenbetixLinkCOMPort(NL_vid, NL_pid, ref NL_sn);
                }
            }
            catch
            { }
            InitComPort(portName);
        }

        public RenbetixLinkCOM(string aPortName)
        {
            portName = aPortName;
            InitComPort(aPortName);
        }

        //InitComPort
        private void InitComPort(string validPortName)
        {
            // An empty name leaves sp null and IsExistDongle false. Every method but Dispose then
            // needs sp, so callers check IsExistDongle first.
            if (validPortName == "") { return; }
            IsExistDongle = true;
            sp = new SerialPort();
            sp.PortName = validPortName;
            // 19200 baud, 8N1. DTR stays low except in GetDeviceInfoBySetDTR.
            sp.BaudRate = 19200;
            sp.Parity = Parity.None;
            sp.DataBits = 8;
            sp.StopBits = StopBits.One;
            sp.DtrEnable = false;
            moduleID = "";
            moduleSN = "";
            moduleFV = "";
            moduleBLV = "";
        }

        //GetDTR
        public bool GetDTR()
        {
            return sp.DtrEnable;
        }

        //SetDTR
        public bool SetDTR(Boolean b)
        {
            try
            {
                sp.DtrEnable = b;
                return true;
            }
            catch
            {
                return false;
            }
        }

        //Connect
        public bool Connect()
        {
            bool IsSuccess = false;
            if (portName == "")
            {
                WriteLog("You can't connect to the kit before set the portName!", ENABLE_LOG);
                return IsSuccess;
            }
            try
            {
                sp.PortName = portName;
                IsOpen = false;

                // Reopening closes first and waits 200 ms so the driver releases the port before
                // Open.
                if (sp.IsOpen)
                {
                    sp.DtrEnable = false;
                    sp.Close();
                    WriteLog(".Close COM Port.", ENABLE_LOG);
                    //Close
                    Waitms(200);//0.2S
                }

                sp.ReadTimeout = ReadTimeOut;
                sp.Open();
                sp.DtrEnable = false;
                // Drops bytes left from before this connection so the first read starts at a fresh
                // frame.
                sp.DiscardInBuffer();
                WriteLog(".Open COM Port.", ENABLE_LOG);
                IsOpen = true;
                IsSuccess = true;
            }
            catch (System.Exception ex)
            {
                string strErr = "Connect to the dongle fail! " + ex.Message;
                WriteLog(strErr, ENABLE_LOG);

                if (sp != null)
                {
                    // If Open itself failed the port is already closed and there is nothing to
                    // undo.
                    if (!sp.IsOpen) { return IsSuccess; }

                    sp.DtrEnable = false;
                    sp.Close();
                    WriteLog("...Close COM Port.", ENABLE_LOG);
                    //Close
                    Waitms(200);//0.2S
                }
            }
            return IsSuccess;
        }

        //先設定 Com Port 再進行互動
        public bool Connect(string comPort)
        {
            bool IsSuccess = false;
            // sp.PortName is set before the empty check, so sp must already exist.
            sp.PortName = comPort;
            portName = comPort;

            if (portName == "")
            {
                WriteLog("You can't connect to the kit before set the portName!", ENABLE_LOG);
                return IsSuccess;
            }

            IsSuccess = Connect();

            return IsSuccess;
        }

        /// <summary>
        /// Drops trailing zero bytes, e.g. {5B,01,00,00} gives {5B,01}. All-zero or empty input
        /// gives an empty array.
        /// </summary>
        public byte[] TrimZeroEnd(byte[] input)
        {
            List<byte> baList = new List<byte>();
            int index = -1;

            for (int i = input.Length - 1; i >= 0; i--)
            {
                if (input[i] != 0)
                {
                    index = i;
                    break;
                }
            }

            for (int i = 0; i <= index; i++)
            {
                baList.Add(input[i]);
            }

            return baList.ToArray();
        }

        /// <summary>
        /// Concatenates, input1 first.
        /// </summary>
        public byte[] CombindByteArray(byte[] input1, byte[] input2)
        {
            List<byte> baList = new List<byte>();

            foreach (byte b in input1)
            {
                baList.Add(b);
            }

            foreach (byte b in input2)
            {
                baList.Add(b);
            }

            return baList.ToArray();
        }

        //選用
        private byte[] GetDeviceInfoByReset()
        {
            // Resets the device and parses the info frame it replies with. If the first read is
            // invalid, a second read is appended in case the frame arrived split. If that is still
            // invalid, one last read after 166 ms replaces everything.
            byte[] ReceiveBA = null;
            //初始化 底板資訊
            moduleID = "";
            moduleSN = "";
            moduleFV = "";
            moduleBLV = "";
            moduleFWStatus = 0x00;
            //connect
            if (!IsOpen)
                this.Connect();

            if (IsOpen)
            {
                ReceiveBA = ResetDevice();
                bool IsValidData = RenbetixLinkUtil.IsValidDataFormat(ReceiveBA);
                if (IsValidData == true)
                {
                    byte[] idBA = new byte[7];
                    byte[] snBA = new byte[4];
                    // Info layout: bytes 4-10 ID, 11-14 SN, 15 beta number, 16 minor, 17 major, 18
                    // firmware status. At least 19 bytes are needed.
                    System.Array.Copy(ReceiveBA, 4, idBA, 0, 7);
                    System.Array.Copy(ReceiveBA, 11, snBA, 0, 4);

                    // Major comes from byte 17 and minor from byte 16. For example 2 and 5 give
                    // "2.5", and byte 15 = 3 makes it "2.5.3(Beta)".
                    string iFV = ReceiveBA[17].ToString() + "." + ReceiveBA[16].ToString();

                    moduleID = RenbetixLinkUtil.ByteArray2HEXString(idBA);
                    moduleSN = RenbetixLinkUtil.ByteArray2HEXString(snBA);

                    if (ReceiveBA[15] == 0)
                    {
                        moduleFV = iFV;
                    }
                    else
                    {
                        moduleFV = iFV + "." + ReceiveBA[15].ToString() + "(Beta)";
                    }

                    moduleFWStatus = ReceiveBA[18];
                    CurrSetting = RenbetixLinkUtil.ByteArray2HEXString(ReceiveBA);

                    CurrMessage = "GetDeviceInfoBySetDTR() : Recieved Data is valid!" + RenbetixLinkUtil.ByteArray2HEXString(ReceiveBA);
                }
                else
                {
                    byte[] RecievedBA2 = RecievedData();
                    RecievedBA2 = TrimZeroEnd(RecievedBA2);
                    // If the second read is empty, trailing zeros are trimmed from the first read
                    // instead of appending.
                    if (RecievedBA2.Length == 0)
                        ReceiveBA = TrimZeroEnd(ReceiveBA);
                    else
                        ReceiveBA = CombindByteArray(ReceiveBA, RecievedBA2);

                    CurrMessage = "Try recieve data: " + RenbetixLinkUtil.ByteArray2HEXString(ReceiveBA);
                    IsValidData = RenbetixLinkUtil.IsValidDataFormat(ReceiveBA);
                    if (!IsValidData)
                    {
                        Waitms(166);
                        ReceiveBA = RecievedData();

                        CurrMessage = "Try recieve data: " + RenbetixLinkUtil.ByteArray2HEXString(ReceiveBA);
                        IsValidData = RenbetixLinkUtil.IsValidDataFormat(ReceiveBA);
                    }

                    if (IsValidData)
                    {
                        byte[] idBA = new byte[7];
                        byte[] snBA = new byte[4];
                        System.Array.Copy(ReceiveBA, 4, idBA, 0, 7);
                        System.Array.Copy(ReceiveBA, 11, snBA, 0, 4);

                        string iFV = ReceiveBA[17].ToString() + "." + ReceiveBA[16].ToString();

                        moduleID = RenbetixLinkUtil.ByteArray2HEXString(idBA);
                        moduleSN = RenbetixLinkUtil.ByteArray2HEXString(snBA);

                        if (ReceiveBA[15] == 0)
                        {
                            moduleFV = iFV;
                        }
                        else
                        {
                            moduleFV = iFV + "." + ReceiveBA[15].ToString() + "(Beta)";
                        }

                        moduleFWStatus = ReceiveBA[18];
                        CurrSetting = RenbetixLinkUtil.ByteArray2HEXString(ReceiveBA);

                        CurrMessage = "GetDeviceInfoBySetDTR() : Recieved Data is valid!" + RenbetixLinkUtil.ByteArray2HEXString(ReceiveBA);
                    }
                    else
                    {
                        // On failure DTR is lowered and CurrSetting cleared.
                        SetDTR(false);
                        CurrSetting = "";
                        CurrMessage = "GetDeviceInfoBySetDTR Fail!";
                    }
                }
            }
            return ReceiveBA;
        }

        //透過 SetDTR 並且獲取訊息
        private byte[] GetDeviceInfoBySetDTR()
        {
            byte[] ReceiveBA = null;
            //初始化 底板資訊
            moduleID = "";
            moduleSN = "";
            moduleFV = "";
            moduleBLV = "";
            moduleFWStatus = 0x00;
            //connect
            if (!IsOpen)
                this.Connect();

            if (IsOpen)
            {
                // Raising DTR is what this method waits on. It busy-polls up to 3 s for the first
                // byte.
                SetDTR(true);
                int waitSec = 3;
                DateTime tmEnd = DateTime.Now.AddSeconds(waitSec);
                while (DateTime.Now <= tmEnd)
                {
                    //等待只要開始出現
                    if (sp.BytesToRead > 0)
                    {
                        // At 19200 baud one byte takes about 0.52 ms, so 17 ms lets roughly 32
                        // more bytes arrive before reading.
                        Waitms(17);
                        break;
                    }
                }

                int count = sp.BytesToRead;
                byte[] ReadBA = new byte[count];
                sp.Read(ReadBA, 0, ReadBA.Length);
                ReceiveBA = ReadBA;

                bool IsValidData = RenbetixLinkUtil.IsValidDataFormat(ReceiveBA);

                // Up to two retries 166 ms apart. Each retry replaces the earlier bytes rather
                // than appending.
                if (!IsValidData)
                {
                    Waitms(166);
                    count = sp.BytesToRead;
                    ReadBA = new byte[count];
                    sp.Read(ReadBA, 0, ReadBA.Length);
                    ReceiveBA = ReadBA;
                    IsValidData = RenbetixLinkUtil.IsValidDataFormat(ReceiveBA);
                    if (!IsValidData)
                    {
                        Waitms(166);
                        count = sp.BytesToRead;
                        ReadBA = new byte[count];
                        sp.Read(ReadBA, 0, ReadBA.Length);
                        ReceiveBA = ReadBA;
                        IsValidData = RenbetixLinkUtil.IsValidDataFormat(ReceiveBA);
                    }

                    if (IsValidData)
                    {
                        // Parse errors are swallowed, and this path returns without setting
                        // CurrMessage.
                        try
                        {
                            byte[] idBA = new byte[7];
                            byte[] snBA = new byte[4];
                            System.Array.Copy(ReceiveBA, 4, idBA, 0, 7);
                            System.Array.Copy(ReceiveBA, 11, snBA, 0, 4);

                            string iFV = ReceiveBA[17].ToString() + "." + ReceiveBA[16].ToString();

                            moduleID = RenbetixLinkUtil.ByteArray2HEXString(idBA);
                            moduleSN = RenbetixLinkUtil.ByteArray2HEXString(snBA);

                            if (ReceiveBA[15] == 0)
                            {
                                moduleFV = iFV;
                            }
                            else
                            {
                                moduleFV = iFV + "." + ReceiveBA[15].ToString() + "(Beta)";
                            }

                            moduleFWStatus = ReceiveBA[18];
                            CurrSetting = RenbetixLinkUtil.ByteArray2HEXString(ReceiveBA);
                        }
                        catch (Exception)
                        {

                        }

                        return ReceiveBA;
                    }
                }

                // Reached when the first read was valid or both retries failed.
                if (IsValidData)
                {
                    #region step.1 : Parse the device Information
                    byte[] idBA = new byte[7];
                    byte[] snBA = new byte[4];
                    System.Array.Copy(ReceiveBA, 4, idBA, 0, 7);
                    System.Array.Copy(ReceiveBA, 11, snBA, 0, 4);

                    string iFV = ReceiveBA[17].ToString() + "." + ReceiveBA[16].ToString();

                    moduleID = RenbetixLinkUtil.ByteArray2HEXString(idBA);
                    moduleSN = RenbetixLinkUtil.ByteArray2HEXString(snBA);

                    if (ReceiveBA[15] == 0)
                    {
                        moduleFV = iFV;
                    }
                    else
                    {
                        moduleFV = iFV + "." + ReceiveBA[15].ToString() + "(Beta)";
                    }

                    moduleFWStatus = ReceiveBA[18];
                    CurrSetting = RenbetixLinkUtil.ByteArray2HEXString(ReceiveBA);

                    CurrMessage = "GetDeviceInfoBySetDTR() : Recieved Data is valid!" + RenbetixLinkUtil.ByteArray2HEXString(ReceiveBA);
                    #endregion
                }
                else
                {
                    SetDTR(false);
                    CurrSetting = "";
                    CurrMessage = "GetDeviceInfoBySetDTR Fail!";
                }
            }
            return ReceiveBA;
        }

        //EnterFactoryMode
        public bool EnterFactoryMode()
        {
            // Success means only that the request was sent; the reply is not checked.
            bool IsSuccess = false;

            //1.GetDeiceInfo
            byte[] GetDeviceInfoBA = GetDeviceInfoBySetDTR();

            if (!RenbetixLinkUtil.IsValidDataFormat(GetDeviceInfoBA))
            {
                //fail
                return IsSuccess;
            }

            //2.Send Factory Request
            byte[] FactoryModeBA = new byte[] { 0x5B, 0x03, 0x01, 0x01, 0x55, 0xA6, 0x2A };
            SendCOMCmd(FactoryModeBA);

            IsSuccess = true;

            return IsSuccess;
        }

        //改成先Reset 再作事情
        public bool EnterFactoryModeByReset()
        {
            // The catch rethrows unchanged, so serial errors reach the caller.
            try
            {
                bool IsSuccess = false;

                //1.GetDeiceInfo
                byte[] GetDeviceInfoBA = GetDeviceInfoByReset();
                if (!RenbetixLinkUtil.IsValidDataFormat(GetDeviceInfoBA))
                {
                    //fail
                    return IsSuccess;
                }

                //2.Send Factory Request
                byte[] FactoryModeBA = new byte[] { 0x5B, 0x03, 0x01, 0x01, 0x55, 0xA6, 0x2A };
                SendCOMCmd(FactoryModeBA);

                IsSuccess = true;

                return IsSuccess;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool EnterSettingMode()
        {
            // Same as GetDeviceInfo.
            return GetDeviceInfo();
        }

        //GetDeviceSetting
        public bool GetDeviceSetting()
        {
            bool IsSuccess = false;
            CurrMessage = "Starting Exec : GetDeviceSetting()";
            byte[] GetDeviceSettingCmd = GenGetDeviceSettingCmd();

            // The reply is kept only in RecievedBA and RecievedStr.
            byte[] ReceiveBA = SendCOMCmd(GetDeviceSettingCmd);

            if (RenbetixLinkUtil.IsValidDataFormat(ReceiveBA) == false)
                return IsSuccess;

            IsSuccess = true;
            return IsSuccess;
        }

        //GetDeviceInfo
        public bool GetDeviceInfo()
        {
            bool IsSuccess = false;
            CurrMessage = "Starting Exec : GetDeviceSetting()";
            byte[] GetDeviceInfoCmd = GenGetDeviceInfoCmd();

            byte[] ReceiveBA = SendCOMCmd(GetDeviceInfoCmd);//buffer

            if (RenbetixLinkUtil.IsValidDataFormat(ReceiveBA) == false)
                return IsSuccess;

            // Same info layout as the reset path.
            byte[] idBA = new byte[7];
            byte[] snBA = new byte[4];
            System.Array.Copy(ReceiveBA, 4, idBA, 0, 7);
            System.Array.Copy(ReceiveBA, 11, snBA, 0, 4);
            string iFV = ReceiveBA[17].ToString() + "." + ReceiveBA[16].ToString();

            moduleID = RenbetixLinkUtil.ByteArray2HEXString(idBA);
            moduleSN = RenbetixLinkUtil.ByteArray2HEXString(snBA);

            if (ReceiveBA[15] == 0)
            {
                moduleFV = iFV;
            }
            else
            {
                moduleFV = iFV + "." + ReceiveBA[15].ToString() + "(Beta)";
            }

            moduleFWStatus = ReceiveBA[18];


            IsSuccess = true;
            return IsSuccess;
        }

        public bool GetBootloaderVer()
        {
            bool IsSuccess = false;
            moduleBLV = "";
            byte[] GetBootloaderVersionCmd = new byte[] { 0x5B, 0x01, 0x02, 0x00, 0xFD, 0x2A };
            byte[] ReceiveBA = SendCOMCmd(GetBootloaderVersionCmd);

            if (RenbetixLinkUtil.IsValidDataFormat(ReceiveBA) == false)
                return IsSuccess;

            // Major is byte 5 and minor byte 4, so 1 and 3 give "1.3".
            string iBLV = ReceiveBA[5].ToString() + "." + ReceiveBA[4].ToString();
            moduleBLV = iBLV;
            IsSuccess = true;
            return IsSuccess;
        }

        //ResetDevice
        public byte[] ResetDevice()
        {
            // Polls every 100 ms for up to 3 s until a read starts with a non-zero byte. Each poll
            // replaces the previous bytes, and an empty array means nothing arrived.
            byte[] CmdBA = new byte[] { 0x5B, 0x01, 0x3A, 0x00, 0xC5, 0x2A };//Reset requse
            byte[] ReceiveBA = new byte[0];

            SendBA = CmdBA;
            SendStr = RenbetixLinkUtil.ByteArray2HEXString(CmdBA);
            try
            {
                sp.ReadTimeout = ReadTimeOut;

                //Write
                sp.Write(CmdBA, 0, CmdBA.Length);

                //wait 3sec
                DateTime tmEnd = DateTime.Now.AddSeconds(3);
                while ((ReceiveBA.Length == 0 || ReceiveBA[0] == 0) && tmEnd >= DateTime.Now)
                {
                    ReceiveBA = RecievedData();
                    Waitms(100);//0.1s
                }
            }
            catch (Exception)
            {
                SendStr += " Fail!";
                throw;
            }
            return ReceiveBA;
        }

        //SetDeviceSetting
        public bool SetDeviceSetting(string encString)
        {
            bool IsSuccess = false;
            // encString is the output of Encrypt(Serialize(List<string[]>)). Bad XML yields a null
            // list and GetSetDeviceSettingCmd then throws.
            string org = DataTranslate.Decrypt(encString);
            List<string[]> currList = DataTranslate.Deserialize<List<string[]>>(org);

            byte[] SetDeviceSettingCmd = GetSetDeviceSettingCmd(currList);
            // Waits 200 ms, longer than the 100 ms default, before reading the reply.
            byte[] ReceiveBA = SendCOMCmd(SetDeviceSettingCmd, 200);

            if (RenbetixLinkUtil.IsValidDataFormat(ReceiveBA) == false)
                return IsSuccess;

            // Byte 4 must be 0x55 for success.
            if (ReceiveBA[4] != 0x55) { return IsSuccess; }
            IsSuccess = true;

            return true;
        }

        //FlashFirmware
        public bool FlashDevice(byte[] cmdLine)
        {

            bool IsSuccess = false;
            int m = 0;
            // The loop makes five attempts, resending the same line after 25, 30, 50, 60 and 80
            // ms.
            int[] waitMilis = { 25, 30, 50, 60, 80, 150 };
            do
            {
                m += 1;
                byte[] ReceiveBA = SendCOMCmd(cmdLine, waitMilis[m - 1]);
                // Accepted only as a 0x5D reply to command 0x03 0x03 with 0x55 in byte 4.
                if (RenbetixLinkUtil.IsValidDataFormat(ReceiveBA) &&
                    ReceiveBA[4] == 0x55 &&// 0x5C=NAK
                    ReceiveBA[0] == 0x5D &&//Res
                    ReceiveBA[1] == 0x03 &&
                    ReceiveBA[2] == 0x03)
                {
                    IsSuccess = true;
                }
            } while ((IsSuccess == false) && (m <= 4));
            // Records the wait of the last attempt, whether it succeeded or not.
            success_waitms = waitMilis[m - 1];
            return IsSuccess;
        }

        //FinishFlashFirmware
        public bool FinishFlashFirmware()
        {
            bool IsSuccess = false;

            byte[] FactoryCompleteCmd = new byte[] { 0x5B, 0x03, 0x02, 0x00, 0xFB, 0x2A };
            byte[] ReceiveBA = SendCOMCmd(FactoryCompleteCmd);

            // Same acceptance test as FlashDevice, but for command 0x03 0x02.
            if (RenbetixLinkUtil.IsValidDataFormat(ReceiveBA) &&
                 ReceiveBA[4] == 0x55 &&// 0x5C=NAK
                 ReceiveBA[0] == 0x5D &&//Res
                 ReceiveBA[1] == 0x03 &&
                 ReceiveBA[2] == 0x02)
            {
                IsSuccess = true;
            }
            return IsSuccess;
        }

        //GenGetDeviceInfoCmd
        private byte[] GenGetDeviceInfoCmd()
        {
            // No payload, so the length is 0, the checksum sits at byte 4 and the tail at byte 5.
            byte[] CmdBA = new byte[6];

            CmdBA[0] = 0x5B;//Header
            CmdBA[1] = 0x01;
            CmdBA[2] = 0x01;
            CmdBA[3] = 0x00;//Length
            CmdBA[4] = 0x00;
            CmdBA[5] = 0x2A;//Tail

            // The checksum is computed on the finished frame with its own slot still zero, then
            // written in.
            CmdBA[4] = RenbetixLinkUtil.CalCheckSum(CmdBA);

            return CmdBA;
        }

        //GenGetDeviceSettingCmd
        private byte[] GenGetDeviceSettingCmd()
        {
            byte[] CmdBA = new byte[6];

            CmdBA[0] = 0x5B;//Header
            CmdBA[1] = 0x02;
            CmdBA[2] = 0x01;
            CmdBA[3] = 0x00;//Length
            CmdBA[4] = 0x00;
            CmdBA[5] = 0x2A;//Tail

            CmdBA[4] = RenbetixLinkUtil.CalCheckSum(CmdBA);

            return CmdBA;
        }

        //GetSetDeviceSettingCmd
        public byte[] GetSetDeviceSettingCmd(List<string[]> list)
        {
            // 4 header bytes + 22 payload (0x16) + checksum + tail = 28.
            byte[] CmdBA = new byte[28];
            CmdBA[0] = 0x5B;//Header
            CmdBA[1] = 0x02;
            CmdBA[2] = 0x02;
            CmdBA[3] = 0x16;//Length

            // list needs at least 7 entries. Entries 4 and 5 must convert to at least 9 and 12
            // bytes or Array.Copy throws.
            byte[] DeviceID = RenbetixLinkUtil.SettinArray2ByteArray(list[4]);
            byte[] ConnectionCode = RenbetixLinkUtil.SettinArray2ByteArray(list[5]);

            System.Array.Copy(DeviceID, 0, CmdBA, 4, 9);
            System.Array.Copy(ConnectionCode, 0, CmdBA, 13, 12);

            string[] bri_conv = list[6];

            // 9 ID bytes + 12 code bytes + this one byte make the 22-byte payload.
            CmdBA[25] = RenbetixLinkUtil.HexString2Byte(bri_conv[0]);
            CmdBA[26] = RenbetixLinkUtil.CalCheckSum(CmdBA);
            CmdBA[27] = 0x2A;//Tail

            return CmdBA;
        }

        //Generate LPC11204 firmware Flash CMD
        public List<byte[]> GetFlashFirmwareCmd(byte[] bFirmware)
        {
            List<byte[]> blist = new List<byte[]>();

            //每行產20byte
            int lineCount = Convert.ToInt32(Math.Ceiling(bFirmware.Length / 20.0));
            //最後一個 
            int remnantCount = bFirmware.Length - (20 * (lineCount - 1));
            //表頭

            byte[] iTag = new byte[4];
            // Header: tag 4, header size 2, format version 2, information 8 and data size 4, 20
            // bytes in all. Shorter files throw on these copies.
            byte[] iHeaderSize = new byte[2];
            byte[] iFormatVersion = new byte[2];
            byte[] iInformation = new byte[8];
            byte[] iDataSize = new byte[4];

            System.Array.Copy(bFirmware, 0, iTag, 0, 4);
            System.Array.Copy(bFirmware, 4, iHeaderSize, 0, 2);
            System.Array.Copy(bFirmware, 6, iFormatVersion, 0, 2);
            System.Array.Copy(bFirmware, 8, iInformation, 0, 8);
            System.Array.Copy(bFirmware, 16, iDataSize, 0, 4);

            this._File_Tag = RenbetixLinkUtil.ByteArray2String(iTag);
            // Sizes are converted through their hex text to a decimal string.
            this._File_HeaderSize = RenbetixLinkUtil.HexStr2Dec(RenbetixLinkUtil.ByteArray2HEXString(iHeaderSize)).ToString();
            // Version is byte 0 then byte 1, the opposite order from the device firmware version.
            this._File_FormatVersion = iFormatVersion[0].ToString() + "." + iFormatVersion[1].ToString();
            this._File_Information = RenbetixLinkUtil.ByteArray2String(iInformation, Encoding.ASCII);
            this._File_DataSize = RenbetixLinkUtil.HexStr2Dec(RenbetixLinkUtil.ByteArray2HEXString(iDataSize)).ToString();

            for (int i = 1; i < lineCount; i++)
            {
                byte[] FlashFirmwareCmd = new byte[26];

                FlashFirmwareCmd[0] = 0x5B;//Header
                FlashFirmwareCmd[1] = 0x03;
                FlashFirmwareCmd[2] = 0x03;
                // A short last line keeps length 0x14, with its unused payload bytes left zero.
                FlashFirmwareCmd[3] = 0x14;//Length

                //最後一個
                if ((i == lineCount - 1) && (remnantCount != 0))
                {
                    //余數
                    System.Array.Copy(bFirmware, ((i) * 20), FlashFirmwareCmd, 4, remnantCount);
                }
                else
                {
                    System.Array.Copy(bFirmware, ((i) * 20), FlashFirmwareCmd, 4, 20);
                }

                FlashFirmwareCmd[24] = RenbetixLinkUtil.CalCheckSum(FlashFirmwareCmd);
                FlashFirmwareCmd[25] = 0x2A;//Tail

                // A frame that fails the check is still added with header 0xFF, so line count and
                // order stay intact.
                if (!RenbetixLinkUtil.IsValidDataFormat(FlashFirmwareCmd))
                {
                    FlashFirmwareCmd[0] = 0xFF;
                }

                blist.Add(FlashFirmwareCmd);
            }

            return blist;
        }

        //Send Cmd
        private byte[] SendCOMCmd(byte[] bCmd)
        {
            // At 19200 baud about 190 bytes can arrive in 100 ms.
            return SendCOMCmd(bCmd, 100);//wait 100ms
        }

        //Send Cmd
        private byte[] SendCOMCmd(byte[] bCmd, int waitMilliSecond)
        {
            // Writes, waits a fixed time, then reads whatever has arrived; there is no frame
            // assembly here.
            byte[] ReceiveBA = new byte[0];

            SendBA = bCmd;
            SendStr = RenbetixLinkUtil.ByteArray2HEXString(bCmd);
            try
            {
                sp.ReadTimeout = ReadTimeOut;

                //Write
                sp.Write(bCmd, 0, bCmd.Length);
                Waitms(waitMilliSecond);
                ReceiveBA = RecievedData();
            }
            catch (Exception)
            {
                SendStr += " Fail!";
                throw;
            }
            return ReceiveBA;
        }

        //RecievedData
        private byte[] RecievedData()
        {
            // Reads all buffered bytes and strips leading zeros, so 00 00 5B ... becomes 5B ...
            byte[] ReceiveBA = new byte[0];
            RecievedStr = "";
            try
            {
                int count = sp.BytesToRead;
                byte[] ReadBA = new byte[count];
                sp.Read(ReadBA, 0, ReadBA.Length);
                if (ReadBA != null)
                {
                    ReceiveBA = ReadBA;
                }
                RecievedStr = RenbetixLinkUtil.ByteArray2HEXString(ReceiveBA);
                if (ReceiveBA.Length > 0 && ReceiveBA[0] == 0)
                {
                    List<byte> list = new List<byte>();
                    bool needTrim = true;
                    foreach (byte b in ReceiveBA)
                    {
                        if (needTrim)
                        {
                            if (b == 0)
                                continue;
                            else
                                needTrim = false;
                        }

                        list.Add(b);
                    }
                    ReceiveBA = list.ToArray();
                }
                RecievedStr = RenbetixLinkUtil.ByteArray2HEXString(ReceiveBA);

                // Nothing left after trimming: wait 166 ms and read once more. That second read is
                // not zero-stripped.
                if (RecievedStr.Length == 0)
                {
                    Waitms(166);
                    count = sp.BytesToRead;
                    ReadBA = new byte[count];
                    sp.Read(ReadBA, 0, ReadBA.Length);
                    if (ReadBA != null)
                    {
                        ReceiveBA = ReadBA;
                    }
                    RecievedStr = RenbetixLinkUtil.ByteArray2HEXString(ReceiveBA);
                }
            }
            catch (Exception ex)
            {
                RecievedStr += " Fail!";
                WriteLog(ex.Message, ENABLE_LOG);
                throw ex;
            }
            // The last reply is kept in RecievedBA for callers that discard the return value.
            RecievedBA = ReceiveBA;
            return ReceiveBA;
        }

        //Disconnect
        public void Disconnect()
        {
            try
            {
                // -1 is SerialPort.InfiniteTimeout. Errors while closing are swallowed.
                sp.ReadTimeout = -1;
                IsOpen = false;
                if (sp.IsOpen)
                {
                    sp.Close();
                    sp.DtrEnable = false;
                    WriteLog("..Close COM Port.", ENABLE_LOG);
                    //Close
                    Waitms(200);//0.2S
                }
            }
            catch
            { }
        }

        #region IDisposable 成員

        /// <summary>
        /// sp is null when no port was found. After this, sp is disposed and the object cannot
        /// reconnect.
        /// </summary>
        public virtual void Dispose()
        {
            IsOpen = false;
            if (sp != null)
            {
                if (sp.IsOpen)
                {
                    sp.Close();
                }
                sp.Dispose();
            }
            GC.SuppressFinalize(this);
        }

        #endregion

        //Waitms
        public void Waitms(int milliSecond)
        {
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, milliSecond);
            DateTime dtStart = DateTime.Now;
            System.Threading.Thread.Sleep(milliSecond);
            DateTime dtEnd;
            do
            {
                dtEnd = DateTime.Now;
            } while (dtEnd.Subtract(ts) < dtStart);
        }

        private void WriteLog(string aString, bool blWrite)
        {
            // Logs only when blWrite is true.
            if (blWrite == true) { WriteLog(aString); }
        }
        private void WriteLog(string aString)
        {
            // No-op without a log box. Each line is stamped with DTFMT time.
            if (log != null)
            {
                string Header = "[" + DateTime.Now.ToString(DTFMT) + "] ";
                try
                {
                    log.AppendText(Header + aString + "\r\n");
                }
                catch (Exception ex)
                {
                    string errMsg = "RenbetixLink.WriteLog Exception : " + ex.GetType().ToString() + " " + ex.Message;
                    log.AppendText(errMsg);
                }
            }
        }
    }
}
