/*
 * Runs as a hidden tray form that schedules a daily batch close on a payment terminal. On load it
 * hides itself, points the current user's Run registry value at this executable, and reads a close
 * time from the Configs table into timeClose, which starts the 1000 ms timer. When a tick lands in
 * the close window, it calls LoadComm, InitPOS and ProcessBatchClose in that order on the UI
 * thread. LoadComm must come first because the field pg carries its CommSetting into the other
 * two. Results appear as tray balloon tips, and the tray menu can launch ELLATRASoft.exe or exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using POSLink;
using Tai;
using Tai.Core.Utilities;
using Tai.Data;

namespace ELLATRA.WinService
{
    public partial class frmRun : Form
    {
        #region ----------------- Definitions -------------
        /// <summary>
        /// Used both as the Run registry value name (with ".exe" appended) and as the base of the
        /// process names killed on exit.
        /// </summary>
        private string _appName = "ELLATRA.WinService";
        /// <summary>
        /// Null means no batch close is scheduled; the timer starts only after load has set it.
        /// </summary>
        private DateTime? timeClose = null;
        /// <summary>
        /// Shared connection object: LoadComm sets its CommSetting, InitPOS sends through it, and
        /// ProcessBatchClose copies its CommSetting.
        /// </summary>
        private PosLink pg = new PosLink();
        /// <summary>
        /// Holds the outcome of the most recent InitPOS call.
        /// </summary>
        private ProcessTransResult result = new ProcessTransResult();
        #endregion
        #region ----------------- Constructors ------------
        public frmRun()
        {
            InitializeComponent();

        }
        #endregion
        #region ----------------- Loading Form ------------
        private void frmRun_Load(object sender, EventArgs e)
        {
            // Sleeps on a worker thread, then marshals back with Invoke, so Hide runs only after
            // Load has returned and the form has been shown.
            var t = new Thread(() =>
            {
                Thread.Sleep(50);
                this.Invoke(new MethodInvoker(() =>
                {
                    this.Hide();
                    #region ELLATRA Service
                    //Registry
                    string runKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

                    try
                    {
                        // The existing value is deleted and rewritten so the Run entry always
                        // points at the current Application.ExecutablePath. Any failure here,
                        // including a missing key, is swallowed.
                        using (var regKey = Registry.CurrentUser.OpenSubKey(runKeyPath, true))
                        {
                            var objRegValue = regKey.GetValue(_appName + ".exe");

                            if (objRegValue != null)
                            {
                                //Found -> try remove key
                                regKey.DeleteValue(_appName + ".exe");
                            }
                        }
                    }
                    catch { }

                    //Add key
                    using (var prmRegKey = Registry.CurrentUser.OpenSubKey(runKeyPath, true))
                    {
                        // This write is outside any try, so an exception here escapes the invoked
                        // delegate and skips the batch-close setup below.
                        prmRegKey.SetValue(_appName + ".exe", Application.ExecutablePath);
                    }

                    //Batch Close
                    using (var context = new TaiDataContext())
                    {
                        // Take(1) followed by SingleOrDefault yields the first matching row, or
                        // null when none exist.
                        var timeCloseOfDb = context.Configs.Where(i => i.Key.Equals("time_app_close") && i.Site.Equals("main") && i.Lang.Equals("vn")).Take(1).SingleOrDefault();
                        if (timeCloseOfDb != null && timeCloseOfDb.Content.HasValue())
                        {
                            // The date part is today; the timer moves it on by a day once today's
                            // batch close is done or its window has passed.
                            this.timeClose = string.Format("{0:dd/MM/yyyy}", DateTime.Today).ToDate(timeCloseOfDb.Content);
                            // If the text cannot be combined into a date, timeClose stays null,
                            // the menu text is unchanged and the timer never starts.
                            if (this.timeClose.HasValue)
                            {
                                // The request goes out 30 minutes before the configured time.
                                // "22:00" gives 21:30 today. "00:00" means the coming midnight, so
                                // today 00:00 plus one day minus 30 minutes gives 23:30 today.
                                if (timeCloseOfDb.Content.StartsWith("00:00"))
                                {
                                    this.timeClose = this.timeClose.Value.AddDays(1).AddMinutes(-30);
                                }
                                else
                                {
                                    this.timeClose = this.timeClose.Value.AddMinutes(-30);
                                }

                                proSalonPOSServicesToolStripMenuItem.Text = string.Format("Send request batch close at {0:hh:mm tttt}", this.timeClose);
                                timerBatchClose.Start();
                            }
                        }
                    }
                    #endregion
                }));  
            });
            t.Start();
        }
        #endregion
        #region ----------------- Other -------------------
        private void picLogo_Click(object sender, EventArgs e)
        {
            this.Hide();
        }
        #endregion
        #region ----------------- Events ------------------
        private void toolStripMenuItemExit_Click(object sender, EventArgs e)
        {
            // Only the first matching process per name is killed. If that is this process, it ends
            // here before Application.Exit runs.
            KillProcByName(_appName + ".exe");
            KillProcByName(_appName + ".exe*32");
            KillProcByName(_appName + ".vshost.exe");

            Application.Exit();
        }
        private bool KillProcByName(string strProcname)
        {
            bool blnRet = false;
            // Removes ".exe" wherever it appears and lowercases the name, so
            // "ELLATRA.WinService.vshost.exe" is compared as "ellatra.winservice.vshost" against
            // ProcessName, which has no extension.
            string p = strProcname.ToLower().Trim().Replace(".exe", string.Empty);
            foreach (Process clsProcess in Process.GetProcesses())
            {
                if (clsProcess.ProcessName.ToLower() == p)
                {
                    clsProcess.Kill();
                    blnRet = true;
                    break;
                }
            }
            return blnRet;
        }
        private void toolStripMenuItemStartSoftWare_Click(object sender, EventArgs e)
        {
            try
            {
                // The catch covers only creating and starting this thread; Process.Start runs
                // later on the new thread, outside it.
                var t = new Thread(() =>
                {
                    Thread.Sleep(100);
                    String excpath = DirFile.GetRootPath("ELLATRASoft.exe");
                    var sProcess = new Process { StartInfo = new ProcessStartInfo(excpath) };
                    sProcess.Start();
                });
                t.Start();
            }
            catch { }
        }
        private void timerBatchClose_Tick(object sender, EventArgs e)
        {
            if (this.timeClose.HasValue)
            {
                var now = DateTime.Now;
                // Fires only when a tick lands within 20 seconds after timeClose. With the 1000 ms
                // interval that gives about 20 chances. Once the window passes, timeClose moves to
                // the next day.
                if (this.timeClose.Value < now && now <= this.timeClose.Value.AddSeconds(20d))
                {
                    // Stopping first keeps later ticks from starting a second batch close while
                    // this one sleeps and talks to the terminal.
                    timerBatchClose.Stop();
                    var t = new Thread(() =>
                    {
                        Thread.Sleep(1000);
                        this.Invoke(new MethodInvoker(() =>
                        {
                            // Runs on the UI thread through Invoke, so the form is blocked for the
                            // whole terminal exchange.
                            this.LoadComm();
                            if(this.InitPOS())
                            {
                                this.ProcessBatchClose();
                                // Moves the close time forward a day only on success. For example,
                                // 21:30 today becomes 21:30 tomorrow.
                                this.timeClose = this.timeClose.Value.AddDays(1);
                                timerBatchClose.Start();
                            }
                            else
                            {
                                // The time is left unchanged, so a later tick still inside the
                                // 20-second window retries. Once the window is gone, the else
                                // branch below moves it a day.
                                timerBatchClose.Start();
                            }
                        }));
                    });
                    t.IsBackground = true;
                    t.Start();
                }
                else if (this.timeClose.Value < now)
                {
                    // Covers a close time already passed, for example when the app starts after
                    // it, so no batch close runs until the next day.
                    this.timeClose = this.timeClose.Value.AddDays(1);
                }
            }
        }

        #endregion
        #region ----------------- Methods POSLink ---------
        void LoadComm()
        {
            //CommSetting
            var objCommSetting = new CommSetting();
            //FileStream
            FileStream fs = new FileStream(DirFile.GetRootPath("commsetting.ini"), FileMode.OpenOrCreate);
            // FileMode.OpenOrCreate creates an empty file when none exists, leaving every
            // CommSetting field unset.
            StreamReader sr = new StreamReader(fs);
            string streamLine, key = "", value = "";
            int index;

            streamLine = sr.ReadLine();
            while (streamLine != null)
            {
                index = streamLine.IndexOf("=");
                // Lines without "=" are skipped.
                if (index == -1)
                {
                    streamLine = sr.ReadLine();
                    continue;
                }

                key = streamLine.Substring(0, index);
                int iLen = streamLine.Length - index;
                // Skips a line whose "=" is its last character, such as "PORT=", so an empty value
                // never overwrites a setting.
                if (iLen == 1)
                {
                    streamLine = sr.ReadLine();
                    continue;
                }
                // For "TIMEOUT= 60000", index is 7 and iLen is 7, so the value is " 60000" and is
                // trimmed to "60000". The key is not trimmed, and matching is case-sensitive, with
                // "CommType" in mixed case unlike the other keys. A repeated key keeps its last
                // value, and unknown keys are ignored.
                value = streamLine.Substring(index + 1, iLen - 1);
                if (key == "PORT")
                    objCommSetting.DestPort = value.Trim();
                else if (key == "IP")
                    objCommSetting.DestIP = value.Trim();
                else if (key == "SERIALPORT")
                    objCommSetting.SerialPort = value.Trim();
                else if (key == "TIMEOUT")
                    objCommSetting.TimeOut = value.Trim();
                else if (key == "CommType")
                    objCommSetting.CommType = value.Trim();
                else if (key == "BAUDRATE")
                    objCommSetting.BaudRate = value.Trim();
                streamLine = sr.ReadLine();
            }
            //Clean Up Connections
            fs.Close();
            sr.Close();

            //Set
            pg.CommSetting = objCommSetting;
        }

        bool InitPOS()
        {
            //ManageRequest
            var manageRequest = new ManageRequest();
            // Sends an INIT manage request as a connectivity check before the batch close.
            manageRequest.TransType = manageRequest.ParseTransType("INIT");
            manageRequest.Trans = manageRequest.ParseTrans("UNKNOWN");
            //Set
            pg.ManageRequest = manageRequest;
            result = pg.ProcessTrans();
            if (result.Code == ProcessTransResultCode.OK)
            {
                // Success needs a transport OK and a response carrying a result code; the value of
                // that code is not examined.
                if (pg.ManageResponse != null && pg.ManageResponse.ResultCode != null)
                {
                    return true;
                }
                else
                {
                    notifyEllatra.ShowBalloonTip(1000, "Warning", "Connect to PAX error. Unknown error: mg.manageResponse is null.", ToolTipIcon.Warning);
                }
            }
            else if (result.Code == ProcessTransResultCode.Timeout)
            {
                notifyEllatra.ShowBalloonTip(1000, "Warning", "Connect to PAX error. Action Timeout.", ToolTipIcon.Warning);
            }
            else
            {
                notifyEllatra.ShowBalloonTip(1000, "Warning", "Connect to PAX error. " + result.Msg, ToolTipIcon.Warning);
            }
            return false;
        }
        void ProcessBatchClose()
        {
            // A fresh PosLink is used for the batch request, sharing only the CommSetting loaded
            // into the field. This local and the local result below shadow the fields of the same
            // names.
            var pg = new PosLink();
            pg.CommSetting = this.pg.CommSetting;
            var bg = new BatchRequest();
            bg.TransType = bg.ParseTransType("BATCHCLOSE");
            // The optional batch fields are sent as empty strings.
            bg.Timestamp = "";
            bg.SAFIndicator = "";
            bg.ExtData = "";
            bg.RecordNum = "";
            bg.RefNum = "";
            bg.AuthCode = "";
            bg.ECRRefNum = "";
            pg.BatchRequest = bg;
            var result = pg.ProcessTrans();
            if (result.Code == ProcessTransResultCode.OK)
            {
                if (pg.BatchResponse != null && pg.BatchResponse.ResultCode != null)
                {
                    // Only "000000" is reported as complete; any other code shows the terminal's
                    // message as a warning.
                    if (pg.BatchResponse.ResultCode == "000000")
                    {
                        notifyEllatra.ShowBalloonTip(1000, "Complete", "BatchClose Request: " + pg.BatchResponse.Message, ToolTipIcon.Info);
                    }
                    else 
                    {
                        notifyEllatra.ShowBalloonTip(1000, "Warning", "BatchClose Request: " + pg.BatchResponse.Message, ToolTipIcon.Warning);
                    }
                }
                else
                {
                    notifyEllatra.ShowBalloonTip(1000, "Warning", "BatchClose Request: Unknown error: bg.BatchResponse is null.", ToolTipIcon.Warning);
                }
            }
            else if (result.Code == ProcessTransResultCode.Timeout)
            {
                notifyEllatra.ShowBalloonTip(1000, "Warning", "BatchClose Request:  Action Timeout.", ToolTipIcon.Warning);
            }
            else
            {
                notifyEllatra.ShowBalloonTip(1000, "Warning", "BatchClose Request: Error Processing Manage: " + "\n" + result.Msg, ToolTipIcon.Warning);
            }

            // Runs after every outcome branch, once the balloon tip has been shown.
            this.Focus();
        }
        #endregion
    }
}
