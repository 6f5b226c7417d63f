using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ZalsaTro;
using ZalsaTro.Reflection;
using ZalsaTro.Strings;

namespace Wortschatz
{
	class FormAbout : Form
	{
		PictureBox picLogo;
		Label lblAppName, lblVersion, lblCopyright, lblLocale;
		LinkLabel lblWebsite;
		Button btnLicense, btnCredits;


		public FormAbout()
		{
			InitializeComponent();
		}


		void OnLoad(object sender, EventArgs e)
		{
			Text = "{0} {0}".FormatF(App.ResMan.GetString("WindowAboutApp"), App.AppName);
			lblVersion.Text = "{0}: {0}".FormatF(App.ResMan.GetString("DictVersion"), App.GetAppVersion());
			lblCopyright.Text = "{0}, {0}".FormatF(Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright, App.ResMan.GetString("AppAuthor"));

			// Both text files are looked up beside AppEnv.StartupPath.
			btnLicense.Click += (s, ea) => OpenExternLink(AppEnv.StartupPath.PathCombine("License.txt"));
			btnCredits.Click += (s, ea) => OpenExternLink(AppEnv.StartupPath.PathCombine("Credits.txt"));
		}

		/// <summary>
		/// Used by the file buttons and by the website label, which passes its own text, so the
		/// AppWebsite string must be something Process.Start can open.
		/// </summary>
		void OpenExternLink(string link)
		{
			// On Unix the link is wrapped in double quotes so that a path with spaces reaches
			// xdg-open as one argument.
			AsyncInvoker.InvokeAsync(() => {
				// Mono 6 no longer hands a file or a link that is not a program to the desktop.
				if (Environment.OSVersion.Platform == PlatformID.Unix)
					Process.Start("xdg-open", "\"" + link + "\"");
				else
					Process.Start(link);
			});
		}


		/// <summary>
		/// The three bottom-docked labels stack at the lower edge according to their order in the
		/// AddRange list.
		/// </summary>
		void InitializeComponent()
		{
			picLogo = new PictureBox();
			lblAppName = new Label();
			lblVersion = new Label();
			lblCopyright = new Label();
			lblLocale = new Label();
			lblWebsite = new LinkLabel();
			btnLicense = new Button();
			btnCredits = new Button();
			SuspendLayout();

			// FormAbout
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(410, 300);
			BackColor = Color.White;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ShowIcon = false;
			MaximizeBox = false;
			MinimizeBox = false;

			Load += new EventHandler(OnLoad);

			// picLogo
			(picLogo as System.ComponentModel.ISupportInitialize).BeginInit();
			picLogo.Location = new Point(5, 5);
			picLogo.TabStop = false;
			picLogo.SizeMode = PictureBoxSizeMode.AutoSize;
			picLogo.Image = new Bitmap(ResUtils.GetStreamSafe("logo_big.jpg", typeof(App)));
			(picLogo as System.ComponentModel.ISupportInitialize).EndInit();

			// lblAppName
			lblAppName.Size = new Size(140, 26);
			lblAppName.Location = new Point(260, 10);
			lblAppName.BackColor = Color.White;
			lblAppName.Font = new Font("Verdana", 14F, FontStyle.Bold);
			lblAppName.Text = App.AppName;

			// lblVersion
			lblVersion.Size = new Size(140, 20);
			lblVersion.Location = new Point(264, 35);
			lblVersion.BackColor = Color.White;
			lblVersion.Font = new Font("Verdana", 10F);

			// lblCopyright
			lblCopyright.Size = new Size(140, 40);
			lblCopyright.BackColor = Color.WhiteSmoke;
			lblCopyright.Dock = DockStyle.Bottom;
			lblCopyright.Padding = new Padding(10, 0, 0, 0);
			lblCopyright.TextAlign = ContentAlignment.MiddleLeft;
			
			// lblLocale
			lblLocale.Size = new Size(140, 30);
			lblLocale.BackColor = Color.WhiteSmoke;
			lblLocale.Dock = DockStyle.Bottom;
			lblLocale.Padding = new Padding(10, 0, 0, 0);
			lblLocale.TextAlign = ContentAlignment.TopLeft;
			lblLocale.Text = App.ResMan.GetString("AppLocaleAuthor");

			// lblWebsite
			lblWebsite.Size = new Size(140, 25);
			lblWebsite.Dock = DockStyle.Bottom;
			lblWebsite.BackColor = Color.White;
			lblWebsite.TabStop = true;
			lblWebsite.TextAlign = ContentAlignment.MiddleCenter;
			lblWebsite.Text = App.ResMan.GetString("AppWebsite");
			lblWebsite.LinkClicked += (sender, e) => OpenExternLink((sender as LinkLabel).Text);

			// btnLicense
			btnLicense.Location = new Point(310, 120);
			btnLicense.Size = new Size(79, 25);
			btnLicense.Text = App.ResMan.GetString("DictLicense");
			btnLicense.UseVisualStyleBackColor = true;

			// btnCredits
			btnCredits.Location = new Point(310, 150);
			btnCredits.Size = new Size(79, 25);
			btnCredits.Text = App.ResMan.GetString("WinAboutCredits");
			btnCredits.UseVisualStyleBackColor = true;

			// add controls
			Controls.AddRange(new Control[] { picLogo, lblAppName, lblVersion, lblCopyright, lblLocale, lblWebsite, btnLicense, btnCredits });

			ResumeLayout(false);
			PerformLayout();
		}
	}
}
