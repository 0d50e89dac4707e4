namespace ChessGame
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using BoardEngine;

	/// <summary>
	/// Asks which piece a pawn becomes, showing the images of the pawn's colour. SelectedType is
	/// the engine's letter of the piece tapped, "q" when the dialog is closed without a choice.
	/// </summary>
	public class Promotion : System.Windows.Forms.Form
	{
		private const string Choices = "qrbn";

		private System.Windows.Forms.Label ChooseLabel;
		private System.Windows.Forms.PictureBox[] Pieces;
		private string selectedType = "q";

		public Promotion(ImageList list)
		{
			InitializeComponent(list);
		}

		public string SelectedType
		{
			get
			{
				return selectedType;
			}
		}

		private void InitializeComponent(ImageList list)
		{
			this.ChooseLabel = new System.Windows.Forms.Label();
			this.Pieces = new System.Windows.Forms.PictureBox[Choices.Length];
			// 
			// ChooseLabel
			// 
			this.ChooseLabel.Location = new System.Drawing.Point(8, 8);
			this.ChooseLabel.Size = new System.Drawing.Size(200, 20);
			this.ChooseLabel.Text = "Promote the pawn to:";
			this.Controls.Add(this.ChooseLabel);
			// 
			// Pieces: queen, rook, bishop, knight
			// 
			for (int i = 0; i < Choices.Length; i++)
			{
				this.Pieces[i] = new System.Windows.Forms.PictureBox();
				this.Pieces[i].Image = list.Images[BoardDrawer.PieceOrder.IndexOf(Choices[i])];
				this.Pieces[i].Location = new System.Drawing.Point(8 + i * 52, 32);
				this.Pieces[i].Size = new System.Drawing.Size(43, 44);
				this.Pieces[i].Tag = Choices.Substring(i, 1);
				this.Pieces[i].Click += new System.EventHandler(this.Piece_Click);
				this.Controls.Add(this.Pieces[i]);
			}
			// 
			// Promotion
			// 
			this.ClientSize = new System.Drawing.Size(216, 84);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Promotion";
		}

		private void Piece_Click(object sender, System.EventArgs e)
		{
			selectedType = (string)((PictureBox)sender).Tag;
			Close();
		}
	}
}
