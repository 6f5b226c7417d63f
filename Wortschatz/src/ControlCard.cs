/*
 * Displays one word entry as two stacked labels in a horizontally split container: the word with
 * its info and transcription on top, and the translation and comment below. ShowMessage stores the
 * entry, builds both texts through CreateTextBlocks and collapses the lower panel when its text is
 * empty. InitSplitter needs the card's final height, because it centres the splitter from Height
 * and only then starts saving the user's moves to application settings.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Media;
using ZalsaTro.Strings;
using Color=System.Drawing.Color;

namespace Wortschatz
{
    class ControlCard : Panel
    {
        /// <summary>
        /// Entry last passed to ShowMessage; it is null before the first call and after
        /// ClearMessage.
        /// </summary>
        WordData wordData;
        SplitContainer splitContainer;

        public Label BlockTop;

        public Label BlockBottom;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ControlCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Текущее сообщение
        /// </summary>
        public WordData CurrentMessage
        {
            get { return wordData; }
        }

        /// <summary>
        /// Устанавливает текст сообщения
        /// </summary>
        /// <param name="msg"></param>
        public void ShowMessage( WordData msg )
        {
            // msg must not be null, because CreateTextBlocks reads its fields directly.
            this.wordData = msg;

            // установка текста
            string[] texts = CreateTextBlocks( msg );

            this.BlockTop.Text = texts[ 0 ];
            this.BlockBottom.Text = texts[ 1 ];

            // An entry with neither translation nor comment gives an empty bottom text, so the top
            // label takes the whole card.
            this.splitContainer.Panel2Collapsed = this.BlockBottom.Text.IsEmpty();

            // Moves focus from the split container back to the card itself.
            if( this.splitContainer.Focused ) this.Focus();

        }

        /// <summary>
        /// Очищает текущее сообщение
        /// </summary>
        public void ClearMessage()
        {
            // Panel2Collapsed is left as the last ShowMessage set it, so an emptied card keeps its
            // previous layout.
            this.wordData = null;

            this.BlockTop.Text = "";
            this.BlockBottom.Text = "";
        } // ClearMessage



        /// <summary>
        /// Позиционирует разделитель и назначает реакцию на его перемещение
        /// </summary>
        public void InitSplitter()
        {
            // Example: a card 127 pixels high puts the splitter at 63, so both halves are nearly
            // equal.
            splitContainer.SplitterDistance = Height / 2; // в центре

            splitContainer.SplitterMoved += OnSplitterMoved;
        } // InitSplitter


        /// <summary>
        /// Устанавливает размер шрифта блоков
        /// </summary>
        /// <param name="val"></param>
        public void SetFontSize( int val )
        {
            // Both labels share this one Font instance, so they always show the same size; val is
            // in points.
            Font ft = new Font( "Microsoft Sans Serif", val, FontStyle.Bold );

            BlockTop.Font = ft;
            BlockBottom.Font = ft;
        } // SetFontSize


        /// <summary>
        /// Разделитель перемещен пользователем
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnSplitterMoved( object sender, SplitterEventArgs e )
        {
            // The container is split horizontally, so SplitY is the splitter's vertical position
            // that gets stored.
            Wortschatz.Properties.Settings.Default.SplitterDistance = e.SplitY;

            Focus();
        } // OnSplitterMoved

        /// <summary>
        /// Готовит текст для отображения
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        string[] CreateTextBlocks( WordData data )
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append( data.Text );
            // Example: Text "Haus" with Info "n" and Transcription "haʊs" gives "Haus [n]"
            // followed by "(haʊs)" on a second line.
            if( !data.Info.IsEmpty() ) sb.Append( " [{0}]".FormatF( data.Info ) );

            if( !data.Transcription.IsEmpty() ) sb.Append( "\r\n({0})".FormatF( data.Transcription ) );

            // => 2nd block
            System.Text.StringBuilder sb2 = new System.Text.StringBuilder();

            if( !data.TextTranslation.IsEmpty() )
            {
                // A line break is added only when a comment follows, so a lone translation has no
                // trailing newline.
                if( !data.Comment.IsEmpty() )
                    sb2.AppendLine( data.TextTranslation );
                else
                    sb2.Append( data.TextTranslation );
            }

            // Example: translation "дом" with comment "c" gives "дом", a line break, then "(c)"; a
            // comment without a translation gives just "(c)".
            if( !data.Comment.IsEmpty() ) sb2.Append( "({0})".FormatF( data.Comment ) );

            return new[] { sb.ToString(), sb2.ToString() };
        } // CreateTextBlocks

        #region //----------------- деклерация GUI -------------

        /// <summary>
        /// Each label fills its own panel of the splitter, Panel1 on top and Panel2 below;
        /// AutoEllipsis cuts off text that doesn't fit. The fixed sizes are only starting values,
        /// because docking overrides them.
        /// </summary>
        void InitializeComponent()
        {
            splitContainer = new SplitContainer();

            BlockTop = new Label();
            BlockBottom = new Label();

            SuspendLayout();

            //
            // BlockTop
            //
            BlockTop.Dock = DockStyle.Fill;
            BlockTop.AutoEllipsis = true;
            BlockTop.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            BlockTop.Size = new System.Drawing.Size( 509, 62 );

            BlockTop.BackColor = Color.FromArgb( 253, 246, 227 ); // #fdf6e3 -> base3
            BlockTop.ForeColor = Color.FromArgb( 38, 139, 210 ); // #268bd2 -> blue

            //
            // BlockBottom
            //
            BlockBottom.Dock = DockStyle.Fill;
            BlockBottom.AutoEllipsis = true;
            BlockBottom.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            BlockBottom.Size = new System.Drawing.Size( 509, 62 );

            BlockBottom.BackColor = Color.FromArgb( 238, 232, 213 ); // #eee8d5 -> base2
            BlockBottom.ForeColor = Color.FromArgb( 7, 54, 66 ); // #073642 -> base02

            //
            // splitContainer
            //
            splitContainer.BeginInit();

            splitContainer.Dock = DockStyle.Fill;
            splitContainer.Orientation = Orientation.Horizontal;
            splitContainer.Size = new System.Drawing.Size( 509, 127 );

            // 
            // Panel1
            // 
            splitContainer.Panel1.SuspendLayout();

            splitContainer.Panel1.Controls.Add( BlockTop );

            splitContainer.Panel1.ResumeLayout( false );
            splitContainer.Panel1.PerformLayout();

            // 
            // Panel2
            // 
            splitContainer.Panel2.SuspendLayout();

            splitContainer.Panel2.Controls.Add( BlockBottom );

            splitContainer.Panel2.ResumeLayout( false );
            splitContainer.Panel2.PerformLayout();

            splitContainer.EndInit();

            // 
            // this
            // 
            Controls.Add( splitContainer );

            ResumeLayout( false );
            PerformLayout();
        } // InitializeComponent

        #endregion//------------- деклерация GUI -------------

    }
}
