/*
 * Runs the notification-area icon and its context menu. Init creates the icon and its left-click
 * handler, Enabled swaps between the active and inactive icon, and Populate builds the menu once
 * and attaches it. Items are found later by Name through GetMenuItemByName, so the toggle methods
 * and the recent-dictionary list work only after Populate. Commands reach the card and main forms
 * through App.FrmMain, while the language choice and recent dictionaries are kept in Settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Wortschatz.Properties;
using ZalsaTro;
using ZalsaTro.Reflection;
using ZalsaTro.Strings;

namespace Wortschatz
{
  partial class TrayMenu : IDisposable
  {
    private NotifyIcon trayIcon;
    private ContextMenu trayMenu;
    /// <summary>
    /// While this is set, a left click on the icon does not show the card.
    /// </summary>
    private Boolean modalWinActivated;

    public void Init()
    {
      trayIcon = new NotifyIcon();
      trayIcon.MouseClick += (sender, e) => {
        if (!modalWinActivated && e.Button == MouseButtons.Left) {
          App.FrmMain.FrmCard.ShowCard();
        }
      };
    }

    public bool Enabled {
      set {
        var icon = value ? "app_active.ico" : "app_inactive.ico";
        trayIcon.Icon = new Icon(ResUtils.GetStreamSafe(icon, typeof(App)));
        // The icon ends up visible whatever its state was before.
        trayIcon.Visible |= !trayIcon.Visible;
      }
    }

    public void ToggleShowCardMenu()
    {
      var item = GetMenuItemByName("mnuShow");
      item.Enabled = !item.Enabled;
    }
    
    public void ToggleAboutDictMenu(bool val)
    {
      var item = GetMenuItemByName("mnuAboutDict");
      item.Enabled = val;
    }

    public void ToggleHideMenu()
    {
      var item = GetMenuItemByName("mnuHide");
      item.Enabled = !item.Enabled;
    }

    public void SetTitle(string title = null)
    {
      string s = StringExt.FormatF("{0}{0}", App.AppName, StringExt.IsEmpty(title)? "" : " - " + title);
      // NotifyIcon.Text allows at most 63 characters, so the tooltip is shortened to 60.
      trayIcon.Text = s.LeftEllipsis(60);
    }

    public void Populate()
    {
      // A second call keeps the existing menu.
      if (trayMenu != null) return;
      trayMenu = new ContextMenu();
      // card
      var mnuItem = new MenuItem(App.ResMan.GetString("MenuShowMain"), (s, e) => App.FrmMain.FrmCard.ShowCard()); 
      mnuItem.Name = "mnuShow"; 
      mnuItem.DefaultItem = true;
      trayMenu.MenuItems.Add(mnuItem);

      // hide to tray
      var mnuHide = new MenuItem(App.ResMan.GetString("MenuHideMain")); 
      mnuHide.Name = "mnuHide";
      // Starts disabled, and ToggleHideMenu flips it.
      mnuHide.Enabled = false;
      // Each entry passes its own number to HideCard: 5, 10, 20 or 30.
      mnuItem = new MenuItem(App.ResMan.GetString("MenuHideInterval1"), (s, e) => App.FrmMain.FrmCard.HideCard(5)); 
      mnuHide.MenuItems.Add(mnuItem);
      mnuItem = new MenuItem(App.ResMan.GetString("MenuHideInterval2"), (s, e) => App.FrmMain.FrmCard.HideCard(10)); 
      mnuHide.MenuItems.Add(mnuItem);
      mnuItem = new MenuItem(App.ResMan.GetString("MenuHideInterval3"), (s, e) => App.FrmMain.FrmCard.HideCard(20)); 
      mnuHide.MenuItems.Add(mnuItem);
      mnuItem = new MenuItem(App.ResMan.GetString("MenuHideInterval4"), (s, e) => App.FrmMain.FrmCard.HideCard(30)); 
      mnuHide.MenuItems.Add(mnuItem);
      trayMenu.MenuItems.Add(mnuHide);

      // dictionary
      trayMenu.MenuItems.Add("-");
      mnuItem = new MenuItem(App.ResMan.GetString("MenuOpenDict"), (s, e) => App.FrmMain.OpenDict()); 
      mnuItem.Name = "mnuOpen";
      trayMenu.MenuItems.Add(mnuItem);
      var dictsMenu = new MenuItem(App.ResMan.GetString("MenuRecentDicts"));
      dictsMenu.Name = "dictsMenu";
      trayMenu.MenuItems.Add(dictsMenu);
      mnuItem = new MenuItem(App.ResMan.GetString("MenuAboutDict"), (s, e) => ShowDialogWindow<FormDict>()); 
      mnuItem.Name = "mnuAboutDict";
      trayMenu.MenuItems.Add(mnuItem);

      trayMenu.MenuItems.Add("-");
      // locale
      var langMenu = new MenuItem(App.ResMan.GetString("MenuLanguages"));
      mnuItem = new MenuItem("English", Language_Select); 
      mnuItem.Name = "mnuLangEn"; 
      mnuItem.Tag = "En";
      langMenu.MenuItems.Add(mnuItem);
      mnuItem = new MenuItem("Русский", Language_Select); 
      mnuItem.Name = "mnuLangRu"; 
      mnuItem.Tag = "Ru";
      langMenu.MenuItems.Add(mnuItem);
      trayMenu.MenuItems.Add(langMenu);

      trayMenu.MenuItems.Add("-");
      mnuItem = new MenuItem(App.ResMan.GetString("MenuAboutApp"), (s, e) => ShowDialogWindow<FormAbout>()); 
      trayMenu.MenuItems.Add(mnuItem);
      mnuItem = new MenuItem(App.ResMan.GetString("MenuExit"), (s, e) => App.Quit()); 
      trayMenu.MenuItems.Add(mnuItem);

      // отмечаем локаль
      mnuItem = GetMenuItemByName("mnuLang" + Settings.Default.Locale);
      mnuItem.Checked = true;

      // меню недавних словарей
      PopulateRecentDictsMenu();

      trayIcon.ContextMenu = trayMenu;
    }

    public void Dispose()
    {
      if (trayMenu != null) trayMenu.Dispose();
      if (trayIcon != null) trayIcon.Dispose();
    }

    // http://www.codeproject.com/Articles/7817/NotifyIcon-Tips-Tricks
    public void PopulateRecentDictsMenu()
    {
      // RecentDicts holds comma-separated paths. Each item shows a shortened path and keeps the
      // full one in Tag for its click handler, which shows the card before opening the dictionary.
      var menuItems = Settings.Default.RecentDicts.Split3(",").Select(i => new MenuItem(CompactPath(i), (sender, e) => {
        App.FrmMain.FrmCard.ShowCard();
        App.FrmMain.FrmCard.OpenDict(((MenuItem)sender).Tag.ToString());
      }) { Tag = i }).ToArray();
      var dictsMenu = GetMenuItemByName("dictsMenu");
      // The submenu is rebuilt from scratch on each call, and it is hidden when there are no
      // paths.
      dictsMenu.MenuItems.Clear();
      dictsMenu.Visible = menuItems.Length > 0;
      if (dictsMenu.Visible) {
        dictsMenu.MenuItems.AddRange(menuItems);
        dictsMenu.MenuItems.Add("-");
        dictsMenu.MenuItems.Add(App.ResMan.GetString("MenuRecentDictsClear"), (e, f) => {
          // After the setting is cleared, the submenu is rebuilt from it at once.
          Settings.Default.RecentDicts = null;
          PopulateRecentDictsMenu();
        });
      }
    }

    /// <summary>
    /// Searches the top level first, then one level of submenus. Returns null when no item has the
    /// name, and SingleOrDefault throws if two items at one level share it.
    /// </summary>
    private MenuItem GetMenuItemByName(String name)
    {
      var items = trayMenu.MenuItems.Cast<MenuItem>().ToArray();
      var menu = items.SingleOrDefault(i => i.Name == name);
      if (menu == null) {
        menu = items.SelectMany(mi => mi.MenuItems.Cast<MenuItem>().Where(i => i.Name == name)).SingleOrDefault();
      }
      return menu;
    }

    private String CompactPath(String path) {
      var sep = Path.DirectorySeparatorChar;
      var pp = path.Split2(sep);
      // Paths with four or fewer segments stay whole. Longer ones keep the first two and last two
      // segments around an ellipsis, so C:\a\b\c\d\f.txt becomes C:\a\...\d\f.txt.
      if (pp.Length <= 4) return path;
      // path0\path1\...\pathN\filename.ext
      return StringExt.FormatF("{0}{0}{0}{0}...{0}{0}{0}{0}", pp[0], sep, pp[1], sep, sep, pp[pp.Length-2], sep, pp[pp.Length-1]);
    }

    public bool ContextMenuEnabled {
      // Null takes the right-click menu off the icon, and true puts it back.
      set { trayIcon.ContextMenu = value? trayMenu : null; }
    }

    void Language_Select(object sender, EventArgs e)
    {
      var item = (MenuItem)sender;
      // Choosing the checked language does nothing; a new choice moves the tick to it and takes
      // effect only after a restart.
      if (!item.Checked) {
        Settings.Default.Locale = item.Tag.ToString();
        // Only the chosen entry stays checked.
        foreach (MenuItem mi in item.Parent.MenuItems) mi.Checked = mi == item;
        MsgBox.Info(App.ResMan.GetString("NeedAppRestart"));
      }
    }
  }
}
