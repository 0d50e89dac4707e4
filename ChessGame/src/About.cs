/*
 * A fixed-size dialog that shows the program's title and its assembly version; its OK button, also
 * reached with Enter, closes it with DialogResult.OK.
 */
namespace ChessGame
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// The program's title and version.
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label TitleLabel;
		private System.Windows.Forms.Label VersionLabel;
		private System.Windows.Forms.Button OkButton;

		public About()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.TitleLabel = new System.Windows.Forms.Label();
			this.VersionLabel = new System.Windows.Forms.Label();
			this.OkButton = new System.Windows.Forms.Button();
			// 
			// TitleLabel
			// 
			this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
			this.TitleLabel.Location = new System.Drawing.Point(8, 16);
			this.TitleLabel.Size = new System.Drawing.Size(224, 24);
			this.TitleLabel.Text = "Pocket Chess";
			this.TitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// VersionLabel
			// 
			this.VersionLabel.Location = new System.Drawing.Point(8, 48);
			this.VersionLabel.Size = new System.Drawing.Size(224, 20);
			this.VersionLabel.Text = "Version " + typeof(About).Assembly.GetName().Version;
			this.VersionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// OkButton
			// 
			this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkButton.Location = new System.Drawing.Point(82, 80);
			this.OkButton.Size = new System.Drawing.Size(76, 24);
			this.OkButton.Text = "OK";
			// 
			// About
			// 
			this.AcceptButton = this.OkButton;
			this.ClientSize = new System.Drawing.Size(240, 116);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.VersionLabel);
			this.Controls.Add(this.TitleLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
		}
	}
}
