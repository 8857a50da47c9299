// Stand-in for the services of Unity and the phone that the scripts call: PlayerPrefs, WWW/WWWForm,
// JsonUtility, Texture2D, TextAsset, Resources, AudioSource and the Android folder calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
		}

		static readonly object gate = new object();
		static Store _store;

		static string path
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Store store
		{
			get
			{
				if (_store == null)
				{
					_store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
				}
				return _store;
			}
		}

		internal static void reset()
		{
			_store = null;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			lock (gate)
			{
				return store.strings.TryGetValue(key, out string v) ? v : defaultValue;
			}
		}

		public static void SetString(string key, string value)
		{
			lock (gate)
			{
				store.strings[key] = value;
			}
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			lock (gate)
			{
				return store.ints.TryGetValue(key, out int v) ? v : defaultValue;
			}
		}

		public static void SetInt(string key, int value)
		{
			lock (gate)
			{
				store.ints[key] = value;
			}
		}

		public static bool HasKey(string key)
		{
			lock (gate)
			{
				return store.strings.ContainsKey(key) || store.ints.ContainsKey(key);
			}
		}

		public static void DeleteKey(string key)
		{
			lock (gate)
			{
				store.strings.Remove(key);
				store.ints.Remove(key);
			}
		}

		public static void Save()
		{
			lock (gate)
			{
				File.WriteAllText(path, JsonSerializer.Serialize(store));
			}
		}
	}

	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient();
		readonly Task task;

		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public bool isDone
		{
			get { return task == null || task.IsCompleted; }
		}

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			// Any URL that does not start with http or https is read at once as a plain file path,
			// so this request is done as soon as it is built.
			if (!url.StartsWith("http:") && !url.StartsWith("https:"))
			{
				try
				{
					bytes = File.ReadAllBytes(url);
				}
				catch (Exception e)
				{
					error = e.Message;
				}
				return;
			}
			task = Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage answer = form == null ? await http.GetAsync(url) : await http.PostAsync(url, new FormUrlEncodedContent(form.fields));
					answer.EnsureSuccessStatusCode();
					bytes = await answer.Content.ReadAsByteArrayAsync();
				}
				catch (Exception e)
				{
					error = e.Message;
				}
			});
		}

		public void Dispose()
		{
		}
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		public static T FromJson<T>(string json)
		{
			return string.IsNullOrEmpty(json) ? default(T) : JsonSerializer.Deserialize<T>(json, options);
		}
	}

	public class Texture : Object
	{
	}

	public enum TextureFormat
	{
		RGB24
	}

	public class Texture2D : Texture
	{
		public byte[] data;

		public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGB24, bool mipChain = false)
		{
		}

		/// <summary>
		/// Keeps the raw bytes and only checks for a PNG or JPEG signature, without decoding them,
		/// unlike Unity's LoadImage, which decodes the image into the texture.
		/// </summary>
		public bool LoadImage(byte[] bytes)
		{
			data = bytes;
			bool png = bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
			bool jpeg = bytes.Length > 1 && bytes[0] == 0xFF && bytes[1] == 0xD8;
			return png || jpeg;
		}
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		// Assets/Resources, as the build holds it.
		public static Object Load(string path, Type systemTypeInstance)
		{
			// Only .txt files load, always as a TextAsset, and the type argument is ignored,
			// unlike Unity, which loads an asset of the asked type.
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			return File.Exists(file) ? new TextAsset { name = path, text = File.ReadAllText(file) } : null;
		}

		public static void UnloadUnusedAssets()
		{
		}
	}

	public class AudioSource : Behaviour
	{
	}

	// The device's answers to the Android calls: its folders, under persistentDataPath and temporaryCachePath.
	public class AndroidJavaObject : IDisposable
	{
		readonly string path;

		internal AndroidJavaObject(string path)
		{
			this.path = path;
		}

		public T GetStatic<T>(string fieldName)
		{
			return (T)(object)new AndroidJavaObject(null);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			// Only the method names listed below are told apart; any other name answers with a
			// folder under temporaryCachePath.
			if (methodName == "getCanonicalPath")
			{
				return (T)(object)path;
			}
			string dir;
			switch (methodName)
			{
			case "getFilesDir":
				dir = Path.Combine(Application.persistentDataPath, "files");
				break;
			case "getExternalFilesDir":
				dir = Path.Combine(Application.persistentDataPath, "external");
				break;
			case "getCacheDir":
				dir = Path.Combine(Application.temporaryCachePath, "cache");
				break;
			default:
				dir = Path.Combine(Application.temporaryCachePath, "external");
				break;
			}
			Directory.CreateDirectory(dir);
			return (T)(object)new AndroidJavaObject(dir);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(null)
		{
		}
	}
}
