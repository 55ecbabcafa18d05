/*
 * Runs as a hidden form whose two one-second timers drive the processor. Outside test mode it
 * connects over IPC remoting to an IPCData object; tmrMain polls its ExecutionStatus and, on
 * StartProcessor, reloads options, runs a Processor on an Outlook instance if LastReceived
 * changed, then reports ProcessorFinished. tmrMutex ends the process when it can take a named
 * mutex no one else holds, or when a run began more than CheckInterval plus 300 seconds ago.
 * _terminate, set by the shutdown watcher or tmrMutex, makes the next tmrMain tick exit.
 */
using AEPProcessor.Classes;
using AEPShared;
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AEPProcessor
{
    public class frmMain : Form
    {
        private long _lastTimeStamp;
        private bool _firstCheck = true;
        private bool _terminate;
        private bool _processing;
        /// <summary>
        /// MaxValue makes Now minus this negative, so the timeout in tmrMutex_Tick cannot fire
        /// before the first run; after that it counts from the latest run's start, not its end.
        /// </summary>
        private DateTime _processorStarted = DateTime.MaxValue;
        private bool _debugMode;
        private bool _testMode;
        private IpcClientChannel _channel;
        private IPCData _ipcData;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer tmrMain;
        private System.Windows.Forms.Timer tmrMutex;

        public frmMain()
        {
            InitializeComponent();

            if (!this.GetIsTestMode())
            {
                // Configure remoting
                try
                {
                    _channel = new IpcClientChannel();
                    ChannelServices.RegisterChannel(_channel, ensureSecurity: false);
                    // GetObject only builds a proxy; a missing server first shows as an exception
                    // inside tmrMain_Tick, where the empty catch drops it.
                    _ipcData = (IPCData)Activator.GetObject(
                        typeof(IPCData),
                        "ipc://AEPServerChannel/AEPServerMethods");
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
                }
            }

            // tmrMain starts only after remoting is set up; tmrMutex is already enabled by
            // InitializeComponent.
            tmrMain.Enabled = true;

            // The flag alone does not exit; the next tmrMain tick calls Application.Exit.
            ShutdownWatcher.Instance.OnShuttingDown += (s, e) => { this._terminate = true; };

            Application.ApplicationExit += (this.Application_ApplicationExit);
        }

        private bool GetIsTestMode()
        {
            return this._debugMode && this._testMode;
        }

        private void frmMain_VisibleChanged(object sender, EventArgs e)
        {
            // Forcing Visible back to false keeps the form hidden after Application.Run shows it.
            this.Visible = false;
        }

        private void tmrMain_Tick(object sender, EventArgs e)
        {
            // The timer stays off during the tick so a long run cannot overlap another tick, and
            // it is switched back on at the end even after an exception.
            this.tmrMain.Enabled = false;
            // tmrMutex_Tick reads this flag and, while it is set, leaves exiting to this method.
            _processing = true;

            try
            {
                if (_terminate)
                {
                    Application.Exit();
                }
                else
                {
                    try
                    {
                        // If remoting setup failed, _ipcData is null and this throws; the empty
                        // catch below makes the tick do nothing.
                        if (this.GetIsTestMode() || this._ipcData.ExecutionStatus == IPCData.ExecutionStates.StartProcessor)
                        {
                            try
                            {
                                Options.Instance.Reload();

                                CheckForNewEmails();
                                AEPShared.OutlookHelper.Collect();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
                            }

                            // Reported even when processing threw, because the inner catch has
                            // already logged and absorbed the error.
                            if (!this.GetIsTestMode())
                            {
                                // Communicate that processing is done
                                this._ipcData.ExecutionStatus = IPCData.ExecutionStates.ProcessorFinished;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }

            _processing = false;
            tmrMain.Enabled = true;
        }

        private void CheckForNewEmails()
        {
            // Set before the new-items check, so a poll that finds nothing still restarts the
            // timeout.
            _processorStarted = DateTime.Now;

            // Check if new items are available to process
            if (!GetNewItemsAvailable()) return;

            Outlook.Application outlookApplication = null;
            try
            {
                if (Options.Instance.Outlook.UseOwnOutlookInstance)
                {
                    // Create own instance
                    outlookApplication = new Outlook.Application();
                }
                else
                {
                    // Reuse existing instance. Normally this should be the execution context for AEPProcessor
                    outlookApplication = Marshal.GetActiveObject("Outlook.Application") as Outlook.Application;
                }
            }
            catch (Exception ex)
            {
                // One specific HRESULT is kept out of the log; on any failure outlookApplication
                // stays null and the run ends below.
                if (ex.HResult != -2147221021) ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }

            if (outlookApplication == null) return;

            var processor = new Processor(outlookApplication, this._ipcData, this.GetIsTestMode());
            processor.ProcessItems();
            ProcessMonitor.ExitWord();
        }

        /// <summary>
        /// True on the first call and in test mode; afterwards true only when LastReceived differs
        /// from the previous call, so 100, 100, 105 gives true, false, true.
        /// </summary>
        private bool GetNewItemsAvailable()
        {
            bool newItemsAvail = true;

            if (!this.GetIsTestMode())
            {
                long currentTimeStamp = _ipcData.LastReceived;

                // This is the first time after starting
                if (_firstCheck)
                {
                    _firstCheck = false;
                }
                else
                {
                    newItemsAvail = (currentTimeStamp != _lastTimeStamp);
                }

                _lastTimeStamp = currentTimeStamp;
            }

            return newItemsAvail;
        }

        /// <summary>
        /// Also ends the process when the latest run began more than CheckInterval plus 300 seconds
        /// ago; with a CheckInterval of 60 that is after 360 seconds.
        /// </summary>
        private void tmrMutex_Tick(object sender, EventArgs e)
        {
            tmrMutex.Enabled = false;

            if (GetIsTestMode()) return;

            try
            {
                using (Mutex mutex = new Mutex(false, "Local\\IxvidexSoftware.AutomaticEmailProcessor.exe"))
                {
                    // WaitOne succeeds only if no one else holds the named mutex within one
                    // second; then the process exits, or, while a run is in progress, leaves the
                    // exit to the next tmrMain tick.
                    if (mutex.WaitOne(1000, true))
                    {
                        this._terminate = true;
                        if (!_processing) Application.Exit();
                    }
                }
            }
            catch { }

            // Terminate if takes too long
            if ((DateTime.Now - _processorStarted).TotalSeconds > Options.Instance.Outlook.CheckInterval + 300)
            {
                // Outlook task may be stuck. Force termination
                Application.Exit();
            }

            // Once _terminate is set this timer stays off.
            tmrMutex.Enabled = !_terminate;
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            try
            {
                ProcessMonitor.ExitWord();
                // Unregister channel
                if (_channel != null) ChannelServices.UnregisterChannel(_channel);
                AEPShared.OutlookHelper.Collect();
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmrMain = new System.Windows.Forms.Timer(this.components);
            this.tmrMutex = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tmrMain
            // 
            this.tmrMain.Interval = 1000;
            this.tmrMain.Tick += new System.EventHandler(this.tmrMain_Tick);
            // 
            // tmrMutex
            // 
            this.tmrMutex.Enabled = true;
            this.tmrMutex.Interval = 1000;
            this.tmrMutex.Tick += new System.EventHandler(this.tmrMutex_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(747, 256);
            this.Name = "frmMain";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.Text = "AEPProcessor";
            this.VisibleChanged += new System.EventHandler(this.frmMain_VisibleChanged);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
