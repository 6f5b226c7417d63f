using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Wortschatz;
using Wortschatz.Properties;
using Xunit;

// The program's state (App, its settings, the single tray icon) is shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
  static class TestEnv
  {
    public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// What App.Main sets before the first form, by default with every setting set to its default.
    /// </summary>
    public static void Init(bool setDefaults = true)
    {
      App.AppName = "Wortschatz";
      App.ResMan = ResourceManager.CreateFileBasedResourceManager("Locale", Path.Combine(Dir, "Locales"), null);
      Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("En");
      if (setDefaults)
        foreach (SettingsProperty p in Settings.Default.Properties)
          Settings.Default[p.Name] = TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString((string)p.DefaultValue);
    }

    public static string Str(string key)
    {
      return App.ResMan.GetString(key);
    }

    /// <summary>
    /// A .wdt file: a zip of the given entries (name, text).
    /// </summary>
    public static string Wdt(string name, params string[] entries)
    {
      string path = Path.Combine(Path.GetTempPath(), "wortschatz-tests", name);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.Delete(path);
      using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        for (int i = 0; i < entries.Length; i += 2)
          using (var w = new StreamWriter(zip.CreateEntry(entries[i]).Open(), Encoding.UTF8))
            w.Write(entries[i + 1]);
      return path;
    }

    public static string DictXml(string content, string version = "1.0", string root = "dictionary")
    {
      return "<" + root + " version=\"" + version + "\"><info><title>German</title><description>Some words</description>" +
        "<author>A. Test</author><version>2</version><updated>2026-01-01</updated><license>CC0</license>" +
        "<language source=\"de\" target=\"en\"/></info><content>" + content + "</content></" + root + ">";
    }

    public const string Words = "Haus|n|haʊs|house|home\nBaum|m||tree|nature\nKatze|f||cat|animals|a pet\nHund|m||dog|animals\nTisch|m||table|home";

    public static string GoodDict(string name = "german.wdt")
    {
      return Wdt(name, "german.xml", DictXml(Words));
    }

    public static T Field<T>(object o, string name)
    {
      return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    }

    /// <summary>
    /// Pumps this thread's messages until cond holds or ms pass.
    /// </summary>
    public static bool WaitFor(Func<bool> cond, int ms = 5000)
    {
      var sw = Stopwatch.StartNew();
      while (!cond() && sw.ElapsedMilliseconds < ms) {
        Application.DoEvents();
        Thread.Sleep(10);
      }
      return cond();
    }

    /// <summary>
    /// Runs action on the first open form of type T once it shows, e.g. a modal dialog that a
    /// click is about to open on this thread.
    /// </summary>
    public static void OnForm<T>(Action<T> action) where T : Form
    {
      var timer = new System.Windows.Forms.Timer { Interval = 50 };
      timer.Tick += (s, e) => {
        var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
        if (form == null) return;
        timer.Dispose();
        action(form);
      };
      timer.Start();
    }
  }

  /// <summary>
  /// The program as App.Main joins it: FormMain created and loaded, with its card and tray menu.
  /// </summary>
  class Program : IDisposable
  {
    public Program()
    {
      TestEnv.Init();
      App.FrmMain = new FormMain();
      App.FrmMain.Show();
      Assert.True(TestEnv.WaitFor(() => App.FrmMain.FrmCard != null && !App.FrmMain.Visible));
    }

    public FormCard Card { get { return App.FrmMain.FrmCard; } }
    public TrayMenu Tray { get { return App.FrmMain.TrayMenu; } }

    public T CardField<T>(string name)
    {
      return TestEnv.Field<T>(Card, name);
    }

    public string CardText
    {
      get {
        var card = CardField<ControlCard>("CtlMsg");
        return card.BlockTop.Text + "|" + card.BlockBottom.Text;
      }
    }

    public MenuItem MenuItem(string text)
    {
      return Item(Tray, text);
    }

    /// <summary>
    /// The tray menu's item of that text, at the top or one level down.
    /// </summary>
    public static MenuItem Item(TrayMenu tray, string text)
    {
      var menu = TestEnv.Field<ContextMenu>(tray, "trayMenu");
      return menu.MenuItems.Cast<MenuItem>().SelectMany(i => new[] { i }.Concat(i.MenuItems.Cast<MenuItem>()))
        .First(i => i.Text == text);
    }

    public void Dispose()
    {
      App.FrmMain.Dispose();
      App.FrmMain = null;
    }
  }
}
