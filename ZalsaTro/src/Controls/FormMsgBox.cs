/*
 * Shows a message, with optional error details, in a read-only rich text box beside an optional
 * standard icon and above a row of buttons built from a MessageBoxButtons value, placed over the
 * owning window instead of the screen center. Callers set the public fields and call ShowDialog,
 * which picks an owner or remembers a foreground window of this process. OnLoad then brings the
 * form to front, fills the text through ErrMsgFiller, resolves the icon, builds the buttons, sizes
 * and places the form with AdjustBounds and starts the optional auto-close timer. Right-clicking
 * the icon area opens a menu that toggles the stack and system lines; each toggle refills the text
 * and runs AdjustBounds again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ZalsaTro.Win32;
using ZalsaTro.Win32.Types;
using ZalsaTro.Win32.Constants;

namespace ZalsaTro.Controls
{
    // Form to replace standard Microsoft .Net message box (MessageBox)
    // because the standard form always opens at the center of the screen

    // Форма замены стандартного окна сообщений .Net MessageBox
    // Стандартная форма всегда появляется в центре экрана

    public class FormMsgBox : Form
    {
        /// <summary>
        /// Fixed width in pixels of every generated button; also the unit for the total row width
        /// in _CreateButtons.
        /// </summary>
        private const int BTN_WIDTH = 74;

        //----------------------------------------------------------

        public Icon MessageIcon = null;
        /// <summary>
        /// Handed to the filler in OnLoad and logged by ShowDialog before the form opens.
        /// </summary>
        public string Msg = string.Empty;
        /// <summary>
        /// When null, both items of the icon menu are hidden, so the stack cannot be switched on.
        /// </summary>
        public IErrorInfo ErrInfo = null;
        /// <summary>
        /// Initial state of the stack display; it has effect only when ErrInfo is set.
        /// </summary>
        public bool ShowStack = false;
        /// <summary>
        /// Seconds, not milliseconds: OnLoad multiplies it by 1000, so 5 gives a 5000 ms interval;
        /// null leaves the timer off.
        /// </summary>
        public int? AutoCloseTimeout = null;
        /// <summary>
        /// Consulted only when MessageIcon is still null at load time.
        /// </summary>
        public MessageBoxIcon MsgIcon = MessageBoxIcon.None;
        public MessageBoxButtons Buttons = MessageBoxButtons.OK;
        /// <summary>
        /// None makes the first button the focused one; a value matching no generated button leaves
        /// focus unset.
        /// </summary>
        public DialogResult DefaultButton = DialogResult.None;
        /// <summary>
        /// Copied into Text in OnLoad, so a Text set before ShowDialog is overwritten.
        /// </summary>
        public string Caption = MsgBox.Title;

        //----------------------------------------------------------

        private IntPtr _hwndForeground = IntPtr.Zero;


        // Message window ownership
        // Владение окном сообщения при показе

        public new DialogResult ShowDialog()
        {
            // ActiveForm can belong to another UI thread; such a form cannot own this dialog, so
            // it is dropped and the foreground window path is used instead.
            Form ownerForm = Form.ActiveForm;
            if (ownerForm != null && ownerForm.InvokeRequired) ownerForm = null;

            // If no form of the current process is active,
            // the foreground window is used for positioning when it belongs to the current process

            // Если нет активной формы текущего процесса,
            // для позиционирования используется активное окно, если оно принадлежит текущему процессу

            if (ownerForm == null)
            {
                // The foreground window is kept only if its process is this one; a window of
                // another process never becomes the positioning reference.
                IntPtr hwndForeground = WinApi.GetForegroundWindow();
                uint foregroundPid;
                WinApi.GetWindowThreadProcessId(hwndForeground, out foregroundPid);

                uint currentPid = WinApi.GetCurrentProcessId();
                if (currentPid == foregroundPid)
                {
                    // Read later by GetOwnerWindowRect when the form has no Owner.
                    _hwndForeground = hwndForeground;
                }

                // Without an owner the dialog gets its own taskbar button.
                ShowInTaskbar = true;
	        }

            // Passes the tag and the message text to CallCtxSuspendResumeDebug before the modal
            // loop starts.
            CallCtxSuspendResumeDebug.Add("MsgBox", this.Msg);
            // A non-null ownerForm becomes this.Owner, which GetOwnerWindowRect prefers over
            // _hwndForeground.
            return base.ShowDialog(ownerForm);

        }

        //------------------------------------------------------------------------------------

        private ErrMsgFiller _filler = null;
        /// <summary>
        /// Stays Empty until ContentsResized fires; AdjustBounds then measures the text itself.
        /// </summary>
        private System.Drawing.Rectangle _rcMsg = System.Drawing.Rectangle.Empty;

        /// <summary>
        /// Both flags are passed to every FillTextBox call and flipped by the two icon menu items.
        /// </summary>
        private bool _ShowErrInfo = false;
        private bool _ShowSysLines = false;

        private System.Windows.Forms.MenuItem miShowSysLines;
        private System.Windows.Forms.Timer timerAutoClose;
        private System.Windows.Forms.ContextMenu ctxMenuRtf;
        private System.Windows.Forms.ContextMenu ctxMenuSystem;
        private System.Windows.Forms.MenuItem miCopy;
        private System.Windows.Forms.MenuItem miShowStack;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.Panel panelIcon;
        private System.Windows.Forms.RichTextBox rtMsg;
        private System.Windows.Forms.MenuItem miCopyAll;

        /// <summary>
        /// Holds timerAutoClose, so disposing the form disposes the timer.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        //------------------------------------------------------------------------------------

        public FormMsgBox()
        {
            InitializeComponent();
        }

        //------------------------------------------------------------------------------------

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //------------------------------------------------------------------------------------

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.panelIcon = new System.Windows.Forms.Panel();
            this.ctxMenuSystem = new System.Windows.Forms.ContextMenu();
            this.miShowStack = new System.Windows.Forms.MenuItem();
            this.miShowSysLines = new System.Windows.Forms.MenuItem();
            this.miCopy = new System.Windows.Forms.MenuItem();
            this.ctxMenuRtf = new System.Windows.Forms.ContextMenu();
            this.miCopyAll = new System.Windows.Forms.MenuItem();
            this.rtMsg = new System.Windows.Forms.RichTextBox();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.timerAutoClose = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // panelIcon
            // 
            this.panelIcon.Location = new System.Drawing.Point(10, 10);
            this.panelIcon.Name = "panelIcon";
            this.panelIcon.Size = new System.Drawing.Size(32, 32);
            this.panelIcon.TabIndex = 5;
            this.panelIcon.Visible = false;
            // 
            // ctxMenuSystem
            // 
            this.ctxMenuSystem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miShowStack,
            this.miShowSysLines});
            // 
            // miShowStack
            // 
            this.miShowStack.Index = 0;
            this.miShowStack.Text = "Show Stack";
            this.miShowStack.Click += new System.EventHandler(this.menuItemShowStack_Click);
            // 
            // miShowSysLines
            // 
            this.miShowSysLines.Index = 1;
            this.miShowSysLines.Text = "Show system lines";
            this.miShowSysLines.Click += new System.EventHandler(this.miShowSysLines_Click);
            // 
            // miCopy
            // 
            this.miCopy.Index = 0;
            this.miCopy.Text = "Копировать";
            this.miCopy.Click += new System.EventHandler(this.menuItemCopy_Click);
            // 
            // ctxMenuRtf
            // 
            this.ctxMenuRtf.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miCopy,
            this.miCopyAll});
            this.ctxMenuRtf.Popup += new System.EventHandler(this.ctxMenuRtf_Popup);
            // 
            // miCopyAll
            // 
            this.miCopyAll.Index = 1;
            this.miCopyAll.Text = "Копировать Все";
            this.miCopyAll.Click += new System.EventHandler(this.menuItemCopyAll_Click);
            // 
            // rtMsg
            // 
            this.rtMsg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rtMsg.AutoSize = true;
            this.rtMsg.BackColor = System.Drawing.SystemColors.Control;
            this.rtMsg.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtMsg.ContextMenu = this.ctxMenuRtf;
            this.rtMsg.DetectUrls = false;
            this.rtMsg.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rtMsg.Location = new System.Drawing.Point(62, 15);
            this.rtMsg.Name = "rtMsg";
            this.rtMsg.ReadOnly = true;
            this.rtMsg.Size = new System.Drawing.Size(63, 59);
            this.rtMsg.TabIndex = 0;
            this.rtMsg.TabStop = false;
            this.rtMsg.Text = "";
            this.rtMsg.WordWrap = false;
            this.rtMsg.ContentsResized += new System.Windows.Forms.ContentsResizedEventHandler(this.rtMsg_ContentsResized);
            this.rtMsg.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.rtMsg_LinkClicked);
            this.rtMsg.Protected += new System.EventHandler(this.rtMsg_Protected);
            // 
            // panelButtons
            // 
            this.panelButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelButtons.Location = new System.Drawing.Point(10, 92);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(119, 23);
            this.panelButtons.TabIndex = 6;
            this.panelButtons.Visible = false;
            // 
            // timerAutoClose
            // 
            this.timerAutoClose.Interval = 10000;
            this.timerAutoClose.Tick += new System.EventHandler(this.timerAutoClose_Tick);
            // 
            // FormMsgBox
            // 
            this.ClientSize = new System.Drawing.Size(140, 128);
            this.Controls.Add(this.panelButtons);
            this.Controls.Add(this.panelIcon);
            this.Controls.Add(this.rtMsg);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(146, 120);
            this.Name = "FormMsgBox";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Info";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        //------------------------------------------------------------------------------------

        [System.Diagnostics.DebuggerHidden]
        private void SetForeground()
        {
            // Under a debugger only SetForegroundWindow is called, without the thread input attach
            // below.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                WinApi.SetForegroundWindow(this.Handle);
            }
            else
            {
                UInt32 appThreadId = 0;
                UInt32 foreThreadId = 0;
                UInt32 currentProcessId = 0;
                UInt32 foreProcessId = 0;
                IntPtr foreWindow = WinApi.GetForegroundWindow();

                // With no foreground window all ids stay 0, so the process ids compare equal and
                // no attach happens.
                if (foreWindow != IntPtr.Zero)
                {
                    appThreadId = WinApi.GetCurrentThreadId();
                    currentProcessId = WinApi.GetCurrentProcessId();
                    foreThreadId = WinApi.GetWindowThreadProcessId(foreWindow, out foreProcessId);
                }

                // Windows limits which thread may change the foreground window; sharing input with
                // the foreground thread lets the call succeed. Attaching happens only when both
                // the process and the thread differ.
                if (currentProcessId != foreProcessId && appThreadId != foreThreadId)
                {
                    WinApi.AttachThreadInput(appThreadId, foreThreadId, true);
                }

                WinApi.SetForegroundWindow(this.Handle);

                // Same condition as the attach, so every attach is paired with a detach.
                if (currentProcessId != foreProcessId && appThreadId != foreThreadId)
                {
                    WinApi.AttachThreadInput(appThreadId, foreThreadId, false);
                }
            }
        }

        //------------------------------------------------------------------------------------

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // In the designer the public fields hold no real data, so nothing is filled or sized.
            if (this.DesignMode) return;

            SetForeground();

            this.Text = this.Caption;
            _filler = new ErrMsgFiller(this.rtMsg);
            _filler.ErrInfo = this.ErrInfo;
            _filler.Msg = this.Msg;

            // Stack text is shown only when there is error info and the caller asked for it.
            _ShowErrInfo = (this.ErrInfo != null && this.ShowStack);

            if (this.ErrInfo == null)
            {
                this.miShowStack.Visible = false;
                this.miShowSysLines.Visible = false;
            }

            // The system lines item is meaningful only while the stack is shown.
            if (!_ShowErrInfo) this.miShowSysLines.Visible = false;

            _filler.FillTextBox(_ShowErrInfo, _ShowSysLines);
            this.SetIcon();
            if (this.MessageIcon == null)
            {
                // With no icon the text box slides left to the icon's left edge and widens by the
                // same amount; with the designer values that is 62 - 10 = 52 pixels.
                int delta = rtMsg.Left - panelIcon.Left;
                rtMsg.Left -= delta; rtMsg.Width += delta;
            }

            // Must run before AdjustBounds, because it can raise MinimumSize, which AdjustBounds
            // uses as the lower size limit.
            this.CreateButtons();

            // Puts the caret at the start with nothing selected, so Copy starts disabled.
            this.rtMsg.Select(0, 0);
            this.AdjustBounds();

            if (this.AutoCloseTimeout.HasValue)
            {
                this.timerAutoClose.Interval = this.AutoCloseTimeout.Value * 1000;
                this.timerAutoClose.Enabled = true;
            }
        }

        //------------------------------------------------------------------------------------

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Only right clicks inside the icon rectangle open the system menu; the icon panel is
            // hidden, so the form receives these clicks.
            if (e.Button != MouseButtons.Right) return;

            System.Drawing.Point pt = new System.Drawing.Point(e.X, e.Y);
            if (!panelIcon.Bounds.Contains(pt)) return;

            this.ctxMenuSystem.Show(this, pt);
        }

        //------------------------------------------------------------------------------------

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
            // The icon is painted on the form background into the hidden panel's bounds.
            if (this.MessageIcon != null) pevent.Graphics.DrawIcon(this.MessageIcon, this.panelIcon.Bounds);
        }

        //------------------------------------------------------------------------------------

        private void timerAutoClose_Tick(object sender, EventArgs e)
        {
            // Disabled first so the tick acts only once.
            this.timerAutoClose.Enabled = false;

            if (this.Buttons == MessageBoxButtons.OK) 
            {
                this.DialogResult = DialogResult.OK;
            } 
            else if (this.Buttons == MessageBoxButtons.OKCancel ||
                     this.Buttons == MessageBoxButtons.RetryCancel ||
                     this.Buttons == MessageBoxButtons.YesNoCancel) 
            {
                // Button sets with a Cancel button close as Cancel.
                this.DialogResult = DialogResult.Cancel;
            } 
            else 
            {
                // YesNo and AbortRetryIgnore have no neutral answer, so the dialog stays open and
                // waits for the user.
                return;
            }

            // ShowDialog returns the DialogResult set above.
            this.Close();
        }

        //------------------------------------------------------------------------------------

        private void rtMsg_ContentsResized(object sender, ContentsResizedEventArgs e)
        {
            // NewRectangle is the size the content needs; AdjustBounds turns it into the form
            // size.
            _rcMsg = e.NewRectangle;
        }

        //------------------------------------------------------------------------------------

        private void rtMsg_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            MessageBox.Show(e.LinkText);
        }

        //------------------------------------------------------------------------------------

        private void rtMsg_Protected(object sender, EventArgs e)
        {
        }

        //------------------------------------------------------------------------------------

        private void ctxMenuRtf_Popup(object sender, EventArgs e)
        {
            // Copy is enabled only while some text is selected; Copy All is always enabled.
            miCopy.Enabled = this.rtMsg.SelectionLength > 0;
        }

        //------------------------------------------------------------------------------------

        private void menuItemCopy_Click(object sender, EventArgs e)
        {
            this.rtMsg.Copy();
        }

        //------------------------------------------------------------------------------------

        private void menuItemCopyAll_Click(object sender, EventArgs e)
        {
            try
            {
                // RichTextBox.Text separates lines with a bare LF; the clipboard copy gets CRLF
                // line ends.
                string msg2clip = this.rtMsg.Text.Replace("\n", "\r\n");
                ZalsaTro.Win32.WinApiUtils.CopyTextToClipboard(msg2clip);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        //------------------------------------------------------------------------------------

        private void menuItemShowStack_Click(object sender, EventArgs e)
        {
            // Turning the stack off hides the system lines item but keeps _ShowSysLines, so it
            // applies again when the stack is shown.
            this._ShowErrInfo = !this._ShowErrInfo;
            this.miShowStack.Checked = this._ShowErrInfo;
            this.miShowSysLines.Visible = this._ShowErrInfo;
            this._filler.FillTextBox(this._ShowErrInfo, this._ShowSysLines);
            this.AdjustBounds();
        }

        //------------------------------------------------------------------------------------

        private void miShowSysLines_Click(object sender, EventArgs e)
        {
            this._ShowSysLines = !this._ShowSysLines;
            this.miShowSysLines.Checked = this._ShowSysLines;
            // The text length changes, so the form is resized after each refill.
            this._filler.FillTextBox(this._ShowErrInfo, this._ShowSysLines);
            this.AdjustBounds();
        }

        //------------------------------------------------------------------------------------

        private void AdjustBounds()
        {
            // The scroll bar setting is switched off while the form is resized and restored at the
            // end.
            RichTextBoxScrollBars scrollBars = this.rtMsg.ScrollBars;
            this.rtMsg.ScrollBars = RichTextBoxScrollBars.None;

            // del is everything around the text box: border, margins and button row. E.g. form
            // 160x160 with box 63x59 gives 97x101, so text needing 300x40 asks for 397x141.
            Size del = this.Size - this.rtMsg.Size;
            Size msg = this._rcMsg.Size;
            // Mono's RichTextBox never raises ContentsResized, so there the text is measured, in bold
            // as the widest of its fonts.
            if (msg.IsEmpty) using (Font bold = new Font(this.rtMsg.Font, FontStyle.Bold)) msg = TextRenderer.MeasureText(this.rtMsg.Text, bold) + new Size(8, 8);
            Size size = msg + del;

            // Working area of the screen holding the form, without the taskbar.
            Rectangle rcScreen = Screen.GetWorkingArea(this);
            Rectangle rcOwnWindow = this.GetOwnerWindowRect(rcScreen);

	        // First clamp to the working area.
	        size.Width = Math.Min(size.Width, rcScreen.Width);
	        size.Height = Math.Min(size.Height, rcScreen.Height);

	        // delta is the room left for the text after clamping; if it is narrower than the text
	        // a horizontal scroll bar will show, so its height is added, and likewise a vertical
	        // bar's width when it is shorter. E.g. a 1200 wide request on a 1000 wide area leaves
	        // 903 for 1103 of text.
	        Size delta = size - del;
	        if (delta.Width < msg.Width) size.Height += WinApi.GetSystemMetrics((int)SM.CYHSCROLL);
	        if (delta.Height < msg.Height) size.Width += WinApi.GetSystemMetrics((int)SM.CXVSCROLL);

	        // Adding scroll bar sizes can exceed the screen again, hence a second clamp.
	        size.Width = Math.Min(size.Width, rcScreen.Width);
	        size.Height = Math.Min(size.Height, rcScreen.Height);

	        // Applied last, so the minimum (possibly raised for wide button rows) wins over the
	        // screen clamp.
	        size.Width = Math.Max(size.Width, this.MinimumSize.Width);
	        size.Height = Math.Max(size.Height, this.MinimumSize.Height);

	        // The sized rectangle is positioned against the owner rectangle, which is the working
	        // area when no owner is usable.
	        Rectangle rc = ZalsaTro.Drawing.RectUtils.CenterRect(new Rectangle(0, 0, size.Width, size.Height), rcOwnWindow);

	        // Pushed back inside the working area; left and top are checked last, so they win if
	        // both edges overflow.
	        if (rc.Right > rcScreen.Right) rc.X = rcScreen.Right - rc.Width;
	        if (rc.Bottom > rcScreen.Bottom) rc.Y = rcScreen.Bottom - rc.Height;
	        if (rc.X < rcScreen.X) rc.X = rcScreen.X;
	        if (rc.Y < rcScreen.Y) rc.Y = rcScreen.Y;

	        this.Bounds = rc;

            // Restores the setting saved at the start.
            this.rtMsg.ScrollBars = scrollBars;
        }

        //------------------------------------------------------------------------------------

        private Rectangle GetOwnerWindowRect(Rectangle rcDefault)
        {
            // Default used for no owner, a minimized owner, or an iconic foreground window.
            Rectangle rcOwnWindow = rcDefault;

            if (this.Owner != null)
            {
                if (this.Owner.WindowState != FormWindowState.Minimized)
                    rcOwnWindow = this.Owner.DesktopBounds;
            }
            else
            {
                if (this._hwndForeground != IntPtr.Zero)
                {
                    if (!WinApi.IsIconic(this._hwndForeground))
                    {
                        WinApi.RECT rc = new WinApi.RECT();
                        WinApi.GetWindowRect(this._hwndForeground, ref rc);
                        // RECT holds right and bottom edges; Rectangle wants width and height.
                        rcOwnWindow = new Rectangle(rc.left, rc.top, rc.right - rc.left, rc.bottom - rc.top);
                    }
                }
            }
            return rcOwnWindow;
        }

        //------------------------------------------------------------------------------------

        private void SetIcon()
        {
            // An icon set by the caller is kept and MsgIcon is ignored.
            if (this.MessageIcon != null) return;

            switch (this.MsgIcon)
            {
                // Error and Stop share this enum value, as do Warning with Exclamation and
                // Information with Asterisk; None and other values leave no icon.
                case MessageBoxIcon.Hand:
                    this.MessageIcon = System.Drawing.SystemIcons.Error;
                    break;

                case MessageBoxIcon.Exclamation:
                    this.MessageIcon = System.Drawing.SystemIcons.Exclamation;
                    break;

                case MessageBoxIcon.Asterisk:
                    this.MessageIcon = System.Drawing.SystemIcons.Information;
                    break;

                case MessageBoxIcon.Question:
                    this.MessageIcon = System.Drawing.SystemIcons.Question;
                    break;
            }
        }

        //------------------------------------------------------------------------------------

        private void CreateButtons()
        {
            DialogResult[] drs;
            switch (this.Buttons)
            {
                case MessageBoxButtons.OKCancel:
                    drs = new DialogResult[2] { DialogResult.OK, DialogResult.Cancel };
                    break;

                case MessageBoxButtons.YesNo:
                    drs = new DialogResult[2] { DialogResult.Yes, DialogResult.No };
                    break;

                case MessageBoxButtons.YesNoCancel:
                    drs = new DialogResult[3] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                    break;

                case MessageBoxButtons.AbortRetryIgnore:
                    drs = new DialogResult[3] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                    break;

                case MessageBoxButtons.RetryCancel:
                    drs = new DialogResult[2] { DialogResult.Retry, DialogResult.Cancel };
                    break;

                // OK and any other value give a single OK button.
                default:
                    drs = new DialogResult[1] { DialogResult.OK };
                    break;
            }

            this._CreateButtons(drs);
        }

        //------------------------------------------------------------------------------------

        private void _CreateButtons(DialogResult[] dlgResults)
        {
            System.Collections.ArrayList lst = new System.Collections.ArrayList();

            int width = BTN_WIDTH;
            // Buttons take the height of the hidden panel that marks the button row.
            int height = this.panelButtons.ClientRectangle.Height;
            int btnSpace = 5;
            int totWidth = 0;

            int index = 0;
            System.Windows.Forms.Control ctlDefaultButton = null;
            foreach (DialogResult drBtn in dlgResults)
            {
                Button btn = new Button();
                btn.Text = GetButtonText(drBtn);
                btn.TextAlign = ContentAlignment.MiddleCenter;
                btn.Anchor = AnchorStyles.Bottom;
                btn.DialogResult = drBtn;
                btn.Size = new Size(width, height);
                // Tab order starts at 1, right after the text box's 0.
                btn.TabIndex = index + 1;
                btn.TabStop = true;
                btn.FlatStyle = FlatStyle.System;

                lst.Add(btn);

                // Gaps come only between buttons: three buttons take 74*3 + 5*2 = 232 pixels.
                if (index > 0) totWidth += btnSpace;
                totWidth += width;
                index++;

                // OK or Yes answers Enter.
                if (drBtn == DialogResult.OK || drBtn == DialogResult.Yes) this.AcceptButton = btn;
                // A lone button also answers Escape; for YesNoCancel the later Cancel replaces No.
                if (dlgResults.Length == 1 || drBtn == DialogResult.No || drBtn == DialogResult.Cancel) this.CancelButton = btn;
                // The first button matching DefaultButton gets focus, or the first button when
                // DefaultButton is None.
                if (ctlDefaultButton == null && (this.DefaultButton == DialogResult.None || drBtn == this.DefaultButton)) ctlDefaultButton = btn;
            }

            // The row is centered within the panel's width; buttons are parented to the form, not
            // the panel.
            int left = panelButtons.Left + (panelButtons.Width - totWidth) / 2;
            int top = panelButtons.Top;
            foreach (Control ctl in lst)
            {
                ctl.Location = new Point(left, top);
                ctl.Parent = this;
                left += ctl.Width;
                left += btnSpace;
            }

            if (ctlDefaultButton != null) ctlDefaultButton.Select();
            // Keeps the row plus 40 pixels of margin visible: 232 wide raises the minimum to 272,
            // two buttons (153) to 193, one button leaves it.
            if (totWidth > this.MinimumSize.Width) this.MinimumSize = new Size(totWidth + 40, this.MinimumSize.Height);
        }

        //------------------------------------------------------------------------------------

        static string GetButtonText(DialogResult dr)
        {
            // Indexed by the DialogResult value: None 0, OK 1, Cancel 2, Abort 3, Retry 4, Ignore
            // 5, Yes 6, No 7.
            string[] str = new string[] { "", "OK", "Отмена", "Прервать", "Повторить", "Пропустить", "Да", "Нет" };
            return str[(int)dr];
        }
    }
}
