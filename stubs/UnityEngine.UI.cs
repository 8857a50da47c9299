// Stand-in for Unity's UI (UnityEngine.UI), its events (UnityEngine.Events), the text layout the
// renderer would do (TextGenerator) and UnityEngine.SceneManagement: controls that keep their state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal abstract UnityEventBase copy(Dictionary<Object, Object> map);
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			calls.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in calls.ToArray())
			{
				call(arg0);
			}
		}

		// A clone's event calls the clone's own components, as a prefab's bound listeners do.
		internal override UnityEventBase copy(Dictionary<Object, Object> map)
		{
			var e = new UnityEvent<T0>();
			foreach (UnityAction<T0> call in calls)
			{
				object target = Object.remap(call.Target, map);
				e.calls.Add(target == call.Target ? call : (UnityAction<T0>)Delegate.CreateDelegate(typeof(UnityAction<T0>), target, call.Method));
			}
			return e;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
	}
}

namespace UnityEngine
{
	public struct TextGenerationSettings
	{
		public Vector2 generationExtents;
		public int fontSize;
		public bool generateOutOfBounds;
	}

	public class TextGenerator
	{
		// Wrapped lines times the line height; a character is taken as half the font size wide.
		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			int perLine = Math.Max(1, (int)(settings.generationExtents.x / (settings.fontSize * 0.5f)));
			int lines = str.Split('\n').Sum(l => Math.Max(1, (l.Length + perLine - 1) / perLine));
			return lines * settings.fontSize * 1.2f;
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text = string.Empty;
		public int fontSize = 14;

		public RectTransform rectTransform
		{
			get { return (RectTransform)transform; }
		}

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			return new TextGenerationSettings { generationExtents = extents, fontSize = fontSize };
		}
	}

	public class InputField : MonoBehaviour
	{
		string _text = string.Empty;
		public Text textComponent;
		public UnityEvent<string> onValueChanged = new UnityEvent<string>();
		public UnityEvent<string> onEndEdit = new UnityEvent<string>();

		public string text
		{
			get { return _text; }
			set
			{
				if (value == _text)
				{
					return;
				}
				_text = value ?? string.Empty;
				textComponent.text = _text;
				onValueChanged.Invoke(_text);
			}
		}
	}

	public class Dropdown : MonoBehaviour
	{
		public List<string> options = new List<string>();
		public Text captionText;
		int _value;

		public int value
		{
			get { return _value; }
			// Setting the value only clamps it to the options and updates the caption; this stub
			// has no onValueChanged, while Unity's Dropdown raises one when the value changes.
			set
			{
				_value = Math.Clamp(value, 0, Math.Max(0, options.Count - 1));
				captionText.text = options.Count > 0 ? options[_value] : string.Empty;
			}
		}

		public void ClearOptions()
		{
			options.Clear();
			value = 0;
		}

		public void AddOptions(List<string> list)
		{
			options.AddRange(list);
			value = _value;
		}
	}

	public class Toggle : MonoBehaviour
	{
		bool _isOn;
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

		public bool isOn
		{
			get { return _isOn; }
			set
			{
				if (value == _isOn)
				{
					return;
				}
				_isOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Button : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class ScrollRect : MonoBehaviour
	{
		public float verticalNormalizedPosition;
	}

	public class RawImage : MonoBehaviour
	{
		public Texture texture;
	}

	public class LayoutElement : MonoBehaviour
	{
		public float preferredHeight;
	}

	public class RectMask2D : Behaviour
	{
	}
}
