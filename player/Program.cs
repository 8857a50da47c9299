// Starts the recipe server stand-in on 127.0.0.1 and the app pointed at it (or at --url), loads the
// scene, then reads one command a line and prints the screen after each; `quit` ends.
using System;
using System.IO;

public static class Program
{
	public static void Main(string[] args)
	{
		string url = null;
		string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "pelviren");
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--url")
			{
				url = args[i + 1];
			}
			else if (args[i] == "--data")
			{
				data = args[i + 1];
			}
		}
		Directory.CreateDirectory(data);
		RecipeServer server = url == null ? new RecipeServer() : null;
		var player = new Player(url ?? server.url, data);
		Console.Write(player.screen());
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			if (line.Trim() != string.Empty)
			{
				Console.Write(player.Run(line));
			}
		}
		player.quit();
		server?.Dispose();
	}
}
