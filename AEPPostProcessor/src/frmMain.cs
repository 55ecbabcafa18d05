/*
 * Hidden form that hosts the post-processing run. Its constructor connects to the main
 * application's IPC object, obtains an Outlook instance and starts the run. A one-second timer
 * ends the process once the main application's instance mutex can be acquired. If no Outlook
 * instance can be obtained, the constructor returns early and only the timer keeps running.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows.Forms;
using AEPPostProcessor.Classes;
using AEPShared;

namespace AEPPostProcessor
{
  public class frmMain : Form
  {
    private IpcClientChannel _channel;
    private IPCData _ipcData;
    private bool _debugging;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Timer tmrMutex;

    public frmMain()
    {
      InitializeComponent();

      // setup inter process communication (ipc://AEPServerChannel/AEPServerMethods)
      try
      {
        _channel = new IpcClientChannel();
        ChannelServices.RegisterChannel(_channel, false);
        // Activator.GetObject returns a proxy for the remote IPCData; calls on it are served by
        // the process that registered that channel name.
        _ipcData = (IPCData) Activator.GetObject(typeof(IPCData), "ipc://AEPServerChannel/AEPServerMethods");
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }

      Microsoft.Office.Interop.Outlook.Application outlookApplication = null;
      try
      {
        // With UseOwnOutlookInstance a new instance is created; otherwise the running instance is
        // attached to, and the fallback below creates one if that yields nothing.
        if (Options.Instance.Outlook.UseOwnOutlookInstance)
        {
          outlookApplication = new Microsoft.Office.Interop.Outlook.Application();
        }
        else
        {
          outlookApplication = Marshal.GetActiveObject("Outlook.Application") as Microsoft.Office.Interop.Outlook.Application;
        }
      }
      catch (Exception ex)
      {
        if (ex.HResult != -2147221021) // "Operation unavailable" exception, should be ignored
          ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }
      if (outlookApplication == null) // Outlook is not running 
      {
        try
        {
          outlookApplication = new Microsoft.Office.Interop.Outlook.Application();
        }
        catch (Exception ex)
        {
          ErrorLog.Instance.Add(new ErrorLogItem(ex));
        }
      }
      if (outlookApplication == null) // Outlook is not running and COM access to it failed
        return;

      if (_debugging && Debugger.IsAttached)
      {
        // Under a debugger with _debugging set, a local IPCData replaces the remote proxy, so the
        // run works without the main application.
        _ipcData = new IPCData(); // create dummy IPCData object for Debug
      }

      var postProcessor = new PostProcessor(outlookApplication, _ipcData);
      // Runs when the run exits: unregisters the IPC channel and clears the captured Outlook
      // reference before forcing collection, so the COM object can be released.
      postProcessor.OnBeforeExiting += (se, ev) =>
      {
        try
        {
          ChannelServices.UnregisterChannel(_channel);
          outlookApplication = null;
          OutlookHelper.Collect();
        }
        catch (Exception ex)
        {
          ErrorLog.Instance.Add(new ErrorLogItem(ex));
        }
      };

      // Called from the constructor, so it starts before Application.Run begins the message loop
      // that lets the timer tick.
      postProcessor.ProcessItems();
    }

    private void tmrMutex_Tick(object sender, EventArgs e)
    {
      // The timer is disabled during the check so no further tick fires while WaitOne blocks for
      // up to a second.
      tmrMutex.Enabled = false;

      if (!_debugging || !Debugger.IsAttached)
      {
        using (var mutex = new Mutex(false, "Local\\IxvidexSoftware.AutomaticEmailProcessor.exe"))
        {
          // Acquiring the mutex means the main application no longer holds it, so Word is closed
          // and this process exits.
          if (mutex.WaitOne(1000, true)) // 1 second
          {
            ProcessMonitor.ExitWord();
            Application.Exit();
          }
        }
      }

      tmrMutex.Enabled = true;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Sets the timer to one-second ticks; zero opacity and no taskbar button keep the form
    /// invisible while its message loop drives the timer.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      tmrMutex = new System.Windows.Forms.Timer(components);
      SuspendLayout();

      tmrMutex.Enabled = true;
      tmrMutex.Interval = 1000;
      tmrMutex.Tick += new EventHandler(tmrMutex_Tick);

      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(747, 256);
      Name = "frmMain";
      Opacity = 0;
      ShowInTaskbar = false;
      Text = "AEPPostProcessor";

      ResumeLayout(false);
    }
  }
}
