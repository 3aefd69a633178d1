/*
 * Static helpers that turn bytes into hex strings and back, validate and checksum framed byte
 * packets, split a settings block into hex nibble arrays, find a USB serial device's COM port in
 * the Windows registry, and load binary or text data from disk or over HTTP. Text data files go
 * through ReadTextFile2StringCollection and then IsValidEncDataFile, which checks each line with
 * IsValidDataLine and IsValidHexStr. CalCheckSum produces the byte that makes the sum checked by
 * IsValidDataFormat come out to zero. SettinArray2ByteArray reverses the nibble split done by
 * GenFeatureSettingList. None of the methods read or write the class's two public fields.
 */
using System;
using System.Collections.Generic;

using System.Net;
using System.Text;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace GarreRa
{
    public static class RenbetixLinkUtil
    {
        #region － Var －
        public static string SecondaryDonglePID = "";

        public const string UtilVersion = "2014051401";
        #endregion

        /// <summary>
        /// Transfer a Byte Array to a HEX string without blank.
        /// </summary>
        /// <param name="b">Byte array</param>
        /// <returns>Hex string without any blank</returns>
        public static string ByteArray2HEXString(byte[] b)
        {
            string result = "";

            // A null array yields the empty string instead of an exception; for example {0x0A,
            // 0xFF} becomes "0AFF".
            if (b == null)
                return result;

            for (int i = 0; i < b.Length; i++)
            {
                result += String.Format("{0:X2}", b[i]);
            }

            return result;
        }

        /// <summary>
        /// Transfer a Byte Array to a HEX string with blank.
        /// </summary>
        /// <param name="b">Byte array</param>
        /// <returns>Hex string with balnk</returns>
        public static string ByteArray2HEXStringWithSpace(byte[] b)
        {
            string result = "";

            // Null gives the empty string. Otherwise each byte is followed by a space, including
            // the last, so {0x0A, 0xFF} becomes "0A FF " with a trailing blank.
            if (b == null)
                return result;

            for (int i = 0; i < b.Length; i++)
            {
                result += String.Format("{0:X2}", b[i])+" ";
            }
            
            return result;
        }

        /// <summary>
        /// Transform a Byte Array to A String - New Method
        /// </summary>
        /// <param name="b">a byte array</param>
        /// <param name="encoder">encoder type:default is UTF8</param>
        /// <returns>a string</returns>
        public static string ByteArray2String(byte[] b,Encoding encoder)
        {
            // A null array makes Encoding.GetString throw ArgumentNullException; nothing here
            // guards against it.
            return encoder.GetString(b);
        }

        /// <summary>
        /// Transform a Byte Array to A String,use the UTF8 encoder default.
        /// </summary>
        /// <param name="b">a byte array</param>
        /// <returns>a string</returns>
        public static string ByteArray2String(byte[] b)
        {
            return Encoding.UTF8.GetString(b);
        }

        /// <summary>
        /// Accepts a frame only if it is at least 6 bytes long, starts with one of two marker
        /// bytes, ends with a fixed marker byte, has bytes 1 through Length-2 summing to zero mod
        /// 256, and has a byte 3 length field equal to Length-6. For example, a length field of 2
        /// requires an 8-byte frame.
        /// </summary>
        public static bool IsValidDataFormat(byte[] bData)
        {
            bool Res = false;

            if (bData == null)
                return Res;

            if (bData.Length < 6)
                return Res;

            if ((bData[0] != 0x5b) && (bData[0] != 0x5d))
                return Res;

            if (bData[bData.Length - 1] != 0x2a)
                return Res;

            byte CheckSum = 0;

            int j = 0;
            // The sum skips the first and last marker bytes but includes the checksum byte. A
            // frame built with CalCheckSum's result in that slot therefore sums to zero here.
            for (j = 1; j <= (bData.Length - 2); j++)
            {
                CheckSum += bData[j];
            }

            CheckSum = Convert.ToByte(CheckSum % 256);

            if (CheckSum != 0)
                return Res;

            byte Len = bData[3];
            if ((Len + 6) != bData.Length)
                return Res;

            Res = true;
            return Res;
        }

        /// <summary>
        /// Requires bSetting to hold at least 26 bytes. Bytes 4 to 12 become 18 hex digits and
        /// bytes 13 to 24 become 24, both with the low nibble first. Byte 25 becomes one hex
        /// string. The three arrays are appended to list in that order.
        /// </summary>
        public static void GenFeatureSettingList(string VLVersion, byte[] bSetting, ref List<String[]> list)
        {
            byte bLeft;
            byte bRight;
            
            String[] sLow = new String[18];
            
            String[] sMdeium = new String[24];

            String[] sHigh = new String[1];

            for(int i= 0;i<=8;i++)
            {
                // Each byte is split into nibbles. For example, 0x3A stores "A" at the even index
                // and "3" at the odd index.
                bLeft = Convert.ToByte(bSetting[i + 4] / 16);
                bRight = Convert.ToByte(bSetting[i + 4] % 16);
                sLow[2*i] = bRight.ToString("X");
                sLow[2 * i + 1] = bLeft.ToString("X");
            }

            for (int i = 0; i <= 11; i++)
            {
                bLeft = Convert.ToByte(bSetting[i + 13] / 16);                
                bRight = Convert.ToByte(bSetting[i + 13] % 16);
                sMdeium[2 * i] = bRight.ToString("X");
                sMdeium[2 * i + 1] = bLeft.ToString("X");

            }

            for (int i = 25; i <= 25; i++)
            {
                // Unlike the nibble arrays, this whole byte is formatted without padding, so 0x05
                // becomes "5".
                String t = bSetting[25].ToString("X");
                sHigh[0] = t;
            }

            list.Add(sLow);
            list.Add(sMdeium);
            list.Add(sHigh);

            return ;
        }

        /// <summary>
        /// array of string to byte data array
        /// </summary>
        /// <param name="sa"></param>
        /// <returns></returns>
        public static byte[] SettinArray2ByteArray(String[] sa)
        {
            // Pairs entries (2i, 2i+1) with the odd entry as the high digit, which inverts
            // GenFeatureSettingList. For example, "A","3" gives "3A" = 0x3A. An odd-length array
            // drops its last entry, and a non-hex entry makes Convert.ToByte throw
            // FormatException.
            int num = sa.Length / 2; 
            byte[] by = new byte[num];
            for (int i = 0; i <= num-1; i++)
            {           
                String sLeft = sa[2 * i+1];
                String sRight = sa[2 * i];
                string sTotal = sLeft+sRight;
                by[i] = Convert.ToByte(sTotal, 16);
            } 
            return by;
        }

        /// <summary>
        /// Sums bytes 1 through Length-3, leaving out the first byte and the last two slots. It
        /// returns the two's complement, so the sum plus the result is zero mod 256. For example, a
        /// sum of 0x30 gives 256-48 = 208 (0xD0), and a sum of 0 gives 0 instead of 256, which
        /// would not fit in a byte.
        /// </summary>
        public static byte CalCheckSum(byte[] preSendCmdData)
        {
            byte CheckSum = 0;

            for (int j = 1; j <= (preSendCmdData.Length - 3); j++)
            {
                CheckSum += preSendCmdData[j];
            }

            CheckSum = Convert.ToByte(CheckSum % 256);
            int a = 256-CheckSum;
            if(CheckSum == 0)
            {
                 a = 0;
            }
            return Convert.ToByte(a);
        }

        /// <summary>
        /// Parses through a 16-bit signed value, so text above FF throws OverflowException when
        /// narrowed to a byte. So does text such as "FFFF", which parses to -1.
        /// </summary>
        public static byte HexString2Byte(String hexStr)
        {
            int a = Convert.ToInt16(hexStr,16);
            return Convert.ToByte(a);
        }

        #region Renbetix Link Utilities
        /// <summary>
        /// Get the right USB driver COM Port of the device;
        /// </summary>
        /// <param name="VID"> the device's VID</param>
        /// <param name="PID"> the device's PID</param>
        /// <returns>a COM PORT</returns>
        public static string GetRenbetixLinkCOMPort(string VID, string PID, ref string aSN)
        {
            // The unescaped dot matches any single character between the VID and PID parts, and
            // the pattern is anchored only at the start. Device keys whose names go on after the
            // PID therefore also match.
            string vidstr = String.Format("^VID_{0}.PID_{1}", VID, PID);
            Regex reg = new Regex(vidstr, RegexOptions.IgnoreCase);

            string res = "";
            RegistryKey LocalMachine = Registry.LocalMachine;

            try
            {
                // OpenSubKey returns null for a missing key. The following GetSubKeyNames call
                // would then throw, and the catch below rewraps that exception.
                RegistryKey USBSN = LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB");
                RegistryKey COMMAP = LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");

                // Walks USB device keys, then their instance subkeys, then each instance's "Device
                // Parameters" key for a PortName value. A port only counts if it also appears in
                // SERIALCOMM under a value name containing "Device".
                foreach (string SNSub in USBSN.GetSubKeyNames())
                {
                    if (reg.Match(SNSub).Success)
                    {
                        RegistryKey regSNSub = USBSN.OpenSubKey(SNSub);
                        foreach (string instanceName in regSNSub.GetSubKeyNames())
                        {
                            RegistryKey instanceKey = regSNSub.OpenSubKey(instanceName);

                            foreach (string paramsName in instanceKey.GetSubKeyNames())
                            {
                                if (string.Equals(paramsName, "Device Parameters", StringComparison.OrdinalIgnoreCase))
                                {
                                    RegistryKey paramsKey = instanceKey.OpenSubKey(paramsName);

                                    foreach (string valueName in paramsKey.GetValueNames())
                                    {
                                        if (valueName == "PortName")
                                        {
                                            string portName = (string)paramsKey.GetValue("PortName");
                                            foreach (string commName in COMMAP.GetValueNames())
                                            {
                                                if (commName.Contains("Device"))
                                                {
                                                    string commPort = (string)COMMAP.GetValue(commName);
                                                    if (portName == commPort)
                                                    {
                                                        res = portName;
                                                        // The matched instance key name is returned through
                                                        // aSN. If nothing matches, aSN keeps its incoming
                                                        // value and the method returns the empty string.
                                                        aSN = instanceName;
                                                        return res;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }

                        }

                    }
                }

            }

            catch (Exception ex)
            {
                res = "";
                // Any registry failure surfaces as a plain Exception that carries only the inner
                // message text, so callers cannot catch a specific exception type.
                throw new Exception("Get Renbetix Link COM Port Error! Original Message:"+ex.Message);
                
            }


            return res;
        }
        #endregion

        #region Utilities
        /// <summary>
        /// 16进制字符串转换成字节;
        /// </summary>
        /// <param name="aHexStr"></param>
        /// <returns></returns>
        public static byte HexStr2Byte(string aHexStr)
        {
            // Empty strings and strings longer than two characters return 0 instead of throwing.
            // Non-hex text of one or two characters still throws FormatException.
            if ((aHexStr.Length == 0) || (aHexStr.Length > 2))
            {
                return 0;
            }

            return Convert.ToByte(aHexStr, 16);
        }

        /// <summary>
        /// 16进制字符串转换成整数;
        /// </summary>
        /// <param name="Hex"></param>
        /// <returns></returns>
        public static UInt32 HexStr2Dec(string Hex)
        {
            // Accepts up to eight hex digits. Longer values throw OverflowException.
            return Convert.ToUInt32(Hex, 16);
        }

        /// <summary>
        /// STM32 MD5Get;
        /// </summary>
        /// <param name="bData"></param>
        /// <returns></returns>
        public static string GetMD5(byte[] bData)
        {
            MD5 md5 = MD5.Create();
            // Returns the 16-byte digest as 32 uppercase hex characters without separators.
            return ByteArray2HEXString(md5.ComputeHash(bData));
        }
        #endregion


        #region read local file for a byte array
        /// <summary>
        /// read local file for a byte array;
        /// </summary>
        /// <param name="aFileURL"></param>
        /// <returns></returns>
        public static byte[] ReadLocalFile(String aFileURL)
        {
            byte[] buffer;
            // Throws FileNotFoundException before the try if the path does not exist, so no stream
            // is left to close.
            FileStream fs = new FileStream(aFileURL, FileMode.Open, FileAccess.Read);
            try
            {

                // The cast limits files to int.MaxValue bytes.
                int length = (int)fs.Length;

                buffer = new byte[length];
                int count;

                int sum = 0;
                // Read may return fewer bytes than requested, so the loop keeps filling from
                // offset sum until Read reports zero.
                while ((count = fs.Read(buffer, sum, length - sum)) > 0)
                    sum += count;

            }
            finally
            {
                fs.Close();
            }
            return buffer;
        }
        #endregion

        #region read AIS BIN header file from web server
        /// <summary>
        /// read AIS BIN header file from web server and write the file to local disk;
        /// </summary>
        /// <param name="sFileURL"></param>
        /// <param name="tFileURL"></param>
        /// <returns></returns>
        public static byte[] ReadWebFile1(String sFileURL, String tFileURL)
        {
            WebClient wc = new WebClient();

            // Saves the download to tFileURL, overwriting any existing file, and then reads it
            // back from disk.
            wc.DownloadFile(sFileURL, tFileURL);

            return ReadLocalFile(tFileURL);
        }

        /// <summary>
        /// read AIS BIN header file from web server;
        /// </summary>
        /// <param name="sFileURL"></param>
        /// <returns></returns>
        public static byte[] ReadWebFile2(String sFileURL)
        {
            WebClient wc = new WebClient();
            return wc.DownloadData(sFileURL);
        }

        /// <summary>
        /// read BIN file from web server; more effective way;
        /// </summary>
        /// <param name="sFileURL"></param>
        /// <returns></returns>
        public static byte[] ReadWebFile3(String sFileURL)
        {
            byte[] result = new byte[1];

            Stream stream;
            MemoryStream mstream = null;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            
            try
            {
                request = WebRequest.Create(sFileURL) as HttpWebRequest;
                // The 20000 ms timeout applies to GetResponse. The reads from the response stream
                // below are not covered by it.
                request.Timeout = 20000;
                response = request.GetResponse() as HttpWebResponse;
                stream = response.GetResponseStream();

                byte[] buff = new byte[8192];
                mstream = new MemoryStream();
                int i = 0;
                // Copies the body in 8192-byte chunks until Read returns 0, because the response
                // length is not known in advance.
                do
                {
                    i = stream.Read(buff, 0, buff.Length);
                    if (i > 0)
                    {
                        mstream.Write(buff, 0, i);
                    }
                } while (i > 0);

                result = mstream.ToArray();
            }

            catch
            {
                // On any failure the method returns the preallocated one-byte array holding 0.
                // Callers can only tell failure from success by checking for that single zero
                // byte.
                result[0] =0;
            }
            finally
            {
                if(mstream != null)
                {
                    mstream.Close();
                }
                if(response != null)
                {
                    response.Close();
                }
            }
            return result;

        }

        #endregion

        #region valid encrypted data line from a file; and transform HEX String to Byte ;
        /// <summary>
        /// 判断加密数据文件中的某行是否合法;
        /// </summary>
        /// <param name="aString"></param>
        /// <returns></returns>
        public static bool IsValidDataLine(String aString)
        {
            // A line must begin with ':' and hold a two-hex-digit data byte count at characters
            // 1-2. It needs at least 11 characters, and the data field starts at character 9.
            bool res = false;
            //每行加密数据长度最小为11；
            if (aString.Length < 11)
            {
                return res;
            }
            if (aString.Substring(0, 1) != ":")
            {
                return res;
            }
            //判断长度字符串是否合法;
            if (!IsValidHexStr(aString.Substring(1, 2)))
            {
                return res;
            }

            // CL counts data bytes, two hex characters each.
            byte CL = HexStr2Byte(aString.Substring(1, 2));
            // For example, a count of "10" (16 bytes) needs at least 9 + 32 = 41 characters before
            // the data can be cut out.
            if (aString.Length < 9 + CL * 2)
            {
                return res;
            }

            //判断数据段是否合法;
            String DATA = aString.Substring(9, CL * 2);
            // A count of zero gives an empty data field, and this check skips it.
            if (DATA.Length > 1)
            {
                if (!IsValidHexStr(DATA))
                {
                    return res;
                }
            }

            if ((aString.Substring(7, 2)) != "00")
            {
                return true;
            }

            return res;
        }

        /// <summary>
        /// 判断加密数据列表中是否合法
        /// </summary>
        /// <param name="encFileSC"></param>
        /// <returns></returns>
        public static bool IsValidEncDataFile(System.Collections.Specialized.StringCollection encFileSC)
        {
            // Stops at the first bad line. An empty collection counts as valid.
            for (int i = 0; i < encFileSC.Count; i++)
            {
                string temp = encFileSC[i];

                if (!IsValidDataLine(temp))
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// 判断字符串是否为16进制字符串;
        /// </summary>
        /// <param name="hexStr"></param>
        /// <returns></returns>
        public static bool IsValidHexStr(String hexStr)
        {
            // The pattern matches any non-hex character, so the empty string passes as valid hex.
            Regex regEx = new Regex(@"[^a-fA-F0-9]");
            return !regEx.IsMatch(hexStr);
        }

        /// <summary>
        /// 从加密数据文件中读取加密信息到列表中;
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static System.Collections.Specialized.StringCollection ReadTextFile2StringCollection(string filename)
        {
            string textLine;
            System.Collections.Specialized.StringCollection TextFileSC = new System.Collections.Specialized.StringCollection();

            StreamReader file = new System.IO.StreamReader(filename);

            // Lines are trimmed, and any line shorter than 42 characters is silently dropped, so
            // those lines never reach IsValidEncDataFile.
            while ((textLine = file.ReadLine()) != null)
            {
                textLine = textLine.Trim();
                if (textLine.Length >= 42)
                {
                    TextFileSC.Add(textLine);
                }
            }

            // If ReadLine throws, this Close is skipped because there is no finally block.
            file.Close();

            return TextFileSC;
        }

        /// <summary>
        /// STRINGCOLLECTION TO STRINGARRAY;
        /// </summary>
        /// <param name="sc"></param>
        /// <returns></returns>
        public static string[] StringCollection2StringArray(System.Collections.Specialized.StringCollection sc)
        {
            // Returns null for both a null and an empty collection, so callers must null-check
            // instead of testing the length.
            if (sc == null)
            {
                return null;
            }

            int i = sc.Count;
            if (i == 0)
            {
                return null;
            }

            string[] result = new string[i];
            for (int j = 0; j < i; j++)
            {
                result[j] = sc[j];
            }
            return result;
        }
        #endregion


    }
}
