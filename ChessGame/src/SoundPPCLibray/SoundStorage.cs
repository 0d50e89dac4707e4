using System;
using System.Collections;
using System.IO;

namespace SoundPPCLibray
{
	/// <summary>
	/// A named sound: a WAV file in the program's folder.
	/// </summary>
	public class MySound
	{
		public string Name;
		public string FileName;
		public bool Loop;

		public MySound(string name,string fileName,bool loop)
		{
			Name=name;
			FileName=fileName;
			Loop=loop;
		}
	}

	/// <summary>
	/// The program's sounds by name, and the player that plays them.
	/// </summary>
	public class SoundStorage
	{
		public static SoundPlayer SoundPlayer;

		private Hashtable sounds=new Hashtable();

		public void AddSound(string name,string file,bool loop)
		{
			sounds[name]=new MySound(name,Path.Combine(AppDomain.CurrentDomain.BaseDirectory,file),loop);
		}

		public MySound this[string name]
		{
			get
			{
				return (MySound) sounds[name];
			}
		}

		public void Dispose()
		{
			sounds.Clear();
		}
	}

	/// <summary>
	/// Plays a sound without waiting for it to end, unless muted.
	/// </summary>
	public class SoundPlayer
	{
		public bool Mute;

		private System.Media.SoundPlayer player;

		public void Play(MySound sound)
		{
			if (Mute || sound==null)
				return;
			Dispose();
			player=new System.Media.SoundPlayer(sound.FileName);
			if (sound.Loop)
				player.PlayLooping();
			else
				player.Play();
		}

		public void Dispose()
		{
			if (player!=null)
			{
				player.Stop();
				player.Dispose();
				player=null;
			}
		}
	}
}
