/*
 * Starts the tray application. Main sets up Windows Forms, a last-chance error handler, a
 * single-instance check, settings migration and the UI language, then runs the hidden main form
 * until Quit calls Application.Exit. ResMan, FrmMain and AppName are shared globals that the other
 * forms and the tray menu read.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Wortschatz.Properties;
using ZalsaTro.Reflection;
using ZalsaTro;

namespace Wortschatz
{
  static class App
  {
    public static ResourceManager ResMan;
    public static FormMain FrmMain;
    public static String AppName;

    [STAThread]
    public static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      AppName = GetAppName();
      // обработчик не обрабатывает exception в главном Thread-потоке
      AppDomain.CurrentDomain.UnhandledException += (sender, e) => {
        StopAllTimers();
        MsgBox.Error(((Exception)e.ExceptionObject).Message);
        Quit();
      };
      // A second copy returns here before any settings or forms are touched.
      if (!CheckInstance()) return;
      // Upgrade migrates previously saved user settings, and clearing the flag makes this happen
      // only once.
      if (Settings.Default.UpdateRequired) {
        Settings.Default.Upgrade();
        Settings.Default.UpdateRequired = false;
      }
      // Must run before new FormMain, whose InitializeComponent reads ResMan for the dialog
      // strings.
      InitLocale();
      FrmMain = new FormMain();
      Application.Run(FrmMain);
    }

    public static void Quit()
    {
      Settings.Default.Save();
      if (FrmMain != null) FrmMain.Dispose();
      if (ResMan != null) ResMan.ReleaseAllResources();
      Application.Exit();
    }

    private static void StopAllTimers()
    {
      if (FrmMain != null) {
        FrmMain.StopSuspendTimer();
        FrmMain.FrmCard.StopCarusel();
      }
    }

    private static void InitLocale()
    {
      // строковые ресурсы
      Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Settings.Default.Locale);
      // Loads Locale resources files from the Locales folder, and lookups use the UI culture set
      // just above from the Locale setting.
      ResMan = ResourceManager.CreateFileBasedResourceManager("Locale", "Locales", null);
    }

    private static bool CheckInstance()
    {
      var asm = Assembly.GetEntryAssembly();
      // The entry assembly's Guid attribute is the key for the single-instance check.
      var guid = asm.GetCustomAttribute<GuidAttribute>().Value;
      return AppEnv.CheckApplicationInstance(guid);
    }

    private static String GetAppName()
    {
      var asm = Assembly.GetEntryAssembly();
      return asm.GetCustomAttribute<AssemblyProductAttribute>().Product;
    }

    public static String GetAppVersion()
    {
      var asm = Assembly.GetEntryAssembly();
      return asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
    }

  }
}
