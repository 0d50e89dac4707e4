/*
 * A borderless form that shows the title over its whole area. The timer, started on Load, closes
 * it after 2000 ms, and a click on the form or on its label closes it at once.
 */
namespace ChessGame
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Shown while the game starts; it closes by itself after two seconds or at a tap.
	/// </summary>
	public class Splash : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label TitleLabel;
		private System.Windows.Forms.Timer CloseTimer;

		public Splash()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.TitleLabel = new System.Windows.Forms.Label();
			this.CloseTimer = new System.Windows.Forms.Timer();
			// 
			// TitleLabel
			// 
			this.TitleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Bold);
			this.TitleLabel.Text = "Pocket Chess";
			this.TitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.TitleLabel.Click += new System.EventHandler(this.Splash_Click);
			// 
			// CloseTimer
			// 
			this.CloseTimer.Interval = 2000;
			this.CloseTimer.Tick += new System.EventHandler(this.CloseTimer_Tick);
			// 
			// Splash
			// 
			this.ClientSize = new System.Drawing.Size(240, 270);
			this.Controls.Add(this.TitleLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Chess";
			this.Click += new System.EventHandler(this.Splash_Click);
			this.Load += new System.EventHandler(this.Splash_Load);
		}

		private void Splash_Load(object sender, System.EventArgs e)
		{
			CloseTimer.Enabled = true;
		}

		private void CloseTimer_Tick(object sender, System.EventArgs e)
		{
			// The timer is disabled first so that no further tick arrives while the form closes.
			CloseTimer.Enabled = false;
			Close();
		}

		private void Splash_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
