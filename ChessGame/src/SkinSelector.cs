/*
 * Lists every skin of the given SkinEngine with the current one selected. OK writes the selected
 * skin back as CurrentSkin, while Cancel or Escape closes the dialog without changing it.
 */
namespace ChessGame
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using BoardEngine;

	/// <summary>
	/// Lists the skins of a SkinEngine; OK makes the chosen one current.
	/// </summary>
	public class SkinSelector : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox SkinList;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.Button CancelButton1;
		private SkinEngine skinEngine;

		public SkinSelector(SkinEngine skinEngine)
		{
			this.skinEngine = skinEngine;
			InitializeComponent();
			SkinList.Items.AddRange(skinEngine.Skins);
			SkinList.SelectedItem = skinEngine.CurrentSkin;
		}

		private void InitializeComponent()
		{
			this.SkinList = new System.Windows.Forms.ListBox();
			this.OkButton = new System.Windows.Forms.Button();
			this.CancelButton1 = new System.Windows.Forms.Button();
			// 
			// SkinList
			// 
			this.SkinList.Location = new System.Drawing.Point(8, 8);
			this.SkinList.Size = new System.Drawing.Size(184, 108);
			// 
			// OkButton
			// 
			this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkButton.Location = new System.Drawing.Point(8, 124);
			this.OkButton.Size = new System.Drawing.Size(88, 24);
			this.OkButton.Text = "OK";
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// CancelButton1
			// 
			this.CancelButton1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelButton1.Location = new System.Drawing.Point(104, 124);
			this.CancelButton1.Size = new System.Drawing.Size(88, 24);
			this.CancelButton1.Text = "Cancel";
			// 
			// SkinSelector
			// 
			this.AcceptButton = this.OkButton;
			this.CancelButton = this.CancelButton1;
			this.ClientSize = new System.Drawing.Size(200, 156);
			this.Controls.Add(this.CancelButton1);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.SkinList);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Change Skin";
		}

		private void OkButton_Click(object sender, System.EventArgs e)
		{
			// With nothing selected, the current skin stays as it was.
			if (SkinList.SelectedItem != null)
				skinEngine.CurrentSkin = (Skin)SkinList.SelectedItem;
		}
	}
}
