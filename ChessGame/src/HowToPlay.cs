/*
 * A fixed dialog with read-only, scrollable help on moving pieces and on each menu; OK or Enter
 * closes it with DialogResult.OK.
 */
namespace ChessGame
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// How to move the pieces, and what each menu does.
	/// </summary>
	public class HowToPlay : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox HelpText;
		private System.Windows.Forms.Button OkButton;

		public HowToPlay()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.HelpText = new System.Windows.Forms.TextBox();
			this.OkButton = new System.Windows.Forms.Button();
			// 
			// HelpText
			// 
			this.HelpText.Location = new System.Drawing.Point(4, 4);
			this.HelpText.Multiline = true;
			this.HelpText.ReadOnly = true;
			this.HelpText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.HelpText.Size = new System.Drawing.Size(232, 220);
			this.HelpText.Text =
				"Tap one of your pieces, then tap the square it goes to. A move the rules refuse is " +
				"explained in a message and you may try again. A pawn that reaches the last rank asks " +
				"which piece it becomes.\r\n\r\n" +
				"Game > Restart: a new game.\r\n" +
				"Game > Close: leave the program.\r\n" +
				"Options > Game Mode: Human vs Pocket (you play white), Pocket vs Human (you play " +
				"black) or Human vs Human; the game restarts.\r\n" +
				"Options > Level: Easy, Average or Hard, how long the Pocket thinks.\r\n" +
				"Options > Play Sounds: sounds on or off.\r\n" +
				"Options > Change Skin: the colours of the board.\r\n" +
				"Help > About: the version.";
			// 
			// OkButton
			// 
			this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkButton.Location = new System.Drawing.Point(82, 232);
			this.OkButton.Size = new System.Drawing.Size(76, 24);
			this.OkButton.Text = "OK";
			// 
			// HowToPlay
			// 
			this.AcceptButton = this.OkButton;
			this.ClientSize = new System.Drawing.Size(240, 264);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.HelpText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "How to Play";
		}
	}
}
