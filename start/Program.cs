using System;
using System.IO;

static class Program
{
	/// <summary>
	/// Boots the game and runs the commands typed on standard input until "quit" or its end. The
	/// first argument names the PlayerPrefs file (by default one next to the program).
	/// </summary>
	static void Main(string[] args)
	{
		Host.Boot(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt"));
		Console.Write(Host.Do(""));
		string line;
		while (!Host.isQuit && (line = Console.ReadLine()) != null)
		{
			Console.Write(Host.Do(line));
		}
	}
}
