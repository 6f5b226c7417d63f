/*
 * Writes error details into a RichTextBox: either the plain Msg text, or each IErrorInfo item's
 * type name in navy, its message in bold and its stack lines indented. System stack lines appear
 * only when requested, and then in silver. FillErrInfo appends to whatever the box already holds,
 * while FillTextBox clears it first. Fonts made from the box's font are disposed when the box is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using ZalsaTro.Collections;

namespace ZalsaTro.Controls {
  public class ErrMsgFiller  {

    private MsgBoxFonts _fonts;
    private RichTextBox _rtMsg;
    private Boolean _ShowErrInfo;
    private Boolean _ShowSysLines;

    public IErrorInfo ErrInfo;
    public String Msg;

    /// <summary>
    /// The box's current font is the base for the derived fonts, so it must be set before this
    /// runs.
    /// </summary>
    public ErrMsgFiller(RichTextBox rtb) {
      _rtMsg = rtb;
      _fonts = new MsgBoxFonts(_rtMsg.Font);
      // The fonts live as long as the box.
      _rtMsg.Disposed += (s, e) => _fonts.Dispose();
    }

    /// <summary>
    /// Does not clear the box, unlike FillTextBox, so new text follows any existing text.
    /// </summary>
    public void FillErrInfo(IErrorInfo ei, Boolean showSysLines) {
      ErrInfo = ei;
      _ShowErrInfo = true;
      _ShowSysLines = showSysLines;
      _FillTextBox();
    }

    /// <summary>
    /// With showErrInfo true, ErrInfo must already be set, since its item list is read.
    /// </summary>
    public void FillTextBox(Boolean showErrInfo, Boolean showSysLines) {
      _ShowErrInfo = showErrInfo;
      _ShowSysLines = showSysLines;
      _rtMsg.Clear();
      _FillTextBox();
    }

    private void _FillTextBox() {
      if (_ShowErrInfo) {
        AppendErrInfoItems();
      } else {
        if (!String.IsNullOrEmpty(Msg)) {
          _rtMsg.AppendText(Msg);
        }
      }
    }

    private void AppendErrInfoItems() {
      List<ErrorInfoItem> items = ErrInfo.GetErrorInfoItemList();
      if (items != null) {
        Boolean first = true;
        foreach (var item in items) {
          // The first flag keeps the blank-line separator between items only, never before the
          // first.
          if (!first) _rtMsg.AppendText("\r\n\r\n");
          first = false;
          if (!String.IsNullOrEmpty(item.ExTypeName)) {
            // Selection formatting set before AppendText applies to the text appended next.
            _rtMsg.SelectionColor = Color.Navy;
            _rtMsg.SelectionIndent = 0;
            _rtMsg.AppendText(item.ExTypeName);
          }
          if (!String.IsNullOrEmpty(item.Message)) {
            _rtMsg.AppendText("\r\n");
            _rtMsg.SelectionFont = _fonts["bold"];
            _rtMsg.SelectionColor = _rtMsg.ForeColor;
            _rtMsg.SelectionIndent = 0;
            _rtMsg.AppendText(item.Message);
          }
          if (item.StackLines != null) {
            _rtMsg.AppendText("\r\n");
            _rtMsg.SelectionFont = _rtMsg.Font;
            _rtMsg.SelectionColor = _rtMsg.ForeColor;
            _rtMsg.SelectionIndent = 20;
            Boolean firstLine = true;
            foreach (StackLine line in item.StackLines) {
              // firstLine only changes for lines that are shown, so hidden system lines add no
              // empty rows.
              if (_ShowSysLines || !line.IsSystem) {
                if (!firstLine) _rtMsg.AppendText("\r\n");
                firstLine = false;
                _rtMsg.SelectionColor = line.IsSystem ? Color.Silver : _rtMsg.ForeColor;
                _rtMsg.AppendText(line.GetLineText());
              }
            }
          }
        }
      }
    }
  }



  /// <summary>
  /// Owns each font it creates and disposes all of them together.
  /// </summary>
  class MsgBoxFonts : IDisposable {
    private Dictionary<String, System.Drawing.Font> _fonts = new Dictionary<String, System.Drawing.Font>();

    public MsgBoxFonts(System.Drawing.Font baseFont) {
      _fonts.Set("bold", new System.Drawing.Font(baseFont, FontStyle.Bold));
      _fonts.Set("title", new System.Drawing.Font(baseFont.FontFamily, 10, FontStyle.Bold));
    }

    public System.Drawing.Font this[String id] {
      get { return _fonts.Get(id); }
    }

    public void Dispose() {
      foreach (var font in _fonts.Values) font.Dispose();
    }
  }

}
