using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
  /// <summary>
  /// W1 and W15: Wortschatz.exe started as its own process under Mono, with its settings in a
  /// home folder of its own; xdotool finds and answers its windows.
  /// </summary>
  public class ProcessTests
  {
    static Process Start(string workDir)
    {
      var info = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnv.Dir, "Wortschatz.exe") + "\"") {
        WorkingDirectory = workDir, UseShellExecute = false, RedirectStandardError = true
      };
      info.EnvironmentVariables["HOME"] = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wortschatz-tests", "home")).FullName;
      return Process.Start(info);
    }

    static string Xdotool(string args)
    {
      var info = new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
      using (var p = Process.Start(info)) {
        string output = p.StandardOutput.ReadToEnd().Trim();
        p.WaitForExit();
        return output;
      }
    }

    [Fact]
    public void SecondCopy_LeavesAtOnce()
    {
      using (var first = Start(TestEnv.Dir)) {
        try {
          Assert.True(TestEnv.WaitFor(() => Xdotool("search --pid " + first.Id) != "", 20000));
          using (var second = Start(TestEnv.Dir)) {
            Assert.True(second.WaitForExit(15000));
            Assert.Equal(0, second.ExitCode);
          }
          Assert.False(first.HasExited);
        } finally {
          first.Kill();
        }
      }
    }

    [Fact]
    public void UnhandledError_ShowsItsMessageThenQuits()
    {
      // Started outside its folder, the program finds no Locales and fails while building FormMain.
      using (var app = Start(Path.GetTempPath())) {
        string box = null;
        Assert.True(TestEnv.WaitFor(() => (box = Xdotool("search --onlyvisible --name ^Wortschatz$")) != "", 20000));
        Assert.False(app.HasExited);

        Xdotool("key --window " + box.Split('\n')[0] + " Return");

        Assert.True(app.WaitForExit(15000));
        Assert.Contains("MissingManifestResourceException", app.StandardError.ReadToEnd());
      }
    }
  }
}
