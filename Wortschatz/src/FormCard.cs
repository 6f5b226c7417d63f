/*
 * Runs a small always-on-top card window that cycles through words from an opened dictionary file,
 * with toolbars for category, filter, font size, opacity, interval and show order. OpenDict loads
 * the file into the shared Dictionaries object and fills the category list. Selecting a category
 * triggers UpdateWordsStatus, which applies the filter and starts the carousel. In the carousel, a
 * word timer calls StartCarusel, which shows the next word and restarts both timers, while a
 * half-second timer advances the progress bar. Window messages and clicks switch between a bare
 * view and a view with toolbars, and each adjustment is saved in the application settings.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ZalsaTro;
using ZalsaTro.Strings;
using ZalsaTro.Collections;
using ToolStrip = System.Windows.Forms.ToolStrip;
using ComboBox = System.Windows.Forms.ComboBox;

namespace Wortschatz
{
    class FormCard : Form
    {
        /// <summary>
        /// Divisor that turns the screen's dots per inch into a scale factor for device-independent
        /// units, for example 144 DPI gives a factor of 1.5.
        /// </summary>
        const int dpi_To_Wpf = 96;
        public DictInfo DictInfo;

        /// <summary>
        /// Caption shown only while the toolbars are visible, because ToggleControls sets Text to
        /// this value and clears it when hiding them.
        /// </summary>
        string dictName = App.AppName;
        Dictionaries dictionaries;
        /// <summary>
        /// Set on a non-client mouse-down in WndProc and cleared on visibility change, on
        /// text-block mouse movement or after a release saves the bounds; while set, ToggleViewMode
        /// will not show the toolbars and a mouse-leave does not hide them.
        /// </summary>
        bool isMouseCaptured;

        public ControlLoader CtlLoader;
        ControlCard CtlMsg;
        ToolStrip tbarTop;
        ToolStrip tbarBottom;
        StatusStrip sbarBottom;
        ToolStripButton btnFontDec;
        ToolStripButton btnFontInc;
        ToolStripButton btnAlphaDec;
        ToolStripButton btnAlphaInc;
        ToolStripButton btnFilterClear;
        ToolStripButton btnFilterSearch;
        ToolStripButton btnIntervalInc;
        ToolStripButton btnIntervalDec;
        ToolStripComboBox cmbCategories;
        ToolStripComboBox cmbFilterFields;
        ToolStripProgressBar prgInterval;
        ToolStripTextBox txtInterval;
        ToolStripTextBox txtFilter;
        ToolStripStatusLabel lblStatus;
        ToolStripSplitButton sbtnOrder;
        ToolStripMenuItem smiOrderSeq;
        ToolStripMenuItem smiOrderRnd;
        ToolStripSeparator toolStripSeparator1;

        /// <summary>
        /// InitCarusel runs after InitializeComponent because the timers it builds are used by
        /// handlers wired there; the word-timer interval is set later, in OnLoad, through
        /// SettingNextWordInterval.
        /// </summary>
        public FormCard()
        {
            InitializeComponent();
            this.dictionaries = new Dictionaries();
            this.InitCarusel();
        }

        protected override void Dispose(bool disposing)
        {
            // Timers are stopped on both dispose paths so no Tick runs against a disposed form.
            StopCarusel();
            if (disposing)
            {
                if (this.dictionaries != null)
                    this.dictionaries.Dispose();
            }
            base.Dispose(disposing);
        }

        //event handling

        void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            this.StopCarusel();
            // A user close only hides the form and collapses the toolbars, so the same instance
            // can be shown again from the tray. Any other close reason lets the form close, with
            // the timers already stopped.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                this.Hide();
                this.ToggleViewMode(false);
                e.Cancel = true;
            }
        }

        void OnVisibleChanged(object sender, EventArgs e)
        {
            this.isMouseCaptured = false;
            // The tray menu items are toggled on every visibility change, whether the form was
            // shown or hidden.
            App.FrmMain.TrayMenu.ToggleShowCardMenu();
            App.FrmMain.TrayMenu.ToggleHideMenu();
            if (this.Visible)
            {
                // Showing the card ends any pending suspend period started by HideCard. The
                // carousel resumes only if a category is selected.
                App.FrmMain.StopSuspendTimer();
                if (this.IsDictOpened())
                    this.StartCarusel();
            }
        }

        void OnLoad(object sender, EventArgs e)
        {
            this.CtlMsg.BlockTop.MouseMove += TextBlock_MouseMove;
            this.CtlMsg.BlockTop.MouseClick += TextBlock_MouseClick;
            this.CtlMsg.BlockBottom.MouseMove += TextBlock_MouseMove;
            this.CtlMsg.BlockBottom.MouseClick += TextBlock_MouseClick;

            this.Opacity = Properties.Settings.Default.Transparency;

            //resume last settings
            this.SetupSizeAndPosition();
            this.CtlMsg.InitSplitter();
            this.CtlMsg.SetFontSize(Properties.Settings.Default.FontSize);
            // A delta of zero re-applies the stored interval to the timer, text box and progress
            // bar maximum without changing it. If the stored value lies outside 5 to 30, none of
            // them are updated.
            SettingNextWordInterval(0);
            ShowOrder so = (ShowOrder)Properties.Settings.Default.ShowOrder;
            if (so == ShowOrder.Random)
                this.smiOrderRnd.Checked = true;
            else
                this.smiOrderSeq.Checked = true;
            // Sets the order button image and resets the selection in the dictionaries for the
            // restored order.
            SettingShowOrder(so);
        }

        public void ShowCard()
        {
            // An already visible card is only brought to the front. The carousel starts only when
            // its timer is not already running, so the current word is not skipped.
            if (this.Visible == false)
                this.Show();
            else
                this.Activate();
            
            if (IsDictOpened())
            {
                if (timerMsgDisplay.Enabled == false)
                    this.StartCarusel();
                CtlMsg.Focus();
            }
            else
            {
                this.ShowSystemMessage(App.ResMan.GetString("SelectAnyDict"));
            }
        }

        public void HideCard(int period)
        {
            this.StopCarusel();
            this.Hide();
            // The period is passed on to the main form's suspend timer, and OnVisibleChanged stops
            // that timer when the card is shown again.
            App.FrmMain.StartSuspendTimer(period);
        }

        /// <summary>
        /// Resets the card to its no-dictionary state. Clearing the category items leaves no
        /// selection, so IsDictOpened returns false afterward.
        /// </summary>
        public void CloseDict()
        {
            this.StopCarusel();
            App.FrmMain.TrayMenu.SetTitle(null);
            this.ControlBox = true;
            this.Text = App.AppName;
            this.txtFilter.Text = "";
            this.lblStatus.Text = "";
            this.txtFilter.ReadOnly = false;
            this.cmbFilterFields.SelectedIndex = 0;

            this.tbarTop.Visible = false;
            this.sbarBottom.Visible = false;
            this.tbarBottom.Visible = false;

            App.FrmMain.TrayMenu.ToggleAboutDictMenu(false);
            this.dictionaries.Init();
            this.DictInfo = new DictInfo();
            this.cmbCategories.Items.Clear();
        }

        /// <summary>
        /// open dict and fill the categories list
        /// </summary>
        /// <param name="filename"></param>
        public void OpenDict(string filename)
        {
            this.CtlMsg.ClearMessage();
            this.CtlMsg.Hide();
            App.FrmMain.TrayMenu.ContextMenuEnabled = false;

            // CloseDict runs before loading so that a failed load leaves no part of the previous
            // dictionary active.
            this.CloseDict();
            this.cmbCategories.Items.Clear();

            // The loader panel and wait cursor stay up only for the duration of Files.LoadFile.
            // The tray context menu is disabled for the same span.
            this.CtlLoader.Visible = true;
            string msg;
            using(new WaitCursor())
            { 
                msg = Files.LoadFile(filename, dictionaries, ref this.DictInfo);
            }
            this.CtlLoader.Visible = false;
            this.CtlMsg.Show();

            App.FrmMain.TrayMenu.ContextMenuEnabled = true;

            // A non-null message from LoadFile means failure. It is shown as an error card with
            // the file name as its description.
            if (msg != null)
            {
                ShowSystemMessage(msg, SystemMsgType.Error, filename);
            }
            else
            {
                this.cmbCategories.Items.AddRange(dictionaries.GetDictCategories());
                this.dictName = "{0} - {0}".FormatF(this.DictInfo.Title, App.AppName);

                App.FrmMain.TrayMenu.SetTitle(this.DictInfo.Title);
                App.FrmMain.TrayMenu.ToggleAboutDictMenu(true);
                SettingsRecentDicts(filename);

                // Starts in the bare view, with the status bar visible and the toolbars hidden.
                ToggleControls(false);
                // Selecting the first category raises SelectedIndexChanged, which calls
                // UpdateWordsStatus and so starts the carousel.
                cmbCategories.SelectedIndex = 0;
            }
        }

        bool IsDictOpened()
        {
            // A selected category is the only marker of an opened dictionary used by this form.
            return this.cmbCategories.SelectedIndex >= 0;
        }
        
        //update count words in status and set control for message display interval 
        void UpdateWordsStatus()
        {
            this.StopCarusel();
            // The category name, filter text and filter field come together here; the field index
            // is cast to SearchFields, so the order of cmbFilterFields items must match that enum.
            int?[] status = this.dictionaries.SelectWordsInDict((string)this.cmbCategories.SelectedItem, this.txtFilter.Text, (SearchFields)this.cmbFilterFields.SelectedIndex);
            
            //update status bar
            string strStat = "{0}: {0}/{0}".FormatF(App.ResMan.GetString("StatusWords"), status[2], status[3]);
            // Elements 2 and 3 always appear as the "a/b" pair. Elements 0 and 1 are appended only
            // when they hold a value.
            if (status[0].HasValue)
                strStat += ", {0}: {0}".FormatF(App.ResMan.GetString("StatusCategory"), status[0]);
            if (status[1].HasValue)
                strStat += ", {0}: {0}".FormatF(App.ResMan.GetString("StatusFilter"), status[1]);
            this.lblStatus.Text = strStat;

            // With two or more words, the carousel rotates. With one word or none, a single
            // ShowNextMessage shows the word or the not-found warning, and the timers stay stopped
            // because StopCarusel ran above.
            if ((status[2] ?? 0) > 1)
            {
                this.prgInterval.Visible = true;
                this.StartCarusel();
            }
            else
            {
                this.prgInterval.Visible = false;
                this.ShowNextMessage();
            }

            this.DictInfo.WordsCount = status[3];
        }

        /// <summary>
        /// A null state toggles based on ControlBox, which is true exactly while the toolbars are
        /// shown. Showing also requires that no non-client drag is in progress and that the
        /// toolbars are currently hidden.
        /// </summary>
        void ToggleViewMode(bool? state = null)
        {
            if (!this.IsDictOpened())
                return;

            if (state == null)
                state = !this.ControlBox;
            
            if (state.Value == true)
            {
                if (!isMouseCaptured && !this.ControlBox)
                {
                    ToggleControls(true);
                }
            }
            else
            {
                ToggleControls(false);
            }
        }

        /// <summary>
        /// The toolbars and the status bar are always shown in opposite states. Clearing Text
        /// together with ControlBox removes the caption buttons and text in the bare view.
        /// </summary>
        void ToggleControls(bool state)
        {
            if (state)
            {
                this.ControlBox = true;
                this.Text = this.dictName;
            }
            else
            {
                this.Text = "";
                this.ControlBox = false;
                this.sbtnOrder.HideDropDown();
            }
            this.tbarTop.Visible = state;
            this.tbarBottom.Visible = state;
            this.sbarBottom.Visible = !state;
        }

        // gets message while dragging or resizing 
        [Flags]
        enum LMouseState
        {
            None,
            Move = 0x00000001,
            ResizeLeft = 0x0000002,
            ResizeRight = 0x0000004,
            ResizeTop = 0x0000008,
            ResizeBottom = 0x0000010,
            Click = 0x00000020,
        }

        /// <summary>
        /// A non-client mouse-down sets isMouseCaptured. The next 0x00A0 message while it is set
        /// saves the window bounds and clears the flag. A mouse-leave hides the toolbars only when
        /// no drag is in progress and the pointer is outside the client area.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x00A0://mouse non client message relese
                    if (this.isMouseCaptured)
                    {
                        this.SettingSizeAndPosition();
                        this.isMouseCaptured = false;
                    }
                    break;

                case 0x002A2://mouse leave event
                    if (!this.isMouseCaptured && this.IsPointerOut())
                    {
                        ToggleViewMode(false);
                    }
                    break;

                case 0x00A1://mouse non client message down
                    this.isMouseCaptured = true;
                    break;
            }

            base.WndProc(ref m);
        }

        // mouse cursor is out of window when we got WM_NCMOUSELEAVE?
        // threre's no message like (WM_NCMOUSELEAVE) to know when we are firstly placed or return back
        bool IsPointerOut()
        {
            // The DPI-scaled position is cast back to integer pixels before PointToClient, so the
            // comparison is made against ClientSize in client coordinates.
            System.Windows.Point pos = this.GetGlobalMousePosition();
            System.Drawing.Point pt = PointToClient(new System.Drawing.Point((int)pos.X, (int)pos.Y));
            System.Drawing.Size sz = ClientSize;

            return !(pt.X >= 0 && pt.Y >= 0 && pt.X <= sz.Width) || pt.Y > sz.Height;
        }

        //get mouse cursor presentation in LMouseState
        LMouseState GetLMouseState()
        {
            // Classifies the pointer against a 4-unit border. For example, with pos of (2, 50) on
            // a 450-unit-wide, 170-unit-high window, numL is 0 and the middle row applies, which
            // gives ResizeLeft. A position of (200, 50) gives Click.
            LMouseState ms = LMouseState.None;
            System.Windows.Point pos = this.GetGlobalMousePosition();
            pos.X -= this.Left;
            pos.Y -= this.Top;

            //determinate left part on three    
            int numL;
            if (pos.X < 4)
            {
                numL = 0;
            }
            else if (pos.X >= this.Width - 4)
            {
                numL = 2;
            }
            else
            {
                numL = 1;
            }
            //determinate top part on three            
            if (pos.Y < 4)
            {
                switch (numL)
                {
                    case 0: ms = LMouseState.ResizeLeft | LMouseState.ResizeTop; break;
                    case 1: ms = LMouseState.ResizeTop; break;
                    case 2: ms = LMouseState.ResizeRight | LMouseState.ResizeTop; break;
                }
            }
            else if (pos.Y >= this.Height - 4)// bottom part 
            {
                switch (numL)
                {
                    case 0: ms = LMouseState.ResizeLeft | LMouseState.ResizeBottom; break;
                    case 1: ms = LMouseState.ResizeBottom; break;
                    case 2: ms = LMouseState.ResizeRight | LMouseState.ResizeBottom; break;
                }
            }
            else // middle part
            {
                switch (numL)
                {
                    case 0: ms = LMouseState.ResizeLeft; break;
                    case 1: ms = LMouseState.Click; break;
                    case 2: ms = LMouseState.ResizeRight; break;
                }
            }
            return ms;
        }

        System.Windows.Point GetGlobalMousePosition()
        {
            //the window is also has DPI settings so we should recalculate coordinates
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                // The screen's DPI is read from a Graphics for the whole desktop. For example, at
                // 120 DPI the scale is 1.25, so a pointer at pixel 500 becomes 400.
                float dpiScaleX = graphics.DpiX / dpi_To_Wpf;
                float dpiScaleY = graphics.DpiY / dpi_To_Wpf;

                Point pos = MousePosition;

                return new System.Windows.Point(pos.X / dpiScaleX, pos.Y / dpiScaleY);
            }
        }

        //control events 
        void cmbCategories_SelectionChanged(object sender, EventArgs e)
        {
            this.UpdateWordsStatus();
        }

        void TextBlock_MouseMove(object sender, MouseEventArgs e)
        {
            this.isMouseCaptured = false;
        }

        void TextBlock_MouseClick(object sender, MouseEventArgs e)
        {
            this.ToggleViewMode();
        }

        void txtFilter_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.KeyData == Keys.Return)
            {
                // Enter reuses the search button's handler, which applies the same three-character
                // minimum.
                btnFilterSearch_Click(null, null);
            }
        }

        void btnFilterClear_Click(object sender, EventArgs e)
        {
            // An empty filter needs no refresh.
            if (this.txtFilter.Text.IsEmpty())
                return;

            this.txtFilter.Text = "";
            // The box is unlocked here because a successful search made it read-only.
            this.txtFilter.ReadOnly = false;
            this.UpdateWordsStatus();
        }

        void btnFilterSearch_Click(object sender, EventArgs e)
        {
            // Filters shorter than three characters are ignored. A filter that is accepted is then
            // locked until it is cleared.
            if (this.txtFilter.Text.Length < 3)
                return;

            this.txtFilter.ReadOnly = true;
            this.UpdateWordsStatus();
        }

        void btnAlphaInc_Click(object sender, EventArgs e)
        {
            this.SettingTransparency(0.1);
        }

        void btnAlphaDec_Click(object sender, EventArgs e)
        {
            this.SettingTransparency(-0.1);
        }

        void btnFontInc_Click(object sender, EventArgs e)
        {
            this.SettingFontSize(2);
        }

        void btnFontDec_Click(object sender, EventArgs e)
        {
            this.SettingFontSize(-2);
        }

        void btnIntervalInc_Click(object sender, EventArgs e)
        {
            // The carousel is stopped so the timer interval is changed while idle. StartCarusel
            // then shows the next word at once and restarts both timers on the new interval.
            StopCarusel();
            this.SettingNextWordInterval(5);
            StartCarusel();
        }

        void btnIntervalDec_Click(object sender, EventArgs e)
        {
            StopCarusel();
            this.SettingNextWordInterval(-5);
            StartCarusel();
        }

        void sbtnOrder_Click(object sender, EventArgs e)
        {
            StopCarusel();
            // Flips the stored integer between 0 and 1, for example 0 becomes 1. The menu checks
            // are then set to match before the new order is applied.
            int val = 1 - Properties.Settings.Default.ShowOrder;
            smiOrderRnd.Checked = val == (int)ShowOrder.Random;
            smiOrderSeq.Checked = !smiOrderRnd.Checked;
            this.SettingShowOrder((ShowOrder)val);
            StartCarusel();
        }

        void smiOrderSeq_Click(object sender, EventArgs e)
        {
            smiOrderRnd.Checked = false;
            smiOrderSeq.Checked = true;
            StopCarusel();
            this.SettingShowOrder(ShowOrder.Sequentially);
            StartCarusel();
        }

        void smiOrderRnd_Click(object sender, EventArgs e)
        {
            smiOrderSeq.Checked = false;
            smiOrderRnd.Checked = true;
            StopCarusel();
            this.SettingShowOrder(ShowOrder.Random);
            StartCarusel();
        }

        //setting properties
        void SettingNextWordInterval(int val)
        {
            int cur = Properties.Settings.Default.NextWordInterval;
            int newVal = cur + val;

            // Out-of-range results are dropped without change. For example, from 10, +5 gives 15,
            // which is accepted, while from 30, +5 gives 35, which is ignored.
            if (newVal < 5 || newVal > 30)
                return;

            this.txtInterval.Text = newVal.ToString();

            Properties.Settings.Default.NextWordInterval = newVal;
            // For 15 seconds, the word timer interval is 15000 ms and the bar maximum is 28. The
            // 500 ms progress ticks reach 28 after 14 s, before the word timer fires and
            // ShowNextMessage resets the bar to 0.
            this.timerMsgDisplay.Interval = newVal * 1000;
            this.prgInterval.Maximum  = newVal * 2 - 2;
        }

        void SettingShowOrder(ShowOrder val)
        {
            string strImg = (val == ShowOrder.Random) ? "order_rnd.png" : "order_seq.png";
            var oldImage = this.sbtnOrder.Image;
            this.sbtnOrder.Image = new Bitmap(ResUtils.GetStreamSafe(strImg, typeof(App)));
            // The picture it replaces is no longer drawn.
            oldImage?.Dispose();

            Properties.Settings.Default.ShowOrder = (int)val;
            // The selection in the dictionaries is reset whenever the order changes.
            this.dictionaries.ResetSelected();
        }

        /// <summary>
        /// Puts the opened file first, drops duplicates and keeps at most 5 names, so reopening a
        /// listed file moves it to the front.
        /// </summary>
        void SettingsRecentDicts(string filename)
        {
            var recents = Properties.Settings.Default.RecentDicts.Split3(",");
            string newRecents = Enumerable.Repeat(filename, 1).Concat(recents).Distinct().Take(5).ToStringDelimited(",");
            
            Properties.Settings.Default.RecentDicts = newRecents;
            App.FrmMain.TrayMenu.PopulateRecentDictsMenu();
        }
        
        void SettingTransparency(double val)
        {
            double opacity = Wortschatz.Properties.Settings.Default.Transparency;
            double newOpa = opacity + val;

            // Opacity steps by 0.1 and stays within 0.2 to 1; a step that would leave that range
            // is ignored.
            if (newOpa < 0.2 || newOpa > 1)
                return;

            this.Opacity = newOpa;
            Wortschatz.Properties.Settings.Default.Transparency = newOpa;
        }

        void SettingFontSize(int val)
        {
            int fSize = Properties.Settings.Default.FontSize;
            int newSize = fSize + val;

            // Font size steps by 2 and stays within 14 to 40. For example, 40 + 2 is rejected.
            if (newSize < 14 || newSize > 40)
                return;

            this.CtlMsg.SetFontSize(newSize);
            Properties.Settings.Default.FontSize = newSize;
        }

        /// <summary>
        /// Builds the toolbars, status bar and message panels. CtlMsg and CtlLoader are added first
        /// so that, under WinForms docking order, their Fill docking takes only the space left by
        /// the docked bars. The two filter-field items are added in the order that
        /// UpdateWordsStatus casts to SearchFields. The interval text box is read-only and changes
        /// only through the interval buttons.
        /// </summary>
        void InitializeComponent()
        {
            this.tbarTop = new ToolStrip();
            this.tbarBottom = new ToolStrip();
            this.sbarBottom = new StatusStrip();
            this.btnFontDec = new System.Windows.Forms.ToolStripButton();
            this.btnFontInc = new System.Windows.Forms.ToolStripButton();
            this.btnAlphaDec = new System.Windows.Forms.ToolStripButton();
            this.btnAlphaInc = new System.Windows.Forms.ToolStripButton();
            this.btnFilterClear = new System.Windows.Forms.ToolStripButton();
            this.btnFilterSearch = new System.Windows.Forms.ToolStripButton();
            this.btnIntervalInc = new System.Windows.Forms.ToolStripButton();
            this.btnIntervalDec = new System.Windows.Forms.ToolStripButton();
            this.cmbCategories = new System.Windows.Forms.ToolStripComboBox();
            this.cmbFilterFields = new System.Windows.Forms.ToolStripComboBox();
            this.txtFilter = new System.Windows.Forms.ToolStripTextBox();
            this.txtInterval = new System.Windows.Forms.ToolStripTextBox();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.prgInterval = new System.Windows.Forms.ToolStripProgressBar();
            this.sbtnOrder = new System.Windows.Forms.ToolStripSplitButton();
            smiOrderSeq = new System.Windows.Forms.ToolStripMenuItem();
            smiOrderRnd = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();

            this.CtlMsg = new ControlCard();
            this.CtlLoader = new ControlLoader();
            
            this.SuspendLayout();
            //this 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new Size(450, 100);
            this.ShowInTaskbar = false;
            this.TopMost = true;

            this.ShowIcon = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            this.Load += new EventHandler(this.OnLoad);
            this.VisibleChanged += new EventHandler(this.OnVisibleChanged);
            this.FormClosing += new FormClosingEventHandler(OnFormClosing);

            //tbarTop
            this.btnFontDec.Alignment = ToolStripItemAlignment.Right;
            this.btnFontDec.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnFontDec.Image = new Bitmap(ResUtils.GetStreamSafe("font_dec.png", typeof(App)));
            this.btnFontDec.ImageTransparentColor = Color.Magenta;
            this.btnFontDec.Size = new Size(23, 20);
            this.btnFontDec.ToolTipText = App.ResMan.GetString("TooltipFontDec");
            this.btnFontDec.Click += new EventHandler(this.btnFontDec_Click);
            
            this.btnFontInc.Alignment = ToolStripItemAlignment.Right;
            this.btnFontInc.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnFontInc.Image = new Bitmap(ResUtils.GetStreamSafe("font_inc.png", typeof(App)));
            this.btnFontInc.ImageTransparentColor = Color.Magenta;
            this.btnFontInc.Size = new Size(23, 20);
            this.btnFontInc.ToolTipText = App.ResMan.GetString("TooltipFontInc");
            this.btnFontInc.Click += new EventHandler(this.btnFontInc_Click);
            
            this.btnAlphaInc.Alignment = ToolStripItemAlignment.Right;
            this.btnAlphaInc.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnAlphaInc.Image = new Bitmap(ResUtils.GetStreamSafe("opacity_inc.png", typeof(App)));
            this.btnAlphaInc.ImageTransparentColor = Color.Magenta;
            this.btnAlphaInc.Size = new Size(23, 20);
            this.btnAlphaInc.ToolTipText = App.ResMan.GetString("TooltipAlphaDec");
            this.btnAlphaInc.Click += new EventHandler(this.btnAlphaInc_Click);
            
            this.btnAlphaDec.Alignment = ToolStripItemAlignment.Right;
            this.btnAlphaDec.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnAlphaDec.Image = new Bitmap(ResUtils.GetStreamSafe("opacity_dec.png", typeof(App)));
            this.btnAlphaDec.ImageTransparentColor = Color.Magenta;
            this.btnAlphaDec.Size = new Size(23, 20);
            this.btnAlphaDec.ToolTipText = App.ResMan.GetString("TooltipAlphaInc");
            this.btnAlphaDec.Click += new EventHandler(this.btnAlphaDec_Click);
            
            this.cmbCategories.AutoSize = false;
            this.cmbCategories.AutoToolTip = true;
            this.cmbCategories.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbCategories.FlatStyle = FlatStyle.Standard;
            this.cmbCategories.Size = new Size(190, 20);
            this.cmbCategories.ToolTipText = App.ResMan.GetString("TooltipCatList");
            this.cmbCategories.SelectedIndexChanged += new EventHandler(this.cmbCategories_SelectionChanged);

            //tbarBottom
            this.btnFilterClear.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnFilterClear.Image = new Bitmap(ResUtils.GetStreamSafe("clear.png", typeof(App)));
            this.btnFilterClear.ImageTransparentColor = Color.Magenta;
            this.btnFilterClear.Size = new Size(23, 20);
            this.btnFilterClear.ToolTipText = App.ResMan.GetString("TooltipResetFilter");
            this.btnFilterClear.Click += new EventHandler(this.btnFilterClear_Click);
            
            this.btnFilterSearch.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnFilterSearch.Image = new Bitmap(ResUtils.GetStreamSafe("search.png", typeof(App)));
            this.btnFilterSearch.ImageTransparentColor = Color.Magenta;
            this.btnFilterSearch.Size = new Size(23, 20);
            this.btnFilterSearch.ToolTipText = App.ResMan.GetString("TooltipFilterApply");
            this.btnFilterSearch.Click += new EventHandler(this.btnFilterSearch_Click);
           
            this.btnIntervalInc.Alignment = ToolStripItemAlignment.Right;
            this.btnIntervalInc.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnIntervalInc.Image = new Bitmap(ResUtils.GetStreamSafe("right.png", typeof(App)));
            this.btnIntervalInc.ImageTransparentColor = Color.Magenta;
            this.btnIntervalInc.Size = new Size(23, 20);
            this.btnIntervalInc.ToolTipText = App.ResMan.GetString("TooltipIntervalInc");
            this.btnIntervalInc.Click += new EventHandler(this.btnIntervalInc_Click);
            
            this.btnIntervalDec.Alignment = ToolStripItemAlignment.Right;
            this.btnIntervalDec.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnIntervalDec.Image = new Bitmap(ResUtils.GetStreamSafe("left.png", typeof(App)));
            this.btnIntervalDec.ImageTransparentColor = Color.Magenta;
            this.btnIntervalDec.Size = new Size(23, 20);
            this.btnIntervalDec.ToolTipText = App.ResMan.GetString("TooltipIntervalDec");
            this.btnIntervalDec.Click += new EventHandler(this.btnIntervalDec_Click);

            this.cmbFilterFields.AutoSize = false;
            this.cmbFilterFields.AutoToolTip = true;
            this.cmbFilterFields.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbFilterFields.FlatStyle = FlatStyle.Standard;
            this.cmbFilterFields.Size = new Size(84, 20);
            this.cmbFilterFields.ToolTipText = App.ResMan.GetString("TooltipSearchFields");
            this.cmbFilterFields.Items.AddRange(new object[] {
            App.ResMan.GetString("FieldsListItem1"),
            App.ResMan.GetString("FieldsListItem2")});

            this.tbarTop.SuspendLayout();
            this.tbarTop.AllowMerge = false;
            this.tbarTop.AutoSize = true;
            this.tbarTop.CanOverflow = false;
            this.tbarTop.Visible = false;
            this.tbarTop.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tbarTop.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.tbarTop.Size = new Size(509, 22);
            this.tbarTop.Padding = new System.Windows.Forms.Padding(3);
            this.tbarTop.Stretch = true;
            this.tbarTop.TabIndex = 0;
            this.tbarTop.Items.AddRange(new ToolStripItem[] {
                                        this.cmbCategories, this.btnAlphaInc,
                                        this.btnAlphaDec, this.btnFontDec, this.btnFontInc });
            this.tbarTop.ResumeLayout(false);
            this.tbarTop.PerformLayout();                                  

            this.tbarBottom.SuspendLayout();
            this.tbarBottom.AllowMerge = false;
            this.tbarBottom.AutoSize = true;
            this.tbarBottom.CanOverflow = false;
            this.tbarBottom.Visible = false;
            this.tbarBottom.Dock = DockStyle.Bottom;
            this.tbarBottom.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tbarBottom.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.tbarBottom.Size = new Size(509, 22);
            this.tbarBottom.Padding = new System.Windows.Forms.Padding(3);
            this.tbarBottom.Stretch = true;
            this.tbarBottom.Items.AddRange(new ToolStripItem[] {
                                        this.cmbFilterFields, this.btnFilterClear,
                                        this.txtFilter, this.btnFilterSearch,
                                        this.btnIntervalInc, this.txtInterval, this.btnIntervalDec,
                                        toolStripSeparator1, this.sbtnOrder});
            this.tbarBottom.ResumeLayout(false);
            this.tbarBottom.PerformLayout();
            
            //sbarBottom
            this.sbarBottom.SuspendLayout();
            this.sbarBottom.AllowMerge = false;
            this.sbarBottom.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.sbarBottom.Size = new Size(509, 22);
            this.sbarBottom.Visible = true;
            this.sbarBottom.SizingGrip = false;
            this.sbarBottom.Items.AddRange(new ToolStripItem[] {
                                        this.lblStatus, prgInterval});
            this.sbarBottom.ResumeLayout(false);
            this.sbarBottom.PerformLayout();
            //---------------------------------------

            this.txtInterval.AutoSize = false;
            this.txtInterval.ReadOnly = true;
            this.txtInterval.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtInterval.Alignment = ToolStripItemAlignment.Right;
            this.txtInterval.BorderStyle = BorderStyle.FixedSingle;
            this.txtInterval.MaxLength = 2;
            this.txtInterval.Size = new Size(20, 20);
            // Mono 6.8 sizes the inner TextBox to its text, ignoring AutoSize = false and Size.
            this.txtInterval.Control.MinimumSize = new Size(20, 0);
            this.txtInterval.ToolTipText = App.ResMan.GetString("TooltipInterval");

            this.txtFilter.AutoSize = false;
            this.txtFilter.BorderStyle = BorderStyle.FixedSingle;
            this.txtFilter.MaxLength = 10;
            this.txtFilter.Size = new Size(86, 20);
            // Mono 6.8 sizes the inner TextBox to its text, ignoring AutoSize = false and Size.
            this.txtFilter.Control.MinimumSize = new Size(86, 0);
            this.txtFilter.ToolTipText = App.ResMan.GetString("TooltipFilter");
            this.txtFilter.KeyUp += new KeyEventHandler(this.txtFilter_KeyUp);

            this.lblStatus.Size = new Size(118, 17);
            this.lblStatus.Spring = true;

            this.prgInterval.Alignment = ToolStripItemAlignment.Right;
            this.prgInterval.Size = new System.Drawing.Size(100, 16);
            this.prgInterval.Style = System.Windows.Forms.ProgressBarStyle.Continuous;

            this.sbtnOrder.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.sbtnOrder.Alignment = ToolStripItemAlignment.Right;
            this.sbtnOrder.ImageTransparentColor = Color.Magenta;
            this.sbtnOrder.Size = new Size(32, 20);
            this.sbtnOrder.ToolTipText = App.ResMan.GetString("TooltipOrderList");
            this.sbtnOrder.DropDownItems.AddRange(new ToolStripItem[] {
            this.smiOrderRnd,
            this.smiOrderSeq});
            this.sbtnOrder.ButtonClick += new EventHandler(this.sbtnOrder_Click);

            this.smiOrderSeq.Size = new Size(180, 22);
            this.smiOrderSeq.Text = App.ResMan.GetString("OrderListItem2");
            this.smiOrderSeq.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.smiOrderSeq.Click += new EventHandler(this.smiOrderSeq_Click);
            
            this.smiOrderRnd.Size = new Size(180, 22);
            this.smiOrderRnd.Text = App.ResMan.GetString("OrderListItem1");
            this.smiOrderRnd.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.smiOrderRnd.Click += new EventHandler(this.smiOrderRnd_Click);
           
            this.toolStripSeparator1.Size = new Size(6, 23);
            this.toolStripSeparator1.Alignment = ToolStripItemAlignment.Right;
            
            //CtlMsg
            this.CtlMsg.Dock = DockStyle.Fill;

            //CtlLoader
            this.CtlLoader.Dock = DockStyle.Fill;
            this.CtlLoader.Padding = new System.Windows.Forms.Padding(40);
            this.CtlLoader.Visible = false;

            //form
            this.Controls.AddRange(new Control[] { this.CtlMsg, this.CtlLoader, this.tbarTop, this.tbarBottom, this.sbarBottom });
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        //timer to rotate messages
        Timer timerMsgDisplay;
        /// <summary>
        /// Ticks every 500 ms to advance the progress bar. Its maximum is derived from the word
        /// interval in SettingNextWordInterval.
        /// </summary>
        Timer timerPrgInterval;

        void InitCarusel()
        {
            this.timerMsgDisplay = new Timer();
            // Each word tick goes through StartCarusel, which stops both timers, shows the next
            // word and restarts them, so the bar and the word stay in step.
            this.timerMsgDisplay.Tick += (e, f) => this.StartCarusel();
            
            this.timerPrgInterval = new Timer();
            this.timerPrgInterval.Interval = 500; //to progress bar survive accuracy of timerMsgDisplay
            this.timerPrgInterval.Tick += (e, f) => SafeInvoker.InvokeSafe(() => this.prgInterval.Value++);
        }

        public void StopCarusel()
        {
            // The null checks allow this to be called from Dispose or OnFormClosing whatever state
            // the timers are in.
            if (this.timerMsgDisplay != null)
                this.timerMsgDisplay.Stop();
            if (this.timerPrgInterval != null)
                this.timerPrgInterval.Stop();
        }

        void StartCarusel()
        {
            this.StopCarusel();
            this.ShowNextMessage();
            // The timers run only while a message is on screen.
            if (this.CtlMsg.CurrentMessage != null) //always one word as a minimum
            {
                this.timerPrgInterval.Start();
                this.timerMsgDisplay.Start();
            }
        }

        //window size and position
        void SettingSizeAndPosition()
        {
            System.Windows.Rect rect = GetPosition();
            // The stored value is read back by StringToRect, which splits it on commas into left,
            // top, width and height.
            Properties.Settings.Default.WinSizeAndPosition 
                            = "{0},{0},{0},{0}".FormatF((int)rect.Left, (int)rect.Top, (int)rect.Width, (int)rect.Height);
        }

        void SetupSizeAndPosition()
        {
            System.Windows.Rect? rect = StringToRect(Properties.Settings.Default.WinSizeAndPosition);

            // With no saved bounds, a default height of 170 is applied and the window is placed in
            // the primary screen's corner. Those bounds are then read back and applied.
            if (rect == null)
            {
                this.Height = 170;
                this.SetDefaultPosition();
                rect = GetPosition();
            }

            this.Left = (int)rect.Value.Left;
            this.Top = (int)rect.Value.Top;
            this.Width = (int)rect.Value.Width;
            this.Height = (int)rect.Value.Height;

            // Saved bounds from a screen that is no longer present are replaced by the default
            // corner position.
            this.CheckPosition();
        }

        void CheckPosition()
        {
            System.Windows.Rect rcCurrent = this.GetPosition();
            // Working areas are converted to device-independent units before the intersection test
            // against the window's bounds.
            bool bPresent = Screen.AllScreens.Any(scr => ConvertToWpf(scr.WorkingArea).IntersectsWith(rcCurrent));
            if (bPresent == false)
                this.SetDefaultPosition();
        }

        void SetDefaultPosition()
        {
            System.Windows.Rect scrPlace = ConvertToWpf(Screen.PrimaryScreen.WorkingArea);
            // Places the window 10 units from the right and 20 units from the bottom of the
            // primary screen's working area.
            this.Left = (int)scrPlace.Right - this.Width - 10;
            this.Top = (int)scrPlace.Bottom - this.Height - 20;
        }

        System.Windows.Rect GetPosition()
        {
            return new System.Windows.Rect(this.Left, this.Top, this.Width, this.Height);
        }

        System.Windows.Rect? StringToRect(string str)
        {
            System.Windows.Rect? rect = null;

            // An empty setting yields null, which makes SetupSizeAndPosition fall back to the
            // default position. A non-empty value is expected to have four comma-separated parts.
            if (str.IsEmpty() == false)
            {
                string[] vals = str.Split2(',');
                var x = vals[0].ToInt(0);
                var y = vals[1].ToInt(0);
                var width = vals[2].ToInt(0);
                var height = vals[3].ToInt(0);
                rect = new System.Windows.Rect(x, y, width, height);
            }

            return rect;
        }

        //(WPF uses Device-Independent Pixels for its coordinate system
        //winform uses Pixels as coordinate system) 
        //System.Windows.Forms.Screen and System.Drawing uses pixels
        System.Windows.Rect ConvertToWpf(System.Drawing.Rectangle rectangle)
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                float dpiScaleX = graphics.DpiX / dpi_To_Wpf;
                float dpiScaleY = graphics.DpiY / dpi_To_Wpf;

                // Every edge is divided by the same DPI scale. For example, at 144 DPI a
                // 1920-pixel-wide area becomes 1280 units wide.
                return new System.Windows.Rect(rectangle.Left / dpiScaleX, rectangle.Top / dpiScaleY, rectangle.Width / dpiScaleX, rectangle.Height / dpiScaleY);
            }
        }

        void ShowNextMessage()
        {
            //choose next word from base
            WordData word = (Properties.Settings.Default.ShowOrder == (int)ShowOrder.Random) 
                ? dictionaries.GetRandomSelectedWord(CtlMsg.CurrentMessage) 
                : dictionaries.GetSeqSelectedWord();
            this.CtlMsg.ClearMessage();
            // The progress bar restarts from zero with each new word.
            this.prgInterval.Value = 0;

            if (word != null)
            {
                this.CtlMsg.ShowMessage(word);
            }
            else
            {
                // When no word is returned, a warning card appears in its place.
                this.ShowSystemMessage(App.ResMan.GetString("WordsNotFound"), SystemMsgType.Warning);
            }
        }

        void ShowSystemMessage(string message = null, SystemMsgType msgType = SystemMsgType.Info, string description = null)
        {
            // The progress bar is hidden for system cards. UpdateWordsStatus shows it again when
            // more than one word is selected.
            this.prgInterval.Visible = false;
            this.CtlMsg.ClearMessage();

            // Info messages keep an empty transcription. Errors and warnings use the corresponding
            // resource heading in the transcription line.
            string trans = String.Empty;
            switch(msgType)
            {
                case SystemMsgType.Error:   trans = App.ResMan.GetString("ErrorMessage"); break;
                case SystemMsgType.Warning: trans = App.ResMan.GetString("InfoMessage"); break;
            }

            // An empty message only clears the card. Otherwise it is shown as a word marked
            // IsSystem, with the description, such as a file name, in the translation line.
            if (message.IsEmpty() == false)
            {
                WordData word = new WordData()
                {
                    Text = message,
                    Transcription = trans,
                    TextTranslation = description,
                    IsSystem = true
                };
                this.CtlMsg.ShowMessage(word);
            }
        }
    }
}
