/*
 * Tests the message box form, the newest-version lookup in the global assembly cache, and
 * Win32Window as a dialog owner. Show opens a FormMsgBox modally and runs the test's inspect
 * callback from the Shown event, while the modal loop is still running. The callback must end the
 * dialog, unless the box closes itself on a timer. Buttons lists the box's buttons from left to
 * right, so index and caption order match what is on screen.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using ZalsaTro;
using ZalsaTro.Controls;
using ZalsaTro.GAC;
using Xunit;

namespace Tests
{
  /// <summary>
  /// Z3, Z10, Z11: the message box, the GAC lookup and the owner window, through the Windows calls
  /// that stubs/ stands in for.
  /// </summary>
  public class WindowsTests
  {
    /// <summary>
    /// Shows the box; inspect sees it once it is on screen and may close it.
    /// </summary>
    static DialogResult Show(FormMsgBox box, Action<FormMsgBox> inspect)
    {
      // Shown fires inside ShowDialog's modal loop; without a close or a button click there,
      // ShowDialog would not return.
      box.Shown += (s, e) => inspect(box);
      using (box)
        return box.ShowDialog();
    }

    static Button[] Buttons(Form form)
    {
      // Sorting by Left makes Last() the rightmost button.
      return form.Controls.OfType<Button>().OrderBy(b => b.Left).ToArray();
    }

    [Fact]
    public void MsgBox_Info_ShowsIconAndOk()
    {
      FormMsgBox shown = null;
      TestEnv.OnForm<FormMsgBox>(f => {
        shown = f;
        // Clicking the one button closes the box, so MsgBox.Info returns.
        Buttons(f).Single().PerformClick();
      });

      MsgBox.Info("x");

      Assert.Equal("x", shown.Msg);
      Assert.Same(System.Drawing.SystemIcons.Information, shown.MessageIcon);
      Assert.Equal("x", TestEnv.Field<RichTextBox>(shown, "rtMsg").Text);
    }

    [Fact]
    public void Buttons_ForEachKind_WithDefault()
    {
      // One row for each MessageBoxButtons value from 0 (OK) to 5 (RetryCancel).
      var expected = new[] {
        new[] { "OK" }, new[] { "OK", "Отмена" }, new[] { "Прервать", "Повторить", "Пропустить" },
        new[] { "Да", "Нет", "Отмена" }, new[] { "Да", "Нет" }, new[] { "Повторить", "Отмена" }
      };
      for (int kind = 0; kind < expected.Length; kind++) {
        string[] texts = null;
        var result = Show(new FormMsgBox { Msg = "?", Buttons = (MessageBoxButtons)kind, DefaultButton = DialogResult.None }, f => {
          texts = Buttons(f).Select(b => b.Text).ToArray();
          Buttons(f).Last().PerformClick();
        });
        Assert.Equal(expected[kind], texts);
        // The rightmost button's result: OK for kind 0, Ignore for kind 2, No for kind 4, and
        // Cancel for the others.
        Assert.Equal(kind == 0 ? DialogResult.OK : kind == 2 ? DialogResult.Ignore : kind == 4 ? DialogResult.No : DialogResult.Cancel, result);
      }

      Button focused = null, cancel = null;
      // DefaultButton No must focus the No button, while the Cancel button also becomes the form's
      // CancelButton.
      Show(new FormMsgBox { Msg = "?", Buttons = MessageBoxButtons.YesNoCancel, DefaultButton = DialogResult.No }, f => {
        focused = (Button)f.ActiveControl;
        cancel = (Button)f.CancelButton;
        f.Close();
      });
      Assert.Equal("Нет", focused.Text);
      Assert.Equal("Отмена", cancel.Text);
    }

    [Fact]
    public void AutoClose_AnswersOnlyWhereANeutralButtonExists()
    {
      var sw = Stopwatch.StartNew();
      // The callback does nothing, so only the one-second timer can close the box; it answers
      // Cancel, and the upper bound of 5000 ms allows for a slow machine.
      Assert.Equal(DialogResult.Cancel, Show(new FormMsgBox { Msg = "bye", Buttons = MessageBoxButtons.OKCancel, AutoCloseTimeout = 1 }, f => { }));
      Assert.InRange(sw.ElapsedMilliseconds, 900, 5000);

      bool stillOpen = false;
      Show(new FormMsgBox { Msg = "stay", Buttons = MessageBoxButtons.YesNo, AutoCloseTimeout = 1 }, f => {
        // The condition is never true, so this waits the full 1500 ms, past the timeout; Yes/No
        // has no neutral button, so the box must still be open.
        TestEnv.WaitFor(() => false, 1500);
        stillOpen = f.Visible;
        f.Close();
      });
      Assert.True(stillOpen);
    }

    [Fact]
    public void ErrorReport_StackAndSystemLinesFromTheIconMenu()
    {
      var ei = new ErrorInfo();
      ei.Setup(new Exception("broken"), null);
      // One System.Reflection frame and one user frame, so the two menu items can be told apart by
      // which frames they add.
      ei.AddStack("at System.Reflection.RuntimeMethodInfo.Invoke()\r\nat My.Code.Run()");
      string before = null, withStack = null, withSystem = null;
      bool sysItemBefore = true;

      Show(new FormMsgBox { Msg = "Something failed", ErrInfo = ei, MsgIcon = MessageBoxIcon.Error }, f => {
        var rt = TestEnv.Field<RichTextBox>(f, "rtMsg");
        var menu = TestEnv.Field<ContextMenu>(f, "ctxMenuSystem");
        before = rt.Text;
        sysItemBefore = menu.MenuItems[1].Visible;
        // Item 0 adds the exception type, message and stack without the System frames; item 1,
        // hidden until then, adds those frames back.
        menu.MenuItems[0].PerformClick();
        withStack = rt.Text;
        menu.MenuItems[1].PerformClick();
        withSystem = rt.Text;
        f.Close();
      });

      Assert.Equal("Something failed", before);
      Assert.False(sysItemBefore);
      // Carriage returns are dropped so the comparison does not depend on the line endings the
      // RichTextBox uses.
      Assert.Equal("System.Exception\nbroken\nat My.Code.Run()", withStack.Replace("\r", ""));
      Assert.Equal("System.Exception\nbroken\nat System.Reflection.RuntimeMethodInfo.Invoke()\nat My.Code.Run()", withSystem.Replace("\r", ""));
    }

    [Fact]
    public void Gac_FindsTheNewestVersion()
    {
      Assert.Equal(new Version(14, 0, 0, 0), GACUtils.FindNewestVersion("Microsoft.Build.Engine").Version);
      Assert.Equal("System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089",
        GACUtils.FindNewestVersion("System.Windows.Forms").FullName);
      Assert.Null(GACUtils.FindNewestVersion("No.Such.Assembly"));
      // A culture that matches no installed assembly gives null, just like an unknown name.
      Assert.Null(GACUtils.FindNewestVersion("System.Windows.Forms, Culture=de"));
    }

    [Fact]
    public void Win32Window_OwnsADialog()
    {
      using (var owner = new Form())
      using (var dialog = new Form()) {
        owner.Show();
        Form ownerSeen = null;
        dialog.Shown += (s, e) => { ownerSeen = dialog.Owner; dialog.Close(); };

        // Win32Window wraps the raw handle, and the dialog must still resolve its Owner to the
        // managed owner form.
        dialog.ShowDialog(new Win32Window(owner.Handle));

        Assert.Same(owner, ownerSeen);
      }
    }
  }
}
