/*
 * A COM-visible Windows Forms control that looks up the dongle's serial port by vid/pid strings
 * and connects through a single shared xCOM object. It puts the attached module into factory or
 * setting mode, reads its versions and settings, writes new settings, and downloads, checks and
 * flashes firmware. Every device operation starts in DetectDevice, which calls
 * ConnectRenbetixLinkDongle first. Public methods give script callers "code,message" strings or an
 * encrypted serialized row list, and the buttons drive the same paths by hand. Flashing can run on
 * the UI thread or on bgWorker; on the worker, progress and log text go into fields and
 * ReportProgress lets the UI thread show them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace GarreRa
{
    /// <summary>
    /// AutoDispatch exposes the public methods to late-bound COM callers, and the fixed Guid keeps
    /// the class identifier the same across builds.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [Guid("01A1404A-38B3-465C-8DC2-7F0233996B99")]
    public class GarreRa : System.Windows.Forms.UserControl, IObjectSafety
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblPercent;
        private System.ComponentModel.BackgroundWorker bgWorker;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblModuleInfo;
        private System.Windows.Forms.ComboBox cboxModule;
        private System.Windows.Forms.Label lblCOMPort;
        private System.Windows.Forms.Label lblFWStatus;
        private System.Windows.Forms.Label lblFWVer;
        private System.Windows.Forms.Label lblBLVer;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnClearLog;
        private System.Windows.Forms.Button btn_TEST2;
        private System.Windows.Forms.Button btn_Test;
        private System.Windows.Forms.Button btnFlashAsnyc;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label lblEngLabel;


        /// <summary>
        /// The one connection to the dongle. ConnectRenbetixLinkDongle creates it or re-targets its
        /// port, DetectDeviceStr disposes it and sets it to null, and the other device methods only
        /// disconnect it.
        /// </summary>
        private RenbetixLinkCOM xCOM;
        /// <summary>
        /// The vid and pid strings are passed to the COM port lookup. pid can be overwritten with
        /// the secondary dongle PID, and after that every later connect searches with that PID.
        /// </summary>
        private string vid = "10C4";
        private string pid = "89A8";
        /// <summary>
        /// This is shown in lblVersion by the constructor; GarreRa_Load then replaces it with the
        /// assembly file version that btnClearLog_Click logs.
        /// </summary>
        private string xVersion = "1.2.3";
        /// <summary>
        /// The result of the last connect attempt; ConnectRenbetixLinkDongle also returns it.
        /// </summary>
        private bool IsExistConectedRenbetixDongle;

        /// <summary>
        /// Holds the encrypted string from the last DetectDeviceStr call.
        /// </summary>
        private string encString1 = "";
        /// <summary>
        /// The flash inputs, result, progress and running flag are shared between callers and the
        /// worker. FlashFirmwareAsync sets the URL and MD5 before starting bgWorker, and DoWork
        /// reads them back.
        /// </summary>
        private string _fileURL = "";
        private string _md5value = "";
        private string _flashRet = "";
        private int _flashProgress = 0;
        private bool _isFlashRunning = false;
        /// <summary>
        /// The latest log text built in device code. When the worker is running, Log cannot be used
        /// there, so backgroundWorker1_ProgressChanged reads this field on the UI thread and logs
        /// it.
        /// </summary>
        private string _AsyncLog = "";

        /// <summary>
        /// Each row is { model name, expected MD5 hex, firmware download location }, and a row's
        /// index matches its position in cboxModule.
        /// </summary>
        List<string[]> _Model = new List<string[]>();

        public GarreRa()
        {
            InitializeComponent();

            // Removes the placeholder items the designer added before the model names are filled
            // in from _Model.
            cboxModule.Items.Clear();

            if (xCOM != null)
            {
                xCOM.Dispose();
            }
            xCOM = null;

            progressBar1.Value = 0;
            lblPercent.Text = "";
            // Before any flash the bar spans the whole width; the percent label only takes space
            // from it once flashing begins.
            progressBar1.Width = this.Width;

            lblVersion.Text = "AxVer:" + xVersion;
            Log("AvtiveX Version:" + xVersion);

            _Model.Add(new string[] { "APS57E", "7527ba18ff5aef9277ffe6ae015b414b", "http://203.0.113.10/FILES/2149f7ddaa87c04bc48a80e809c90b07.nlf" });
            _Model.Add(new string[] { "APS901E", "156c4e5bf96abcfb2cf33e84485100b3", "http://203.0.113.10/FILES/156c4e5bf96abcfb2cf33e84485100b3.nlf" });
            _Model.Add(new string[] { "RS-X70-EDP", "4CAA0D71FE6A9B6D4BE1EF45163961AA", "http://firmware.example/FILES/fbb103ec547a44b79b6585ece689ca43.nlf" });

            foreach (string[] mod in _Model)
            {
                cboxModule.Items.Add(mod[0]);
            }

            // Selects the first model, which needs at least one row in _Model.
            cboxModule.SelectedIndex = 0;
        }

        /// <summary>
        /// Reports both INTERFACESAFE_FOR_UNTRUSTED_CALLER and INTERFACESAFE_FOR_UNTRUSTED_DATA as
        /// supported and enabled for any interface id, so a hosting browser can script the control
        /// without a prompt.
        /// </summary>
        public void GetInterfaceSafetyOptions(int riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {

            pdwSupportedOptions = IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_CALLER | IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_DATA;
            pdwEnabledOptions = IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_CALLER | IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_DATA;
        }

        /// <summary>
        /// Accepts any requested options and changes nothing, so GetInterfaceSafetyOptions always
        /// reports the same flags.
        /// </summary>
        public void SetInterfaceSafetyOptions(int riid, int pdwSupportedOptions, int pdwEnabledOptions)
        {
            return;
        }

        /// <summary>
        /// Appends a line with a time stamp such as "[14:03:07.125] " to textBox1. When it is
        /// called off the UI thread it returns without writing, so worker code must log through
        /// _AsyncLog and ReportProgress.
        /// </summary>
        private void Log(string s)
        {
            string dstr = "[" + DateTime.Now.ToString("HH:mm:ss.fff") + "] ";
            if (textBox1.InvokeRequired)
            {
                return;
            }

            string errMsg = "";
            try
            {
                textBox1.AppendText(dstr + s + "\r\n");
            }
            catch (Exception ex)
            {
                errMsg = "RenbetixLink.WriteLog Exception : " + ex.GetType().ToString() + " " + ex.Message;
                // The error text is appended with no time stamp and no line break.
                textBox1.AppendText(errMsg);
            }
        }

        /// <summary>
        /// Looks up the dongle's COM port, opens xCOM on it, clears DTR and waits 500 ms. Returns
        /// false when no port is found or Connect fails.
        /// </summary>
        private bool ConnectRenbetixLinkDongle()
        {

            // The progress bar and percent label are reset only when no background flash is
            // drawing them.
            if (!bgWorker.IsBusy)
            {
                lblPercent.Text = "";
                progressBar1.Width = this.Width;
            }
            string portname = "";
            string comPortName = "";
            try
            {
                comPortName = RenbetixLinkUtil.GetRenbetixLinkCOMPort(vid, pid, ref portname);
                
                // If a secondary PID is configured and the primary lookup found no port, the
                // lookup is tried again with that PID, which then stays in pid.
                if (RenbetixLinkUtil.SecondaryDonglePID.Length > 0
                    )
                {
                    // if primary dongle not exist, try to use the second Dongle
                    if ((comPortName == null) || (comPortName == ""))
                    {
                        pid = RenbetixLinkUtil.SecondaryDonglePID;
                        comPortName = RenbetixLinkUtil.GetRenbetixLinkCOMPort(vid, pid, ref portname);
                        portname = "X" + portname;
                    }
                }
            }
            catch
            {
                // An exception during lookup is treated the same as "no dongle".
                comPortName = "";
            }

            if (comPortName.Length == 0)
            {
                IsExistConectedRenbetixDongle = false;
                if (!bgWorker.IsBusy)
                {
                    Log("RenbetixLink Dongle not exist! ");
                }
                return IsExistConectedRenbetixDongle;
            }
            else
            {
                if (!bgWorker.IsBusy)
                {
                    Log("Get COM Port : " + comPortName);
                }
            }

            // On the first use a new object is built. On later uses the existing one is pointed at
            // the newly found port before Connect.
            if (xCOM == null)
            {
                xCOM = new RenbetixLinkCOM();
            }
            else
            {
                xCOM.portName = comPortName;
            }

            bool r = xCOM.Connect();
            if (r)
            {
                xCOM.SetDTR(false);
                xCOM.Waitms(500);
                IsExistConectedRenbetixDongle = true;
            }
            else
            {
                Log("Connect to RenbetixLink Dongle Fail!");
                IsExistConectedRenbetixDongle = false;
            }
            return IsExistConectedRenbetixDongle;
        }

        public string GetActiveXVersion()
        {
            // Reads the file version of the assembly that holds this control, not the xVersion
            // field.
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
        }

        /// <summary>
        /// Runs a full detection and returns the row list, serialized and then encrypted, for
        /// script callers; button1_Click shows the reverse with Decrypt and Deserialize. The
        /// connection is disposed on every return, so the next call reconnects.
        /// </summary>
        public string DetectDeviceStr()
        {
             string rstring = string.Empty;
            List<string[]> devData = DetectDevice(JobType.DetectDevice);

            if (devData != null)
            {
                string[] devData0 = devData[0];
                 rstring = DataTranslate.Serialize(devData);
                 rstring = DataTranslate.Encrypt(rstring);
                // Disconnect is called only when detection succeeded; failure rows ("0") or
                // incomplete firmware ("2") skip it, but Dispose below still runs.
                if (devData0[0] == "1")
                {
                    xCOM.Disconnect();
                }
            }
            encString1 = rstring;

            if (xCOM != null)
            {
                xCOM.Dispose();
            }
            xCOM = null;

             return rstring;
        }



        /// <summary>
        /// Connects and enters a device mode, and for JobType.DetectDevice also reads versions and
        /// settings. Row 0 is always { code, message }: "0" means failure, "1" success, and "2"
        /// means the firmware status is not 1. Success and code "2" add rows { vid, pid, sn }, {
        /// bootloader version } and { module id, module sn, firmware version }. On success the
        /// feature settings are then appended.
        /// </summary>
        private List<string[]> DetectDevice(JobType jobType)
        {
            List<string[]> devData = new List<string[]>();
            // While the worker is running, UI controls are left alone here; progress is sent with
            // ReportProgress instead.
            if (!bgWorker.IsBusy)
            {
                progressBar1.Value = 0;
                RefreshUI(0);
            }
            byte[] RecieveData;
            string desc;
            bool rb;
            if (!ConnectRenbetixLinkDongle())
            {
                desc = "Connect to RenbetixLink dongle Fail.";
                if (xCOM != null)
                {
                    desc += "Port:" + xCOM.portName;
                }
                devData.Add(new string[] { "0", desc });
                return devData;
            }

            if (xCOM != null)
            {
                _AsyncLog = "\r\nVid=" + xCOM.NL_vid + " Pid=" + xCOM.NL_pid + " SN=" + xCOM.NL_sn;

                if (bgWorker.IsBusy)
                {
                    bgWorker.ReportProgress(1);
                }
                else
                {
                    if (xCOM != null)
                    {
                        lblCOMPort.Text = xCOM.portName;
                        Log(_AsyncLog);
                    }
                }
            }
            // EnterFactoryMode is tried first. If it fails, detection and setting approval fall
            // back to setting mode, and flashing falls back to a reset into factory mode. When a
            // fallback succeeds, the version labels and log below are skipped.
            if (!xCOM.EnterFactoryMode())
            {
                bool okB = false;
                if (jobType == JobType.DetectDevice || jobType == JobType.ApproveSettings)
                {
                    okB = xCOM.EnterSettingMode();
                }

                if (jobType == JobType.Flash)
                {
                    okB = xCOM.EnterFactoryModeByReset();
                }

                if (!okB)
                {
                    devData.Add(new string[] { "0", "Enter Factory Mode Fail." });
                    return devData;
                }
            }
            else
            {
                _AsyncLog = "\r\nDevice Setting Data:" + xCOM.CurrSetting + "\r\n";
                _AsyncLog = _AsyncLog + "Enter Factory Mode. \r\n  Send:" + xCOM.SendStr + "\r\n  Recieved:" + xCOM.RecievedStr + " (No Response is ok.) " + xCOM.GetCurrMessage() + "\r\n";

                if (!bgWorker.IsBusy)
                {
                    lblBLVer.Text = xCOM.moduleBLV;
                    lblFWVer.Text = xCOM.moduleFV;
                    lblFWStatus.Text = xCOM.moduleFWStatus.ToString();
                    lblCOMPort.Text = xCOM.portName;
                    lblModuleInfo.Text = "Module ID:" + xCOM.moduleID + "  Module SN:" + xCOM.moduleSN;

                    Log(_AsyncLog);
                }
                else
                {
                    bgWorker.ReportProgress(_flashProgress);
                }
            }
            
            // Flash and ApproveSettings only need the device to be in the mode, so they return a
            // single "1" row here.
            if (jobType != JobType.DetectDevice)
            {
                devData.Add(new string[] { "1", "Enter Factory Mode Success." });
                return devData;
            }

            rb = xCOM.GetBootloaderVer();
            _AsyncLog = "\r\nBootLoader Version:" + xCOM.moduleBLV + "\r\n  Send:" + xCOM.SendStr + "\r\n  Recieved:" + xCOM.RecievedStr + "\r\n";

            if (!bgWorker.IsBusy)
            {
                Log(_AsyncLog);
            }
            else
            {
                bgWorker.ReportProgress(_flashProgress);
            }

            // If the bootloader version cannot be read, detection stops with a single "0" row and
            // none of the labels below are filled.
            if (!rb)
            {
                devData.Add(new string[] { "0", "Get Boot Loader Version Fail." });
                return devData;
            }
            
            // These label writes have no IsBusy check; only JobType.DetectDevice reaches them.
            lblBLVer.Text = xCOM.moduleBLV;
            lblFWVer.Text = xCOM.moduleFV;
            lblFWStatus.Text = xCOM.moduleFWStatus.ToString();
            lblCOMPort.Text = xCOM.portName;
            lblModuleInfo.Text = "Module ID:" + xCOM.moduleID + "  Module SN:" + xCOM.moduleSN;

            // A firmware status other than 1 ends detection with code "2" and the identity rows,
            // but no setting rows are read.
            if (xCOM.moduleFWStatus != 1) //Program invalid.
            {
                devData.Add(new string[] { "2", "Firmware is not completed." });
                devData.Add(new string[] { xCOM.NL_vid, xCOM.NL_pid, xCOM.NL_sn });
                devData.Add(new string[] { xCOM.moduleBLV });
                devData.Add(new string[] { xCOM.moduleID, xCOM.moduleSN, xCOM.moduleFV });
                return devData;
            }

            if (xCOM.GetDeviceSetting())
            {
                RecieveData = xCOM.RecievedBA;
                Log("Send:" + xCOM.SendStr);
                Log("Recieved:" + xCOM.RecievedStr);
                devData.Add(new string[] { "1", "Detect Device and Get Setting Success!" });
                devData.Add(new string[] { xCOM.NL_vid, xCOM.NL_pid, xCOM.NL_sn });
                devData.Add(new string[] { xCOM.moduleBLV });
                devData.Add(new string[] { xCOM.moduleID, xCOM.moduleSN, xCOM.moduleFV });
                // Appends feature-setting rows built from the bootloader version and the raw
                // setting bytes to the same list.
                RenbetixLinkUtil.GenFeatureSettingList(xCOM.moduleBLV, RecieveData, ref devData);
            }
            else
            {
                devData.Add(new string[] { "0", "Get Device Setting Fail." });
                return devData;
            }


            return devData;
        }

        /// <summary>
        /// Enters the device through ApproveSettings and writes EncString with SetDeviceSetting.
        /// Returns "1,..." or "0,..."; when the mode cannot be entered, the message is the one from
        /// DetectDevice. The connection is disconnected in all cases but not disposed.
        /// </summary>
        public string SaveDeviceSetting(string EncString)
        {
            string s = "";
            List<string[]> devData = DetectDevice(JobType.ApproveSettings);

            string[] dstr1 = devData[0];

            if (dstr1[0] == "1")
            {
                if (!xCOM.SetDeviceSetting(EncString))
                {
                    s = "0,Save Device Setting Fail.";
                }
                else
                {
                    s = "1,Save Device Setting Success.";
                }
            }
            else
            {
                s = "0," + dstr1[1];
            }

            if (xCOM != null)
            {
                xCOM.Disconnect();
            }
            return s;
        }


        private delegate void LogCallback(string str);

        /// <summary>
        /// Script callers poll these three methods while FlashFirmwareAsync runs. _flashRet stays
        /// empty until the flash ends, progress goes from 0 to 99 during the transfer and is 100
        /// after the device reset, and the running flag is "1" or "0".
        /// </summary>
        public string GetFlashResult()
        {
            return _flashRet;
        }

        public string GetFlashProgress()
        {
            return _flashProgress.ToString();
        }

        public string GetIsFlashRunning()
        {
            if (_isFlashRunning)
            {
                return "1";
            }
            else
            {
                return "0";
            }
        }

        /// <summary>
        /// Stores the inputs and starts bgWorker, whose DoWork calls FlashFirmware.
        /// BackgroundWorker throws InvalidOperationException if RunWorkerAsync is called while it
        /// is still busy.
        /// </summary>
        public void FlashFirmwareAsync(string fileURL, string md5value)
        {
            _md5value = md5value;
            _fileURL = fileURL;

            _isFlashRunning = true;
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Flashes on the calling thread and also stores the result for GetFlashResult.
        /// </summary>
        public string FlashFirmwareStr(string fileURL, string md5value)
        {
            _flashRet = this.FlashFirmware(fileURL, md5value, false);
            return _flashRet;
        }

        /// <summary>
        /// Only step 0 does anything: it blanks the version, status and port labels before a new
        /// detection.
        /// </summary>
        private void RefreshUI(int iStep)
        {
            if (iStep == 0)
            {
                lblBLVer.Text = string.Empty;
                lblFWVer.Text = string.Empty;
                lblCOMPort.Text = string.Empty;
                lblFWStatus.Text = String.Empty;
            }
        }

        /// <summary>
        /// Downloads the firmware, checks its MD5, enters the device through JobType.Flash, sends
        /// each command from GetFlashFirmwareCmd, then finishes and resets the device. Each result
        /// string ends with the time since the start. Whether the UI is updated directly or through
        /// ReportProgress depends on bgWorker.IsBusy, not on isAsync. Every exit clears
        /// _isFlashRunning and sets _flashRet.
        /// </summary>
        public string FlashFirmware(string fileURL, string md5value, bool isAsync)
        {
            string rstring = string.Empty;

            this._fileURL = fileURL;
            this._md5value = md5value;
            this._flashRet = string.Empty;
            _flashProgress = 0;
            _isFlashRunning = true;
            DateTime dt1, dt2;
            dt1 = DateTime.Now;
            TimeSpan ts;

            bool fileDownloadSuccess = false;
            int dlTimes = 0;
            byte[] fileDL;
            // The loop repeats while dlTimes <= 3, so there are up to four attempts: after the
            // fourth, dlTimes is 4 and the loop ends. The MD5 is compared without regard to letter
            // case.
            do
            {
                dlTimes++;
                fileDL = RenbetixLinkUtil.ReadWebFile3(this._fileURL);
                string mdStr = RenbetixLinkUtil.GetMD5(fileDL);

                _AsyncLog = "MD5=" + mdStr.ToUpper() + " okMD5=" + md5value.ToUpper();

                if (bgWorker.IsBusy)
                {
                    bgWorker.ReportProgress(0);
                }
                else
                {
                    Log(_AsyncLog);
                }

                dt2 = DateTime.Now;
                ts = dt2 - dt1;

                // A one-byte result from ReadWebFile3 counts as a failed download, while a wrong
                // MD5 counts as an invalid file. Only the message from the last attempt is kept.
                if (fileDL.Length == 1)
                {
                    rstring = "0,Download Firmware File Fail!(" + ts.ToString() + ")";
                }
                else
                {
                    if (mdStr.ToUpper() != md5value.ToUpper())
                    {
                        rstring = "0, Download Firmware File Invalid!(" + ts.ToString() + ")";
                    }
                    else
                    {
                        fileDownloadSuccess = true;
                    }
                }
            } while (!fileDownloadSuccess && dlTimes <= 3);

            //send error message and stop.
            if (!fileDownloadSuccess)
            {
                _isFlashRunning = false;
                _flashRet = rstring;
                return rstring;
            }

            List<string[]> devData = DetectDevice(JobType.Flash);
            string[] dstr1 = devData[0];
            dt2 = DateTime.Now;
            ts = dt2 - dt1;



            // Only code "0" stops here. Code "2" cannot come back for JobType.Flash, because
            // DetectDevice returns before the firmware status check.
            if (dstr1[0] == "0")
            {
                rstring = "0," + dstr1[1] + "(" + ts.ToString() + ")";
                if (xCOM != null)
                {
                    xCOM.Disconnect();
                }
                _isFlashRunning = false;
                _flashRet = rstring;
                return rstring;
            }

            List<byte[]> flashDataList;

            int flashCMDTimes, counter;
            double donePercent;

            flashDataList = xCOM.GetFlashFirmwareCmd(fileDL);
            flashCMDTimes = flashDataList.Count;

            if (!bgWorker.IsBusy)
            {
                lblPercent.Text = "0%";
                // The percent label now takes part of the bar's width.
                progressBar1.Width = this.Width - lblPercent.Width;
            }
            else
            {
                bgWorker.ReportProgress(0);
            }

            dt2 = DateTime.Now;
            ts = dt2 - dt1;

            for (counter = 0; counter < flashCMDTimes; counter++)
            {
                // Progress is scaled to 99 so that 100 is only reached after the device reset. For
                // example, with 200 commands: command 0 gives 0.495, which becomes 0; command 99
                // gives 49.5, which becomes 49; the last gives 99.
                donePercent = (counter + 1.0) / flashCMDTimes * 99.0;
                _flashProgress = Convert.ToInt16(Math.Truncate(donePercent));

                // The first command that fails stops the flash and disconnects; later commands are
                // not sent.
                if (!xCOM.FlashDevice(flashDataList[counter]))
                {
                    rstring = "0,Flah Firmware Fail! (" + progressBar1.Value + "% =" + ts.ToString() + ")";
                    _isFlashRunning = false;
                    _flashRet = rstring;

                    if (xCOM != null)
                    {
                        xCOM.Disconnect();
                    }

                    return rstring;
                }
                else
                {
                    _AsyncLog = _flashProgress.ToString() + "%  " + counter.ToString() + " : " + xCOM.success_waitms.ToString() + " CMD:" + RenbetixLinkUtil.ByteArray2HEXStringWithSpace(flashDataList[counter]);

                    if (!bgWorker.IsBusy)
                    {
                        progressBar1.Value = _flashProgress;
                        lblPercent.Text = progressBar1.Value.ToString() + "%.";
                        Log(_AsyncLog);
                    }
                    else
                    {
                        bgWorker.ReportProgress(_flashProgress);
                    }
                }
            }

            dt2 = DateTime.Now;
            ts = dt2 - dt1;

            //now Finish
            bool b = xCOM.FinishFlashFirmware();

            _AsyncLog = "\r\nFinishFlashFirmware procedure. \r\n  Send:" + xCOM.SendStr + "\r\n  Recieved:" + xCOM.RecievedStr + "\r\n";
            if (!bgWorker.IsBusy)
            {
                Log(_AsyncLog);
            }
            else
            {
                bgWorker.ReportProgress(_flashProgress);
            }

            if (!b)
            {
                rstring = "0,Flah Firmware Fail at last stage.! (" + progressBar1.Value + "% =" + ts.ToString() + ")";
                _isFlashRunning = false;
                _flashRet = rstring;

                if (xCOM != null)
                {
                    xCOM.Disconnect();
                }

                return rstring;
            }
            // Progress becomes 100 only after the reset.
            xCOM.ResetDevice();

            _flashProgress = 100;
            _AsyncLog = _flashProgress.ToString() + "%  ";
            if (!bgWorker.IsBusy)
            {
                progressBar1.Value = _flashProgress;
                lblPercent.Text = progressBar1.Value.ToString() + "%.";
                Log(_AsyncLog);
            }
            else
            {
                bgWorker.ReportProgress(_flashProgress);
            }

            rstring = "1,Flash Firmware Success! (" + ts.ToString() + ")";
            _isFlashRunning = false;
            _flashRet = rstring;

            if (xCOM != null)
            {
                xCOM.Disconnect();
            }

            return rstring;
        }

        /// <summary>
        /// Shows an open dialog for .nle files, displays the text it read in a message box and
        /// returns it. Cancelling the dialog or a read error returns an empty string.
        /// </summary>
        public string OpenLocalSettingFile()
        {
            string encString = string.Empty;
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            openFileDialog1.Title = "Open Exist Module Setting File. ";
            openFileDialog1.InitialDirectory = string.Empty;
            openFileDialog1.Filter = "Setting Files (*.nle)|*.nle";
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    StreamReader sr = new StreamReader(openFileDialog1.FileName);

                    encString = sr.ReadToEnd();
                    sr.Close();

                    System.Windows.Forms.MessageBox.Show(encString);

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error: Could not read file. Original error:" + ex.Message);
                }
            }

            return encString;
        }

        /// <summary>
        /// Writes encString to the chosen .nle file and reports the outcome only in a message box;
        /// the return value is string.Empty in every case.
        /// </summary>
        public string SaveLocalSettingFile(string modelName, string encString)
        {
            
            string rVal = string.Empty;
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();

            saveFileDialog1.Title = "Save Module Setting File.";
            saveFileDialog1.InitialDirectory = "";
            saveFileDialog1.Filter = "Setting Files (*.nle)|*.nle";
            saveFileDialog1.RestoreDirectory = true;
            saveFileDialog1.FileName = GenDefaultSettingFileName(modelName);
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    using (StreamWriter writer = new StreamWriter(saveFileDialog1.FileName))
                    {
                        writer.Write(encString);
                    }

                    System.Windows.Forms.MessageBox.Show("Save Setting File Success. \n\r\n\r File:" + saveFileDialog1.FileName, "Save Status");

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error: Could not save file. Original error:" + ex.Message, "Save Status");
                }
            }

            return rVal;
        }

        private string GenDefaultSettingFileName(string modelName)
        {
            // Builds the default file name from the model name, an underscore, a 14-digit local
            // time stamp (yyyyMMddHHmmss) and ".nle".
            return modelName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".nle";
        }




        /// <summary>
        /// Runs on the worker thread with the fields set by the caller before RunWorkerAsync.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            _flashRet = FlashFirmware(_fileURL, _md5value, true);
        }


        /// <summary>
        /// Runs on the UI thread. It reads _flashProgress and _AsyncLog from the fields rather than
        /// from e, so the values shown are whatever the worker last stored.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // At progress 0 the worker has just connected or downloaded, so the module labels are
            // filled from xCOM here.
            if (xCOM != null && this._flashProgress == 0)
            {
                lblBLVer.Text = xCOM.moduleBLV;
                lblFWVer.Text = xCOM.moduleFV;
                lblFWStatus.Text = xCOM.moduleFWStatus.ToString();
                lblCOMPort.Text = xCOM.portName;
                lblModuleInfo.Text = "Module ID:" + xCOM.moduleID + "  Module SN:" + xCOM.moduleSN;
            }
            progressBar1.Width = this.Width - lblPercent.Width;

            System.Drawing.FontStyle tF = lblPercent.Font.Style;
            System.Drawing.FontFamily newF = new System.Drawing.FontFamily(lblPercent.Font.Name);
            // The percent font grows with the bar's width. With the designer sizes, 540 - 60 = 480
            // px gives 9.5 * 480 / 320 = 14.25 points.
            System.Drawing.Font newFo = new System.Drawing.Font(newF, (float)(9.5 * progressBar1.Width / 320), tF);
            lblPercent.Font = newFo;

            progressBar1.Value = this._flashProgress;
            lblPercent.Text = this._flashProgress.ToString() + "%";

            if (this._AsyncLog.Length > 0)
            {
                Log(_AsyncLog);
            }
        }

        /// <summary>
        /// Only exceptions and cancellation are shown here; the flash result itself is in
        /// _flashRet.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + e.Error.Message);
            }
            else if (e.Cancelled)
            {
                System.Windows.Forms.MessageBox.Show("Flash Firmware canceled.");
            }
        }


        private void button1_Click(object sender, EventArgs e)
        {
            // Runs a detection and reverses the encryption and serialization to log the code and
            // message from row 0.
            string s = DetectDeviceStr();
            string decS = DataTranslate.Decrypt(s);
            List<string[]> dstr2 = DataTranslate.Deserialize<List<string[]>>(decS);
            string[] dstr1 = dstr2[0];
            Log(dstr1[0] + "  " + dstr1[1]);
            return;
        }

        private void button3_Click(object sender, EventArgs e)
        {
            string s = encString1;
            // Sends a fixed encrypted setting string to the device. The string is first decrypted
            // and deserialized locally, and then passed unchanged to SaveDeviceSetting.
            s = "GLVFLNKuiaw78DYDTs6cS7TjDFT9%NmShmyDJ/rwYpCcryLSUyxELzxv1YO/FkD2fQEBAVp0yiUT6b%%5VksszB8xaud1I8NaG8c5g5%oNdjy5WZe1A2lAJMM2cittQVcXOA9Jfd552VQUv69htP%JtHPNcd4zSNqZWfBK%9tVBxN1Nv15n4nLBpDyiAjNRde9nrugD7zhsF8SS7pMDmogKbuQ8uZDQ0Mj%YWBHbUdAGazi3tpxxJEm1MiR1IQfPNt4Z/LSZaBwvJA3%oxG%qRS96pxJoxECSGzlnU%I9h2zeOJ9UITXTzlw17vVQ3B2q2FVfW1Rmz6NuBHVVKIfezPsRMh1cD3ytbbknuvk%jWI1lheoljzCfk5f7ilVkmXiVFWnVjrXgust/SWCpv7a2cbtf9FBBIQ5ffRzEHW5HYAEzC4x9CeE8K5mUupnkgvx6yEI1TprOxsC6VT%r81ZsGeLEss2taggI1r0hYTNggDil8jzun69G8FI7EDVZRlkLY6uFM1z3V4RikDc5NS9jCPcrFTrCh81YbF/ThsQzFWniiUqAjiXOgybT2uMZ3ugHKaWPK8i6ZWmSglAzUU3ldDBq7CfMza0k2LUJPYE9AaHDiDZrLHIQfpNMOt/SCmuh3JhFipHTY%w831ElMxT41WtU%xnkvfCwkw78JyamFHw/Iwra6lqOIa1xe9I/5MStc1y/Wazm29WsebkbKru3YWVM8ddJLLtS74kGhWxMv6gKJqpKzai0kWlJcjUFC5hm15jcjtc8szi4v71xFrwNJRkFhUNp8sF8rXfTVvQpAqun/R4arp0x292ucA3k/ZJkS4Mi9xg7dfps5XxAi0V7Wh3irSTucJ3aMZcdC7yp%BANrN3iybXYWyshV6rcXMvkL4zxJjNMJR58sA9w9iWyCrRWx7mIbDCM6JTVPBs69HEuJkhnY2%ROOINq3TXqNSllIuCxFRVjjfw%ZetB5p1/BrqB5p2We66e5EecvK36eIYrFjHtvVqP0lXbIpLsHeV3OQcln5Qb4cumkt2cRD0Ijp9bQZjaeBW2iHMagJ/dccDeG702iEfkr6jgTqYAt6KmpB0jQBdJaOP3r6TknXjTZez89hQe9PlnYigMLxZF%yp2hCaEgq6Pb/Lh/o7B201OkZ0%OJWadKL8AY5iWAArk8ok66AnXqjDLmSDFrIJ9g6fwY6wu0vRUgPnmh8o1dc5r4hw4DtuYPMzIY%fhcgpnLS8b%DE5YHIRtyTv%OKVR4gbneeKw8nD1N6zWFTOrScXsO%oUa8WDSRqXmIp9t6D61XKNuz1PIK42YBcZGzzeFR3qEMEpZ/fynZtPAxwqUEJyty4f9piA3IFQGXW6ujZpNdMOK3P3u3R0YLSP5rIcU4yb6R2XkxmcBs/6mEJaUN/FwWc2SEpODCMMDmo9Sy/Cayy11jn7zOdkmX1DdiCtTtbficynIZ3c4AKNADfYc%yK8hlXShO5ki84IQTa7lmX9p2kt8ctXhG6zAzxHUG3RiNVC%2q0NrmazYulFIuRqvSn26LcdMtkzj24OlMBC1tPwCkkKBzK%h0Cp%u9gPtmeCKma3nmrpd3Kiw9GwQzSViu8Py4T%jFP4trVpVIhNJD4q7YR66UEHNjr1lS4VSU7ldSo5RofhfkAIiDOS4HhYE541yOR1YJmGfxm3DxMGisXZXIsKVprVZ0naRcIcNZh7ZS1K9zKUSmMIfedzU9R3NDf0qJJVvr0sirlZbiukyraJE3XA2k4%AMIQe8QFsdthTF8XDxKUsblLeBvTi4WZtGGROURVS66KR%r%oU2u6Z5jIYZjPgaZodiXo5zc%aXOPoS4jYNIwNLqX75dCNkasJItFfPiQKWaBJU%7%dBCbYWqazHhvSS/Noc4Z1ZoPADyCmaybZgez/yLjVbxDWEUPyBYdaqW7cy5y/Ic811WrfsyJrE64/ZcviaB/FIZJwJzKv6/phGtq8c8YJUoJOr9lEa9aLcT7SR18OYcCne7ajUOmWncimojouyah%RckChxoGALM1iKpaFwg9AAc7O%lBsCpMJ58RsbZSggqrIE%%QS5LnMARuA42LaCvOaFw%Y8IlUCAiv2TyBGDgt5LAehy9yNgh2ueJblyuu2IPKUj/VTnStlHW53iCVj5XNj/2IT15EhNoS60gHSZEEVOOtdqkrA6Y0TRgeY0h1UOmXwPBfsKhpQwQm7QMbdTmXipASuMqo8BbhePyKTRgMjePw3OXHkDajthwuqkmJO/X0ycMpC6feLKqzwhPQBrl9yDZHpgeJ3kkfc5qSPIc5gLNBBbtGuTkT6q9L94W3lIZpuMhaPfDqm3ZwyyUt6YGJFhr3P4BJXks5%aBBjXXBnoHzuzt8P81tARZTVxPrSl%xLPaEajonSDeGgqYJSJjLzO8RP2UlhQssqWHEHw3r3rGbuZFg%JI//IurcmXKws6NaoDZ6obMHk8eCNgWq500FZa2uUa6E4Tdkmhj%Pc2ynQWZL3pbfpf5qVyVqOd1%mr4jykCzzwdOCZwSS/RhDyjc2W0PY0e5cRxv6kklIkN16cGguhLThk1kVzWiEBL6Pezlkfz00Oy0AgBapfbDt9V6OM82X/Q==";
            string ds1 = DataTranslate.Decrypt(s);
            List<string[]> dstr2 = DataTranslate.Deserialize<List<string[]>>(ds1);
            string x = SaveDeviceSetting(s);
            Log(x);

            return;
        }

        private void btn_Test_Click(object sender, EventArgs e)
        {
            OpenLocalSettingFile();

            return;
        }

        private void btn_TEST2_Click(object sender, EventArgs e)
        {
            SaveLocalSettingFile("MODELNAME", "abcdefg");
        }

        private void button4_Click_1(object sender, EventArgs e)
        {//Flash
            string mes = "Manual Flash the Latest Version Firmware";
            mes = mes + "\r\n Make sure the connected module is " + cboxModule.SelectedItem;
            mes = mes + "\r\n Wrong Module will cause the Module Fail!";
            mes = mes + "\r\n Press [OK] to continue flash firmware!";

            DialogResult bOK = System.Windows.Forms.MessageBox.Show(mes, "Manual Flash Confirmation", System.Windows.Forms.MessageBoxButtons.OKCancel);
            if (bOK != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // bAsync is always false, so this button flashes on the UI thread; btnFlashAsnyc_Click
            // is the worker version.
            bool bAsync = false;
            // The combo index selects the matching _Model row for the MD5 and URL.
            string[] selMod = _Model[cboxModule.SelectedIndex];
            _md5value = selMod[1];
            _fileURL = selMod[2];

            if (!bAsync)
            {
                _flashRet = FlashFirmware(_fileURL, _md5value, false);
            }
            else
            {
                bgWorker.RunWorkerAsync();
            }
        }

        private void btnFlashAsnyc_Click(object sender, EventArgs e)
        {//Flash Asnyc
            string mes = "Manual Flash the Latest Version Firmware";
            mes = mes + "\r\n Make sure the connected module is " + cboxModule.SelectedItem;
            mes = mes + "\r\n Wrong Module will cause the Module Fail!";
            mes = mes + "\r\n Press [OK] to continue flash firmware!";

            DialogResult bOK = System.Windows.Forms.MessageBox.Show(mes, "Manual Flash Confirmation", System.Windows.Forms.MessageBoxButtons.OKCancel);
            if (bOK != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            string[] selMod = _Model[cboxModule.SelectedIndex];
            _md5value = selMod[1];
            _fileURL = selMod[2];
            // Uses the same model lookup as button4_Click_1, but flashes on bgWorker so that the
            // UI stays responsive.
            bgWorker.RunWorkerAsync();
        }

        private void btnClearLog_Click(object sender, EventArgs e)
        {
            textBox1.Clear();
            // After the log is cleared, the control's version is written as its first line.
            Log(xVersion);
        }

        private void GarreRa_Load(object sender, EventArgs e)
        {
            // Runs after the constructor, so the version already shown in lblVersion and the
            // constructor's log line are not updated.
            xVersion = GetActiveXVersion();
        }

        private void lblEngLabel_Click(object sender, EventArgs e)
        {

        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit Dispose; xCOM is not disposed
            // here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblPercent = new System.Windows.Forms.Label();
            this.bgWorker = new System.ComponentModel.BackgroundWorker();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblModuleInfo = new System.Windows.Forms.Label();
            this.cboxModule = new System.Windows.Forms.ComboBox();
            this.lblCOMPort = new System.Windows.Forms.Label();
            this.lblFWStatus = new System.Windows.Forms.Label();
            this.lblFWVer = new System.Windows.Forms.Label();
            this.lblBLVer = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnClearLog = new System.Windows.Forms.Button();
            this.btn_TEST2 = new System.Windows.Forms.Button();
            this.btn_Test = new System.Windows.Forms.Button();
            this.btnFlashAsnyc = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button3 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.lblEngLabel = new System.Windows.Forms.Label();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.BackColor = System.Drawing.SystemColors.Control;
            this.progressBar1.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.progressBar1.ForeColor = System.Drawing.Color.Cyan;
            this.progressBar1.Location = new System.Drawing.Point(0, 0);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(4);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(480, 75);
            this.progressBar1.Step = 1;
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 0;
            this.progressBar1.UseWaitCursor = true;
            // 
            // lblPercent
            // 
            this.lblPercent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPercent.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(234)))), ((int)(((byte)(223)))));
            this.lblPercent.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.lblPercent.ForeColor = System.Drawing.Color.DarkOliveGreen;
            this.lblPercent.Location = new System.Drawing.Point(480, 0);
            this.lblPercent.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblPercent.Name = "lblPercent";
            this.lblPercent.Size = new System.Drawing.Size(60, 38);
            this.lblPercent.TabIndex = 7;
            this.lblPercent.Text = "100%";
            this.lblPercent.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // bgWorker
            // 
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.bgWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(234)))), ((int)(((byte)(223)))));
            this.panel2.Controls.Add(this.panel1);
            this.panel2.Controls.Add(this.lblEngLabel);
            this.panel2.Location = new System.Drawing.Point(0, 75);
            this.panel2.Margin = new System.Windows.Forms.Padding(4);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(540, 376);
            this.panel2.TabIndex = 8;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.LightGray;
            this.panel1.Controls.Add(this.lblVersion);
            this.panel1.Controls.Add(this.lblModuleInfo);
            this.panel1.Controls.Add(this.cboxModule);
            this.panel1.Controls.Add(this.lblCOMPort);
            this.panel1.Controls.Add(this.lblFWStatus);
            this.panel1.Controls.Add(this.lblFWVer);
            this.panel1.Controls.Add(this.lblBLVer);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.btnClearLog);
            this.panel1.Controls.Add(this.btn_TEST2);
            this.panel1.Controls.Add(this.btn_Test);
            this.panel1.Controls.Add(this.btnFlashAsnyc);
            this.panel1.Controls.Add(this.button4);
            this.panel1.Controls.Add(this.textBox1);
            this.panel1.Controls.Add(this.button3);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Location = new System.Drawing.Point(4, 34);
            this.panel1.Margin = new System.Windows.Forms.Padding(4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(531, 338);
            this.panel1.TabIndex = 6;
            // 
            // lblVersion
            // 
            this.lblVersion.BackColor = System.Drawing.Color.Transparent;
            this.lblVersion.Location = new System.Drawing.Point(9, 82);
            this.lblVersion.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(136, 30);
            this.lblVersion.TabIndex = 8;
            this.lblVersion.Text = "AX Ver:";
            // 
            // lblModuleInfo
            // 
            this.lblModuleInfo.AutoSize = true;
            this.lblModuleInfo.Location = new System.Drawing.Point(8, 54);
            this.lblModuleInfo.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblModuleInfo.Name = "lblModuleInfo";
            this.lblModuleInfo.Size = new System.Drawing.Size(97, 18);
            this.lblModuleInfo.TabIndex = 20;
            this.lblModuleInfo.Text = "Module Info.";
            // 
            // cboxModule
            // 
            this.cboxModule.FormattingEnabled = true;
            this.cboxModule.Items.AddRange(new object[] {
            "A,B;C",
            "D",
            "E"});
            this.cboxModule.Location = new System.Drawing.Point(10, 291);
            this.cboxModule.Margin = new System.Windows.Forms.Padding(4);
            this.cboxModule.Name = "cboxModule";
            this.cboxModule.Size = new System.Drawing.Size(180, 26);
            this.cboxModule.TabIndex = 19;
            // 
            // lblCOMPort
            // 
            this.lblCOMPort.AutoSize = true;
            this.lblCOMPort.Location = new System.Drawing.Point(424, 20);
            this.lblCOMPort.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblCOMPort.Name = "lblCOMPort";
            this.lblCOMPort.Size = new System.Drawing.Size(62, 18);
            this.lblCOMPort.TabIndex = 17;
            this.lblCOMPort.Text = "COMnn";
            // 
            // lblFWStatus
            // 
            this.lblFWStatus.AutoSize = true;
            this.lblFWStatus.Location = new System.Drawing.Point(321, 21);
            this.lblFWStatus.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblFWStatus.Name = "lblFWStatus";
            this.lblFWStatus.Size = new System.Drawing.Size(40, 18);
            this.lblFWStatus.TabIndex = 17;
            this.lblFWStatus.Text = "0x00";
            // 
            // lblFWVer
            // 
            this.lblFWVer.AutoSize = true;
            this.lblFWVer.Location = new System.Drawing.Point(194, 20);
            this.lblFWVer.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblFWVer.Name = "lblFWVer";
            this.lblFWVer.Size = new System.Drawing.Size(28, 18);
            this.lblFWVer.TabIndex = 17;
            this.lblFWVer.Text = "0.0";
            // 
            // lblBLVer
            // 
            this.lblBLVer.AutoSize = true;
            this.lblBLVer.Location = new System.Drawing.Point(87, 20);
            this.lblBLVer.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblBLVer.Name = "lblBLVer";
            this.lblBLVer.Size = new System.Drawing.Size(28, 18);
            this.lblBLVer.TabIndex = 17;
            this.lblBLVer.Text = "0.0";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(382, 20);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(48, 24);
            this.label3.TabIndex = 16;
            this.label3.Text = "Port:";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(267, 20);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(54, 24);
            this.label4.TabIndex = 16;
            this.label4.Text = "Status:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(140, 20);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 24);
            this.label2.TabIndex = 16;
            this.label2.Text = "F.W.:";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 20);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 24);
            this.label1.TabIndex = 16;
            this.label1.Text = "B.L. Ver:";
            // 
            // btnClearLog
            // 
            this.btnClearLog.Location = new System.Drawing.Point(390, 252);
            this.btnClearLog.Margin = new System.Windows.Forms.Padding(4);
            this.btnClearLog.Name = "btnClearLog";
            this.btnClearLog.Size = new System.Drawing.Size(52, 34);
            this.btnClearLog.TabIndex = 15;
            this.btnClearLog.Text = "C";
            this.btnClearLog.UseVisualStyleBackColor = true;
            this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);
            // 
            // btn_TEST2
            // 
            this.btn_TEST2.Location = new System.Drawing.Point(296, 252);
            this.btn_TEST2.Margin = new System.Windows.Forms.Padding(4);
            this.btn_TEST2.Name = "btn_TEST2";
            this.btn_TEST2.Size = new System.Drawing.Size(86, 34);
            this.btn_TEST2.TabIndex = 14;
            this.btn_TEST2.Text = "SAVE";
            this.btn_TEST2.UseVisualStyleBackColor = true;
            this.btn_TEST2.Click += new System.EventHandler(this.btn_TEST2_Click);
            // 
            // btn_Test
            // 
            this.btn_Test.Location = new System.Drawing.Point(201, 252);
            this.btn_Test.Margin = new System.Windows.Forms.Padding(4);
            this.btn_Test.Name = "btn_Test";
            this.btn_Test.Size = new System.Drawing.Size(86, 34);
            this.btn_Test.TabIndex = 14;
            this.btn_Test.Text = "OPEN";
            this.btn_Test.UseVisualStyleBackColor = true;
            this.btn_Test.Click += new System.EventHandler(this.btn_Test_Click);
            // 
            // btnFlashAsnyc
            // 
            this.btnFlashAsnyc.Location = new System.Drawing.Point(296, 292);
            this.btnFlashAsnyc.Margin = new System.Windows.Forms.Padding(4);
            this.btnFlashAsnyc.Name = "btnFlashAsnyc";
            this.btnFlashAsnyc.Size = new System.Drawing.Size(123, 34);
            this.btnFlashAsnyc.TabIndex = 13;
            this.btnFlashAsnyc.Text = "Flash(Asnyc)";
            this.btnFlashAsnyc.UseVisualStyleBackColor = true;
            this.btnFlashAsnyc.Click += new System.EventHandler(this.btnFlashAsnyc_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(201, 291);
            this.button4.Margin = new System.Windows.Forms.Padding(4);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(86, 34);
            this.button4.TabIndex = 13;
            this.button4.Text = "Flash";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click_1);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(0, 116);
            this.textBox1.Margin = new System.Windows.Forms.Padding(4);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox1.Size = new System.Drawing.Size(505, 126);
            this.textBox1.TabIndex = 12;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(106, 252);
            this.button3.Margin = new System.Windows.Forms.Padding(4);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(86, 34);
            this.button3.TabIndex = 9;
            this.button3.Text = "Setting";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(9, 252);
            this.button1.Margin = new System.Windows.Forms.Padding(4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(90, 34);
            this.button1.TabIndex = 5;
            this.button1.Text = "Detect";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // lblEngLabel
            // 
            this.lblEngLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblEngLabel.AutoSize = true;
            this.lblEngLabel.Font = new System.Drawing.Font("新細明體", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.lblEngLabel.ForeColor = System.Drawing.Color.FloralWhite;
            this.lblEngLabel.Location = new System.Drawing.Point(176, 8);
            this.lblEngLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblEngLabel.Name = "lblEngLabel";
            this.lblEngLabel.Size = new System.Drawing.Size(179, 22);
            this.lblEngLabel.TabIndex = 7;
            this.lblEngLabel.Text = "Engineering Mode";
            this.lblEngLabel.Click += new System.EventHandler(this.lblEngLabel_Click);
            // 
            // GarreRa
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(234)))), ((int)(((byte)(223)))));
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lblPercent);
            this.Controls.Add(this.panel2);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "GarreRa";
            this.Size = new System.Drawing.Size(540, 452);
            this.Load += new System.EventHandler(this.GarreRa_Load);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion


    }
}
