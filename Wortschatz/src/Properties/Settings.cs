using System.Configuration;

namespace Wortschatz.Properties
{
  /// <summary>
  /// User settings, saved by App.Quit.
  /// </summary>
  internal sealed class Settings : ApplicationSettingsBase
  {
    private static Settings defaultInstance = (Settings)Synchronized(new Settings());

    public static Settings Default
    {
      get { return defaultInstance; }
    }

    /// <summary>
    /// Mono's file provider writes a setting that still holds its default as an empty value, so
    /// Locale would read back as "" at the next start; each value is set before it is written.
    /// </summary>
    public override void Save()
    {
      foreach (SettingsProperty p in Properties)
        this[p.Name] = this[p.Name];
      base.Save();
    }

    /// <summary>
    /// True until the settings of an earlier version have been taken over.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("True")]
    public bool UpdateRequired
    {
      get { return (bool)this["UpdateRequired"]; }
      set { this["UpdateRequired"] = value; }
    }

    /// <summary>
    /// "En" or "Ru", the Tag of a language menu item.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("En")]
    public string Locale
    {
      get { return (string)this["Locale"]; }
      set { this["Locale"] = value; }
    }

    /// <summary>
    /// Paths of the last opened dictionaries, newest first, joined with ",".
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("")]
    public string RecentDicts
    {
      get { return (string)this["RecentDicts"]; }
      set { this["RecentDicts"] = value; }
    }

    [UserScopedSetting, DefaultSettingValue("0")]
    public int SplitterDistance
    {
      get { return (int)this["SplitterDistance"]; }
      set { this["SplitterDistance"] = value; }
    }

    /// <summary>
    /// The card's opacity, 0.2 to 1.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("1")]
    public double Transparency
    {
      get { return (double)this["Transparency"]; }
      set { this["Transparency"] = value; }
    }

    /// <summary>
    /// 14 to 40.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("20")]
    public int FontSize
    {
      get { return (int)this["FontSize"]; }
      set { this["FontSize"] = value; }
    }

    /// <summary>
    /// A ShowOrder value.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("0")]
    public int ShowOrder
    {
      get { return (int)this["ShowOrder"]; }
      set { this["ShowOrder"] = value; }
    }

    /// <summary>
    /// Seconds between two words, 5 to 30 in steps of 5.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("10")]
    public int NextWordInterval
    {
      get { return (int)this["NextWordInterval"]; }
      set { this["NextWordInterval"] = value; }
    }

    /// <summary>
    /// "left,top,width,height" of the card; "" places it in the default corner.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("")]
    public string WinSizeAndPosition
    {
      get { return (string)this["WinSizeAndPosition"]; }
      set { this["WinSizeAndPosition"] = value; }
    }
  }
}
