// Stand-in for the recipe web server behind htDatabseManager.url: a small HTTP server on 127.0.0.1 that
// answers <url>/<name>.php, every answer computed from the made-up recipes of recipes.json. No art is
// shipped: blank.png stands in for every image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

public class RecipeServer : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "recipes.json")));
	public readonly string url;

	public RecipeServer()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		url = "http://127.0.0.1:" + port + "/pelviren/api";
		Task.Run(serve);
	}

	async Task serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = await listener.GetContextAsync();
			}
			catch (Exception)
			{
				return;
			}
			string body = new StreamReader(context.Request.InputStream).ReadToEnd();
			ILookup<string, string> form = body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
				.ToLookup(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p.Length > 1 ? p[1] : string.Empty));
			byte[] answer;
			try
			{
				answer = this.answer(Path.GetFileNameWithoutExtension(context.Request.Url.AbsolutePath), form);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("recipe server: " + e.Message);
				answer = null;
			}
			context.Response.StatusCode = answer == null ? 404 : 200;
			context.Response.OutputStream.Write(answer ?? new byte[0]);
			context.Response.Close();
		}
	}

	JsonArray list(string name)
	{
		return data[name].AsArray();
	}

	JsonNode item(int id)
	{
		return list("items").First(i => (int)i["id"] == id);
	}

	static int totalTime(JsonNode recipe)
	{
		return (int)recipe["prep_time"] + (int)recipe["cook_time"];
	}

	static byte[] json(string name, IEnumerable<JsonNode> rows)
	{
		return Encoding.UTF8.GetBytes(new JsonObject { [name] = new JsonArray(rows.ToArray()) }.ToJsonString());
	}

	byte[] recipeRows(Func<JsonNode, bool> which)
	{
		return json("recipes", list("recipes").Where(which).OrderBy(r => (string)r["name"]).Select(r => new JsonObject
		{
			["id"] = (int)r["id"], ["name"] = (string)r["name"], ["image"] = (string)r["image"], ["cat_id"] = (int)r["cat_id"], ["hidden"] = (int)r["hidden"]
		}));
	}

	byte[] answer(string name, ILookup<string, string> form)
	{
		switch (name)
		{
		case "getItems":
			return json("items", list("items").OrderBy(i => (string)i["name"]).Select(i => new JsonObject { ["name"] = (string)i["name"] }));
		case "getCategories":
			return json("categories", list("shoppingCategories").Select((c, i) => new JsonObject { ["id"] = i + 1, ["category"] = (string)c }));
		case "getItemsCategories":
			return Encoding.UTF8.GetBytes(string.Concat(form["items[]"].Select(i => (int)item(int.Parse(i))["category"] + " ")));
		case "getRecipeCategories":
			return json("categories", list("recipeCategories").Select(c => c.DeepClone()));
		case "getCookingTimes":
			return json("categories", list("cookingTimes").Select(t => new JsonObject { ["id"] = (int)t["id"], ["title"] = (string)t["title"] }));
		case "getRecipes":
			return recipeRows(r => (int)r["cat_id"] == int.Parse(form["id"].First()));
		case "getRecipesByCookingTime":
			JsonNode time = list("cookingTimes").First(t => (int)t["id"] == int.Parse(form["id"].First()));
			return recipeRows(r => totalTime(r) >= (int)time["from"] && totalTime(r) <= (int)time["to"]);
		case "getRecipesByIngredients":
			return recipeRows(r => form["ingredients[]"].All(wanted => r["items"].AsArray().Any(i => string.Equals((string)item((int)i["item"])["name"], wanted, StringComparison.OrdinalIgnoreCase))));
		case "recipeDetailsUnity":
			JsonNode recipe = list("recipes").FirstOrDefault(r => string.Equals((string)r["name"], form["name"].First(), StringComparison.OrdinalIgnoreCase));
			if (recipe == null)
			{
				return Encoding.UTF8.GetBytes("{}");
			}
			var details = (JsonObject)recipe.DeepClone();
			details["total_time"] = totalTime(recipe);
			foreach (JsonNode i in details["items"].AsArray())
			{
				i["name"] = (string)item((int)i["item"])["name"];
			}
			return Encoding.UTF8.GetBytes(details.ToJsonString());
		case "downloadImage":
			return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "blank.png"));
		default:
			return null;
		}
	}

	public void Dispose()
	{
		listener.Close();
	}
}
