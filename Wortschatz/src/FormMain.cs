/*
 * Invisible host window that owns the card form, the tray menu and the resume timer, and runs the
 * open-dictionary dialog. OnLoad builds the tray menu disabled, creates the card with no
 * dictionary, then enables the tray.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Wortschatz.Properties;
using ZalsaTro.Strings;

namespace Wortschatz
{
  class FormMain : Form
  {
    public FormCard FrmCard;
    public TrayMenu TrayMenu;
    private Timer timerCardResume;
    private Boolean isOpenDlgShown;
    private String lastOpenDictPath = ZalsaTro.AppEnv.StartupPath;
    private OpenFileDialog dlgOpenFile;

    public FormMain()
    {
      InitializeComponent();
    }

    public void StopSuspendTimer()
    {
      if (timerCardResume != null) timerCardResume.Stop();
    }

    public void StartSuspendTimer(int period)
    {
      if (period > 0) {
        // The period is in minutes, so 5 gives 300000 ms; zero or less leaves the timer as it was.
        timerCardResume.Interval = period * 60000;
        timerCardResume.Start();
      }
    }

    public void OpenDict()
    {
      // Keeps a second menu click from opening another dialog while one is already shown.
      if (isOpenDlgShown) return;
      dlgOpenFile.InitialDirectory = lastOpenDictPath;
      dlgOpenFile.FileName = "";
      isOpenDlgShown = true;
      var dr = dlgOpenFile.ShowDialog(this);
      isOpenDlgShown = false;
      if (dr == DialogResult.OK) {
        // The chosen folder becomes the starting folder next time.
        lastOpenDictPath = dlgOpenFile.FileName.PathGetDirectoryName();
        FrmCard.ShowCard();
        FrmCard.OpenDict(dlgOpenFile.FileName);
      }
    }

    private void OnLoad(object sender, EventArgs e)
    {
      TrayMenu = new TrayMenu();
      TrayMenu.Init();
      TrayMenu.Enabled = false;
      TrayMenu.SetTitle(App.ResMan.GetString("Starting"));
      timerCardResume = new Timer();
      timerCardResume.Tick += (i, f) => FrmCard.ShowCard();
      TrayMenu.Populate();

      FrmCard = new FormCard();
      FrmCard.CloseDict();
      TrayMenu.Enabled = true;
    }

    protected override void Dispose(Boolean disposing)
    {
      StopSuspendTimer();
      if (disposing) {
        if (FrmCard != null) FrmCard.Dispose();
        if (dlgOpenFile != null) dlgOpenFile.Dispose();
        if (TrayMenu != null) TrayMenu.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The form is minimized, borderless, kept out of the taskbar and hidden once shown, so only
    /// the tray icon is visible.
    /// </summary>
    private void InitializeComponent()
    {
      this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
      this.SuspendLayout();
      this.Icon = new Icon(ZalsaTro.ResUtils.GetStreamSafe("app_active.ico", typeof(App)));
      this.ControlBox = false;
      this.FormBorderStyle = FormBorderStyle.None;
      this.ShowInTaskbar = false;
      this.WindowState = FormWindowState.Minimized;
      this.Load += new System.EventHandler(OnLoad);
      this.Shown += (sender, e) => Hide();
      //
      // dlgOpenFile
      //
      dlgOpenFile.AddExtension = false;
      dlgOpenFile.DefaultExt = Files.FileExt;
      this.dlgOpenFile.Filter = StringExt.FormatF("{0} (*.{0})|*.{0}", App.ResMan.GetString("DlgOpenFileFilter"), Files.FileExt, Files.FileExt);
      this.dlgOpenFile.Title = App.ResMan.GetString("DlgOpenFileTitle");

      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
