using System;
using System.Drawing;

namespace BoardEngine
{
	/// <summary>
	/// A named set of board colours.
	/// </summary>
	public class Skin
	{
		public string Name;
		public Color LightSquares,DarkSquares,Selection;

		public Skin(string name,Color light,Color dark,Color selection)
		{
			Name=name;
			LightSquares=light;
			DarkSquares=dark;
			Selection=selection;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// The skins the board can be drawn in, and the current one.
	/// </summary>
	public class SkinEngine
	{
		public Skin[] Skins=new Skin[]
		{
			new Skin("Classic",Color.FromArgb(240,217,181),Color.FromArgb(181,136,99),Color.Red),
			new Skin("Green",Color.FromArgb(238,238,210),Color.FromArgb(118,150,86),Color.Yellow),
			new Skin("Blue",Color.FromArgb(222,227,230),Color.FromArgb(140,162,173),Color.OrangeRed),
			new Skin("Grey",Color.White,Color.Gray,Color.Blue)
		};
		public Skin CurrentSkin;

		public SkinEngine()
		{
			CurrentSkin=Skins[0];
		}
	}
}
