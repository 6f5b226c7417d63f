/*
 * Shows the DictInfo fields reached through App.FrmMain.FrmCard as read-only, scrolling text in a
 * fixed-size dialog. The constructor builds the controls and wires the Load handler, which
 * assembles all the text and assigns it once. Lines are grouped into blocks, and a blank line
 * follows a block only if at least one of its entries was written.
 */
using System;
using System.Windows.Forms;
using ZalsaTro.Strings;

namespace Wortschatz
{
	class FormDict : Form
	{
		TextBox txtBlock;

		public FormDict()
		{
			InitializeComponent();
		}


		/// <summary>
		/// Builds the text from empty in a fixed order: title, languages, author details,
		/// categories, description, path. Fields that are null, or empty where IsEmpty is used, are
		/// skipped.
		/// </summary>
		void OnLoad(object sender, EventArgs e)
		{
			string text = "";
			var info = App.FrmMain.FrmCard.DictInfo;

			if(info.Title != null)
				text += "{0}\r\n\r\n".FormatF(info.Title);
			// For example, if only LangTarget is set, one line is written and then one blank line.
			bool blockLang = false;
			if(!info.LangSource.IsEmpty())
			{
				text += "{0}: {0}\r\n".FormatF(App.ResMan.GetString("DictLangSource"), info.LangSource);
				blockLang = true;
			}
			if(!info.LangTarget.IsEmpty())
			{
				text += "{0}: {0}\r\n".FormatF(App.ResMan.GetString("DictLangTarget"), info.LangTarget);
				blockLang = true;
			}
			if(blockLang)
				text += "\r\n";

			bool blockAuthor = false;
			if(!info.Author.IsEmpty())
			{
				text += "{0}: {0}\r\n".FormatF(App.ResMan.GetString("DictAuthor"), info.Author);
				blockAuthor = true;
			}
			if(!info.Version.IsEmpty())
			{
				text += "{0}: {0}\r\n".FormatF(App.ResMan.GetString("DictVersion"), info.Version);
				blockAuthor = true;
			}
			if(!info.Updated.IsEmpty())
			{
				text += "{0}: {0}\r\n".FormatF(App.ResMan.GetString("DictUpdated"), info.Updated);
				blockAuthor = true;
			}
			// WordsCount, Categories, Title and Path are tested only for null, not for emptiness.
			if(info.WordsCount != null)
			{
				text += "{0}: {0}\r\n".FormatF(App.ResMan.GetString("DictWordsCount"), info.WordsCount);
				blockAuthor = true;
			}
			if(!info.License.IsEmpty())
			{
				text += "{0}: {0}\r\n".FormatF(App.ResMan.GetString("DictLicense"), info.License);
				blockAuthor = true;
			}
			if(blockAuthor)
				text += "\r\n";

			bool blockDescr = false;
			if(info.Categories != null)
			{
				text += "{0}:\r\n{0}\r\n".FormatF(App.ResMan.GetString("DictCategories"), info.Categories);
				blockDescr = true;
			}
			if(blockDescr)
				text += "\r\n";

			if(!info.Description.IsEmpty())
			{
				text += "{0}:\r\n{0}\r\n".FormatF(App.ResMan.GetString("DictDescription"), info.Description);
			}

			// Description gets no trailing blank line, so the path line writes its own leading
			// one.
			if(info.Path != null)
			{
				text += "\r\n{0}\r\n".FormatF(info.Path);
			}
			
			txtBlock.Text = text;
		}


		/// <summary>
		/// Layout stays suspended until the docked, multiline text box has been added; the Shown
		/// handler then sets its selection length to zero.
		/// </summary>
		void InitializeComponent()
		{
			txtBlock = new TextBox();
			SuspendLayout();

			// FormDict
			Text = App.ResMan.GetString("WindowAboutDict");
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(385, 360);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ShowIcon = false;
			MaximizeBox = false;
			MinimizeBox = false;

			Load += new EventHandler(OnLoad);
			Shown += (sender, e) => txtBlock.SelectionLength = 0;

			// txtBlock
			txtBlock.Dock = DockStyle.Fill;
			txtBlock.ReadOnly = true;
			txtBlock.ScrollBars = ScrollBars.Vertical;
			txtBlock.WordWrap = true;
			txtBlock.Multiline = true;
			txtBlock.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			Controls.Add(txtBlock);

			ResumeLayout(false);
			PerformLayout();
		}
	}
}
