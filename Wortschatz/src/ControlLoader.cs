/*
 * Panel filled entirely by a marquee progress bar, which shows ongoing work with no measurable
 * progress.
 */
using System.Windows.Forms;

namespace Wortschatz
{
    class ControlLoader : Panel
    {
        public ProgressBar PrgLoading;

        public ControlLoader()
        {
            InitializeComponent();
        }

        void InitializeComponent()
        {
            PrgLoading = new ProgressBar();

            SuspendLayout();
            // 
            // prgLoading
            // 
            PrgLoading.Dock = DockStyle.Fill;
            PrgLoading.Style = ProgressBarStyle.Marquee;
            // 
            // ControlLoader
            //
            Controls.AddRange( new Control[] { PrgLoading } );

            ResumeLayout( false );
            PerformLayout();
        }
    }
}
