/*
 * These tests drive the tray program through a disposable Program object, one per test. Its Tray,
 * Card and MenuItem members reach the tray menu and the card, while TestEnv.Field and CardField
 * read private controls by field name through reflection. Clicks go through PerformClick or
 * through protected handlers invoked by reflection. Modal dialogs are handled by a TestEnv.OnForm
 * callback that is registered before the click that opens them. Settings.Default is one static
 * instance shared by every test, so a value one test sets stays for the next unless it is reset.
 * The last test runs its own STA thread and message loop so that it can see the program end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Wortschatz;
using Wortschatz.Properties;
using ZalsaTro;
using ZalsaTro.Controls;
using Xunit;

namespace Tests
{
  /// <summary>
  /// The jobs of the tray program, driven through FormMain, its card and its tray menu.
  /// </summary>
  public class CardTests
  {
    /// <summary>
    /// Reads the card's status line, which the tests expect to look like "Words: shown/total",
    /// optionally followed by a category count and a filter count.
    /// </summary>
    static string Status(Program p)
    {
      return p.CardField<ToolStripStatusLabel>("lblStatus").Text;
    }

    /// <summary>
    /// Looks up a card toolbar item by its field name and raises its Click as a user click would.
    /// </summary>
    static void Click(Program p, string button)
    {
      p.CardField<ToolStripItem>(button).PerformClick();
    }

    [Fact]
    public void Start_TrayTitleIconAndEnglishMenu()
    {
      using (var p = new Program()) {
        var icon = TestEnv.Field<NotifyIcon>(p.Tray, "trayIcon");
        Assert.Equal("Wortschatz", icon.Text);
        Assert.True(icon.Visible);
        // An Icon has no value equality, so the pixel at (8,8) stands in for the image when
        // comparing the tray icon with the active icon resource.
        using (var active = new Icon(ResUtils.GetStream("app_active.ico", typeof(App))))
          Assert.Equal(active.ToBitmap().GetPixel(8, 8), icon.Icon.ToBitmap().GetPixel(8, 8));
        Assert.True(p.MenuItem("English").Checked);
        Assert.NotNull(p.MenuItem("Open dictionary..."));
        Assert.False(p.MenuItem("About dictionary").Enabled);
        Assert.False(p.MenuItem("Recent dictionaries").Visible);
        Assert.False(p.Card.Visible);
      }
    }

    [Fact]
    public void ShowCard_WithoutDictionary_AsksForOne()
    {
      using (var p = new Program()) {
        p.MenuItem("Show").PerformClick();

        Assert.True(p.Card.Visible);
        // CardText puts the card's top and bottom texts on either side of "|". Without a
        // dictionary the top asks for one and the bottom stays empty.
        Assert.Equal(TestEnv.Str("SelectAnyDict") + "|", p.CardText);
        Assert.False(p.MenuItem("Show").Enabled);
        Assert.True(p.MenuItem("Hide for").Enabled);
      }
    }

    [Fact]
    public void OpenDict_ShowsTitleCategoriesAndAWord()
    {
      using (var p = new Program()) {
        p.Card.ShowCard();
        p.Card.OpenDict(TestEnv.GoodDict());

        Assert.Equal("Wortschatz - German", TestEnv.Field<NotifyIcon>(p.Tray, "trayIcon").Text);
        Assert.Equal(new[] { "All", "animals", "home", "nature" }, p.CardField<ToolStripComboBox>("cmbCategories").Items.Cast<string>());
        // The first word is picked at random, so only its first token is checked, against the five
        // headwords in the dictionary.
        Assert.Contains(p.CardText.Split('|')[0].Split(' ')[0], new[] { "Haus", "Baum", "Katze", "Hund", "Tisch" });
        Assert.Equal("Words: 5/5", Status(p));
        Assert.True(p.MenuItem("About dictionary").Enabled);
        Assert.True(TestEnv.Field<System.Windows.Forms.Timer>(p.Card, "timerMsgDisplay").Enabled);

        string missing = TestEnv.GoodDict() + ".missing";
        p.Card.OpenDict(missing);
        // A missing file puts the not-found text in the top block, with "(Error)" on a second
        // line, and its path in the bottom block. The tray title loses the dictionary name, and
        // About dictionary is turned off again.
        Assert.Equal(TestEnv.Str("DictNotFound") + "\r\n(Error)|" + missing, p.CardText);
        Assert.Equal("Wortschatz", TestEnv.Field<NotifyIcon>(p.Tray, "trayIcon").Text);
        Assert.False(p.MenuItem("About dictionary").Enabled);
      }
    }

    [Fact]
    public void RecentDicts_LastFiveNewestFirst_ReopenAndClear()
    {
      using (var p = new Program()) {
        // Opening d1 to d6 in order leaves the list as d6, d5, d4, d3, d2, because only five are
        // kept. Reopening d4 (paths[3]) then gives d4, d6, d5, d3, d2.
        var paths = Enumerable.Range(1, 6).Select(i => TestEnv.GoodDict("d" + i + ".wdt")).ToArray();
        foreach (var path in paths)
          p.Card.OpenDict(path);
        p.Card.OpenDict(paths[3]);

        // Reopening a listed file moves it to the front and keeps the other four.
        var expected = new[] { paths[3], paths[5], paths[4], paths[2], paths[1] };
        Assert.Equal(string.Join(",", expected), Settings.Default.RecentDicts);
        var recent = p.MenuItem("Recent dictionaries");
        Assert.True(recent.Visible);
        // Each recent entry keeps its path in Tag. A separator follows the five entries, ahead of
        // the clear command.
        Assert.Equal(expected, recent.MenuItems.Cast<MenuItem>().Take(5).Select(i => (string)i.Tag));
        Assert.Equal("-", recent.MenuItems[5].Text);

        p.Card.CloseDict();
        // The third entry is d5 (paths[4]). Opening it moves it to the front, so the list becomes
        // d5, d4, and so on.
        recent.MenuItems[2].PerformClick();
        DictInfo info = p.Card.DictInfo;
        Assert.Equal(paths[4], info.Path);
        Assert.StartsWith(paths[4] + "," + paths[3], Settings.Default.RecentDicts);

        p.MenuItem("Clear the list").PerformClick();
        // Clearing stores null, not "", and the submenu is hidden again.
        Assert.Null(Settings.Default.RecentDicts);
        Assert.False(recent.Visible);
      }
    }

    [Fact]
    public void Carousel_TurnsOnTick_IntervalAndOrder()
    {
      using (var p = new Program()) {
        Settings.Default.NextWordInterval = 10;
        p.Card.ShowCard();
        p.Card.OpenDict(TestEnv.GoodDict());
        // The interval steps by 5, so two decrements take it from 10 down to 5.
        Click(p, "btnIntervalDec");
        Click(p, "btnIntervalDec");
        Assert.Equal("5", p.CardField<ToolStripTextBox>("txtInterval").Text);
        Assert.Equal(8, p.CardField<ToolStripProgressBar>("prgInterval").Maximum);

        string first = p.CardText;
        // With a 5-second interval the word should turn within 8 seconds. Right after it turns,
        // the progress bar has restarted, so its value is still low.
        Assert.True(TestEnv.WaitFor(() => p.CardText != first, 8000));
        Assert.True(p.CardField<ToolStripProgressBar>("prgInterval").Value < 3);

        // Six steps up from 5 would give 35, but the interval stops at 30. The timer runs in
        // milliseconds, so 30 seconds becomes 30000.
        for (int i = 0; i < 6; i++)
          Click(p, "btnIntervalInc");
        Assert.Equal(30, Settings.Default.NextWordInterval);
        Assert.Equal(30000, TestEnv.Field<System.Windows.Forms.Timer>(p.Card, "timerMsgDisplay").Interval);

        // PerformButtonClick presses the button part of the split button, not its drop-down. From
        // the order in force here it switches to Sequentially.
        p.CardField<ToolStripSplitButton>("sbtnOrder").PerformButtonClick();
        Assert.Equal((int)ShowOrder.Sequentially, Settings.Default.ShowOrder);
        Assert.Equal(new[] { false, true }, new[] { "smiOrderRnd", "smiOrderSeq" }.Select(n => p.CardField<ToolStripMenuItem>(n).Checked));
        // Each menu item sets its own order directly, and only the chosen item stays checked.
        Click(p, "smiOrderRnd");
        Assert.Equal((int)ShowOrder.Random, Settings.Default.ShowOrder);
        Assert.True(p.CardField<ToolStripMenuItem>("smiOrderRnd").Checked);
        Click(p, "smiOrderSeq");
        Assert.Equal((int)ShowOrder.Sequentially, Settings.Default.ShowOrder);
        Assert.False(p.CardField<ToolStripMenuItem>("smiOrderRnd").Checked);
      }
    }

    [Fact]
    public void Filter_ByCategoryAndPattern_CountsAndClears()
    {
      using (var p = new Program()) {
        p.Card.ShowCard();
        p.Card.OpenDict(TestEnv.GoodDict());
        var filter = p.CardField<ToolStripTextBox>("txtFilter");
        Assert.Equal(86, filter.Control.Width);

        filter.Text = "ha";
        Click(p, "btnFilterSearch");
        Assert.Equal("Words: 5/5", Status(p));
        Assert.False(filter.ReadOnly);

        // Return is sent to the private KeyUp handler, as a key press in the box would do. "^ha"
        // keeps only the words that start with those letters in either case, so 1 of 5 remains,
        // Haus. The box becomes read-only while the filter is on.
        filter.Text = "^ha";
        typeof(FormCard).GetMethod("txtFilter_KeyUp", BindingFlags.Instance | BindingFlags.NonPublic)
          .Invoke(p.Card, new object[] { filter, new KeyEventArgs(Keys.Return) });
        Assert.Equal("Words: 1/5, filter: 1", Status(p));
        Assert.True(filter.ReadOnly);
        Assert.StartsWith("Haus", p.CardText);

        // The "home" category holds two words, so the status shows the category count and the
        // filter count side by side. Clearing the filter leaves the category's 2 of 5.
        p.CardField<ToolStripComboBox>("cmbCategories").SelectedItem = "home";
        Assert.Equal("Words: 1/5, category: 2, filter: 1", Status(p));
        Click(p, "btnFilterClear");
        Assert.Equal("Words: 2/5, category: 2", Status(p));
        Assert.Equal("", filter.Text);

        // Searching the translations for "xyz" matches nothing. The top block then shows the
        // not-found text with "(Attention)" and the bottom block stays empty.
        p.CardField<ToolStripComboBox>("cmbFilterFields").SelectedIndex = (int)SearchFields.TextTranslation;
        filter.Text = "xyz";
        Click(p, "btnFilterSearch");
        Assert.Equal("Words: 0/5, category: 2, filter: 0", Status(p));
        Assert.Equal(TestEnv.Str("WordsNotFound") + "\r\n(Attention)|", p.CardText);
        Assert.False(p.CardField<ToolStripProgressBar>("prgInterval").Visible);
      }
    }

    [Fact]
    public void FontAndOpacity_StepWithinBounds()
    {
      using (var p = new Program()) {
        // The font steps by 2 and stops at 40. From 38, the first click reaches 40, the second
        // stays at 40, and one step down gives 38 again.
        Settings.Default.FontSize = 38;
        p.Card.ShowCard();
        var block = p.CardField<ControlCard>("CtlMsg").BlockTop;

        Click(p, "btnFontInc");
        Click(p, "btnFontInc");
        Assert.Equal(40, Settings.Default.FontSize);
        Assert.Equal(40, block.Font.Size);
        Click(p, "btnFontDec");
        Assert.Equal(38, block.Font.Size);

        // Opacity stops at 1 at the top. Nine steps of 0.1 down from 1 would reach 0.1, but it
        // stops at 0.2, and one step up gives 0.3. The checks use a precision because repeated 0.1
        // steps on doubles do not land exactly.
        Click(p, "btnAlphaInc");
        Assert.Equal(1, Settings.Default.Transparency);
        for (int i = 0; i < 9; i++)
          Click(p, "btnAlphaDec");
        Assert.Equal(0.2, Settings.Default.Transparency, 3);
        Click(p, "btnAlphaInc");
        Assert.Equal(0.3, Settings.Default.Transparency, 3);
        Assert.Equal(0.3, p.Card.Opacity, 2);
      }
    }

    [Fact]
    public void ClickOnCard_TogglesToolBars_CloseHides()
    {
      using (var p = new Program()) {
        p.Card.ShowCard();
        p.Card.OpenDict(TestEnv.GoodDict());
        var block = p.CardField<ControlCard>("CtlMsg").BlockTop;
        // OnMouseClick is protected, so it is invoked through reflection on the card's top block
        // to simulate left clicks. The first click shows the top toolbar, hides the status bar and
        // puts the dictionary name in the card title. The second click hides the bottom toolbar
        // and brings the status bar back.
        var click = typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic);
        var args = new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) };

        click.Invoke(block, args);
        Assert.True(p.CardField<ToolStrip>("tbarTop").Visible);
        Assert.False(p.CardField<StatusStrip>("sbarBottom").Visible);
        Assert.Equal("German - Wortschatz", p.Card.Text);
        click.Invoke(block, args);
        Assert.False(p.CardField<ToolStrip>("tbarBottom").Visible);
        Assert.True(p.CardField<StatusStrip>("sbarBottom").Visible);

        click.Invoke(block, args);
        // Closing the card only hides it: it is not disposed, its toolbars are off and the word
        // timer stops.
        p.Card.Close();
        Assert.False(p.Card.Visible);
        Assert.False(p.Card.IsDisposed);
        Assert.False(p.CardField<ToolStrip>("tbarTop").Visible);
        Assert.False(TestEnv.Field<System.Windows.Forms.Timer>(p.Card, "timerMsgDisplay").Enabled);
      }
    }

    [Fact]
    public void HideForMinutes_CardComesBack()
    {
      using (var p = new Program()) {
        p.Card.ShowCard();
        // Hiding for 5 minutes starts FormMain's resume timer at 5 × 60 × 1000 = 300000 ms. The
        // interval is then cut to 100 ms so the card's return can be awaited, and the timer is off
        // once the card is back.
        p.MenuItem("5 minutes").PerformClick();

        Assert.False(p.Card.Visible);
        var timer = TestEnv.Field<System.Windows.Forms.Timer>(App.FrmMain, "timerCardResume");
        Assert.Equal(5 * 60 * 1000, timer.Interval);
        Assert.True(timer.Enabled);
        timer.Interval = 100;
        Assert.True(TestEnv.WaitFor(() => p.Card.Visible));
        Assert.False(timer.Enabled);
      }
    }

    [Fact]
    public void AboutDictionary_ShowsItsDetailsInBlocks()
    {
      using (var p = new Program()) {
        string path = TestEnv.GoodDict();
        p.Card.OpenDict(path);
        string text = null;
        bool menuOff = false;
        // The dialog is modal, so PerformClick returns only after it closes. The handler
        // registered beforehand therefore reads the text, notes that the tray menu is off while
        // the dialog is open, and closes the form.
        TestEnv.OnForm<FormDict>(f => {
          text = TestEnv.Field<TextBox>(f, "txtBlock").Text;
          menuOff = TestEnv.Field<NotifyIcon>(p.Tray, "trayIcon").ContextMenu == null;
          f.Close();
        });

        p.MenuItem("About dictionary").PerformClick();

        // The details come in blocks separated by blank lines with CRLF line ends, and the file's
        // path ends the text.
        Assert.Equal("German\r\n\r\nSource language: de\r\nTarget language: en\r\n\r\n" +
          "Author: A. Test\r\nVersion: 2\r\nUpdated: 2026-01-01\r\nWords: 5\r\nLicense: CC0\r\n\r\n" +
          "Categories:\r\nAll, animals, home, nature\r\n\r\nDescription:\r\nSome words\r\n\r\n" + path + "\r\n", text);
        Assert.True(menuOff);
        Assert.NotNull(TestEnv.Field<NotifyIcon>(p.Tray, "trayIcon").ContextMenu);
      }
    }

    [Fact]
    public void About_NameVersionCopyrightLogoAndFiles()
    {
      using (var p = new Program()) {
        FormAbout about = null;
        string[] labels = null;
        TestEnv.OnForm<FormAbout>(f => {
          about = f;
          labels = new[] { "lblAppName", "lblVersion", "lblCopyright", "lblWebsite" }.Select(n => TestEnv.Field<Label>(f, n).Text).ToArray();
          Assert.NotNull(TestEnv.Field<PictureBox>(f, "picLogo").Image);
          f.Close();
        });

        p.MenuItem("About").PerformClick();

        Assert.Equal("About Wortschatz", about.Text);
        Assert.Equal("Wortschatz", labels[0]);
        Assert.Equal("Version: " + App.GetAppVersion(), labels[1]);
        Assert.EndsWith(", the Wortschatz authors", labels[2]);
        Assert.True(Uri.IsWellFormedUriString(labels[3], UriKind.Absolute));
        // License.txt and Credits.txt must lie in the program's folder.
        Assert.True(File.Exists(Path.Combine(AppEnv.StartupPath, "License.txt")));
        Assert.True(File.Exists(Path.Combine(AppEnv.StartupPath, "Credits.txt")));
      }
    }

    [Fact]
    public void Language_IsSavedAndSpokenAfterRestart()
    {
      using (var p = new Program()) {
        string msg = null;
        TestEnv.OnForm<FormMsgBox>(f => { msg = f.Msg; f.Close(); });

        // Choosing Russian saves "Ru" and shows the restart message, but does not switch the
        // running program. Invoking the private InitLocale, as a restart would, then loads the
        // Russian resources.
        p.MenuItem("Русский").PerformClick();

        Assert.Equal("Ru", Settings.Default.Locale);
        Assert.Equal(TestEnv.Str("NeedAppRestart"), msg);
        typeof(App).GetMethod("InitLocale", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        Assert.Equal("Выход", App.ResMan.GetString("MenuExit"));
      }
    }

    [Fact]
    public void WindowPlace_RestoredOrBackInTheCorner()
    {
      using (var p = new Program()) {
        Settings.Default.WinSizeAndPosition = "100,120,300,200";
        p.Card.ShowCard();
        Assert.Equal(new Rectangle(100, 120, 300, 200), p.Card.Bounds);

        p.Card.Left = 150;
        // WndProc is protected, so two window messages are sent through reflection. After them the
        // stored place holds the moved left edge of 150, keeping the other three values.
        var wndProc = typeof(FormCard).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
        wndProc.Invoke(p.Card, new object[] { Message.Create(p.Card.Handle, 0x00A1, IntPtr.Zero, IntPtr.Zero) });
        wndProc.Invoke(p.Card, new object[] { Message.Create(p.Card.Handle, 0x00A0, IntPtr.Zero, IntPtr.Zero) });
        Assert.Equal("150,120,300,200", Settings.Default.WinSizeAndPosition);
      }
      using (var p = new Program()) {
        // When the stored place is 5000,5000, the card goes back to the bottom-right corner of the
        // primary working area. It keeps its 300 × 200 size with gaps of 10 and 20: Right − 300 −
        // 10 and Bottom − 200 − 20.
        Settings.Default.WinSizeAndPosition = "5000,5000,300,200";
        p.Card.ShowCard();
        var area = Screen.PrimaryScreen.WorkingArea;
        Assert.Equal(new Rectangle(area.Right - 310, area.Bottom - 220, 300, 200), p.Card.Bounds);
      }
    }

    [Fact]
    public void Exit_SavesSettingsAndEndsTheProgramLoop()
    {
      // A first start: no settings file of this test host, every setting at its default and never set.
      string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
      // Every user.config under the local application data whose path contains the test host's
      // name and that holds these settings is deleted. Reload then starts from the defaults.
      string host = Path.GetFileName(Assembly.GetEntryAssembly().Location);
      foreach (var file in Directory.GetFiles(appData, "user.config", SearchOption.AllDirectories))
        if (file.Contains(host) && File.ReadAllText(file).Contains("Wortschatz.Properties.Settings"))
          File.Delete(file);
      Settings.Default.Reload();
      NotifyIcon icon = null;
      Exception error = null;
      // WinForms needs an STA thread and a message loop of its own. 200 ms into the loop the timer
      // sets FontSize to 32 and clicks Exit, which must end Application.Run.
      var thread = new Thread(() => {
        try {
          TestEnv.Init(false);
          App.FrmMain = new FormMain();
          var timer = new System.Windows.Forms.Timer { Interval = 200 };
          timer.Tick += (s, e) => {
            timer.Dispose();
            icon = TestEnv.Field<NotifyIcon>(App.FrmMain.TrayMenu, "trayIcon");
            Settings.Default.FontSize = 32;
            Program.Item(App.FrmMain.TrayMenu, "Exit").PerformClick();
          };
          timer.Start();
          Application.Run(App.FrmMain);
        } catch (Exception x) {
          error = x;
        }
      });
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();

      // The thread ends only when Exit ends the loop, so a join that runs out after 20 s means the
      // program kept running.
      Assert.True(thread.Join(20000));
      Assert.Null(error);
      Assert.True(App.FrmMain.IsDisposed);
      // Mono's NotifyIcon keeps Visible after Dispose; this field tells whether it is in the tray.
      Assert.False(TestEnv.Field<bool>(icon, "systray_active"));
      App.FrmMain = null;
      // The values set here stay in memory only, and Reload throws them away for what Exit saved.
      // That is 32 for FontSize, and "En" for Locale even though Locale was never set, because
      // Save writes default values out explicitly.
      Settings.Default.FontSize = 20;
      Settings.Default.Locale = "Ru";
      Settings.Default.Reload();
      Assert.Equal(32, Settings.Default.FontSize);
      Assert.Equal("En", Settings.Default.Locale);
    }
  }
}
