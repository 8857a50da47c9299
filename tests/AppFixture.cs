using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One recipe server stand-in for all tests; each app gets a data folder of its own in a temporary folder.
public class AppFixture : IDisposable
{
	public readonly RecipeServer server = new RecipeServer();
	/// <summary>
	/// A new Guid per run keeps these folders apart from any left by other runs; Dispose deletes
	/// the whole root.
	/// </summary>
	readonly string root = Path.Combine(Path.GetTempPath(), "pelviren-tests-" + Guid.NewGuid());
	int folders;

	public string newFolder()
	{
		// A plain increment is enough because the assembly turns test parallelization off. Folders
		// are named 1, 2, 3 and so on.
		string folder = Path.Combine(root, (++folders).ToString());
		Directory.CreateDirectory(folder);
		return folder;
	}

	public Player start(string folder = null, string url = null)
	{
		// With no arguments an app gets the shared server and a fresh folder, so it sees no saved
		// data from another test.
		return new Player(url ?? server.url, folder ?? newFolder());
	}

	// Opens the recipe-th recipe of the category-th recipe category.
	public static string open(Player app, int category, int recipe)
	{
		app.Run("search");
		app.Run("open " + category);
		return app.Run("open " + recipe);
	}

	// A url whose port nothing listens on: the app is offline.
	public static string closedUrl()
	{
		// Port 0 lets the system pick a free port. Stopping the listener leaves that port with
		// nothing listening on it.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return "http://127.0.0.1:" + port + "/pelviren/api";
	}

	public void Dispose()
	{
		server.Dispose();
		Directory.Delete(root, true);
	}
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
