// Stands in for the phone's screen and touch: typed commands, run between frames, that press, tap, type and read the UI.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace StandIn
{
	public static class Device
	{
		public const string Usage =
@"commands:
  press Class.Method [args]  call a public method on the active component of that class, as a button wired in
                             the prefab would (args: numbers, true/false, enum names, ""quoted text"");
                             Class#n picks the n-th active one (0 = first, in screen order)
  tap <name>                 the top-most active object of that name: a Button is clicked (its code-added
                             listeners), a Toggle flips; a world object is touched at its place on screen
  type <name> <text>         set the text of the input field (or the value of the slider) on the object of that name
  back                       the back key (Escape) for one frame
  drag x1 y1 x2 y2           drag the touch across the screen (pixels, origin bottom-left) over a few frames
  pinch <amount>             zoom by a pinch of that amount for one frame (as the mouse wheel; > 0 zooms in)
  focus on|off               the game gains or loses the focus (OnApplicationFocus); prints the Android calls made
  wait <seconds>             run frames for that long
  frames <n>                 run n frames
  screen                     the open UI: panels (with the methods press can call), texts, inputs, toggles,
                             sliders, buttons (* = not interactable)
  objects                    the active world objects that can be tapped (with a collider) and their screen places
  quit                       end the game
  help                       this text";

		static readonly string[] s_messages = { "Awake", "Start", "Update", "LateUpdate", "FixedUpdate", "OnEnable", "OnDisable", "OnDestroy" };

		// Starts reading commands from input on a thread of its own; the returned action, called between frames,
		// runs those that have come in and writes what they print to output.
		public static Action StartConsole(TextReader input, TextWriter output)
		{
			ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = input.ReadLine()) != null)
					lines.Enqueue(line);
			});
			reader.IsBackground = true;
			reader.Start();
			return () =>
			{
				string line;
				while (!Host.QuitRequested && lines.TryDequeue(out line))
				{
					if (line.Trim().Length == 0)
						continue;
					output.WriteLine(Execute(line).TrimEnd('\n'));
					output.Flush();
				}
			};
		}

		public static string Execute(string command)
		{
			string[] words = Split(command);
			if (words.Length == 0)
				return "";
			try
			{
				switch (words[0].ToLowerInvariant())
				{
					case "press": return Press(words);
					case "tap": return Tap(Rest(command, 1));
					case "type": return TypeText(words.Length > 1 ? words[1] : "", Rest(command, 2));
					case "back": Key(KeyCode.Escape); return "back";
					case "drag": return Drag(Number(words, 1), Number(words, 2), Number(words, 3), Number(words, 4));
					case "pinch": return Pinch(Number(words, 1));
					case "focus": return Focus(words.Length > 1 && words[1] == "on");
					case "wait": return Wait(Number(words, 1));
					case "frames": return Frames((int)Number(words, 1));
					case "screen": return ScreenText();
					case "objects": return Objects();
					case "quit": Application.Quit(); return "quit";
					case "help": return Usage;
					default: return "unknown command '" + words[0] + "' (help lists the commands)";
				}
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null)
					e = e.InnerException;
				return "error: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace;
			}
		}

		// ---- press

		static string Press(string[] words)
		{
			int dot = words.Length > 1 ? words[1].LastIndexOf('.') : -1;
			if (dot <= 0)
				return "usage: press Class.Method [args]";
			string className = words[1].Substring(0, dot), methodName = words[1].Substring(dot + 1);
			int index = -1;
			int hash = className.IndexOf('#');
			if (hash > 0)
			{
				index = int.Parse(className.Substring(hash + 1), CultureInfo.InvariantCulture);
				className = className.Substring(0, hash);
			}
			string[] args = words.Skip(2).ToArray();

			List<MonoBehaviour> found = ActiveComponents(className);
			System.Type type = found.Count > 0 ? found[0].GetType() : FindType(className);
			if (type == null)
				return "no class " + className;
			object target = null;
			if (found.Count > 0)
			{
				if (index >= found.Count)
					return className + "#" + index + ": only " + found.Count + " active";
				target = index >= 0 ? found[index] : found[found.Count - 1];
			}

			foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
			{
				if (m.Name != methodName || m.IsGenericMethodDefinition)
					continue;
				if (!m.IsStatic && target == null)
					return "no active " + className;
				object[] values;
				if (!Convert(m.GetParameters(), args, out values))
					continue;
				object result = m.Invoke(m.IsStatic ? null : target, values);
				return "pressed " + className + "." + methodName + (m.ReturnType == typeof(void) ? "" : " -> " + (result ?? "null"));
			}
			return "no public method " + className + "." + methodName + " taking " + args.Length + " argument(s) like those";
		}

		static bool Convert(ParameterInfo[] parameters, string[] args, out object[] values)
		{
			values = new object[parameters.Length];
			if (args.Length > parameters.Length)
				return false;
			for (int i = 0; i < parameters.Length; i++)
			{
				if (i >= args.Length)
				{
					if (!parameters[i].HasDefaultValue)
						return false;
					values[i] = parameters[i].DefaultValue;
					continue;
				}
				System.Type t = parameters[i].ParameterType;
				try
				{
					if (t == typeof(string))
						values[i] = args[i];
					else if (t.IsEnum)
						values[i] = Enum.Parse(t, args[i], true);
					else
						values[i] = System.Convert.ChangeType(args[i], t, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					return false;
				}
			}
			return true;
		}

		static System.Type FindType(string name)
		{
			foreach (Assembly a in System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Device).Assembly).Assemblies)
			{
				System.Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (System.Type t in types)
					if (t.Name == name || t.FullName == name)
						return t;
			}
			return null;
		}

		// Components of that class on active objects, in screen order (later ones are drawn over earlier ones).
		static List<MonoBehaviour> ActiveComponents(string className)
		{
			List<MonoBehaviour> r = new List<MonoBehaviour>();
			foreach (GameObject go in ScreenOrder())
				foreach (MonoBehaviour c in go.GetComponents<MonoBehaviour>())
					if (c.GetType().Name == className || c.GetType().FullName == className)
						r.Add(c);
			return r;
		}

		// ---- tap, type

		static string Tap(string name)
		{
			GameObject go = FindTopMost(name);
			if (go == null)
				return "no active object named '" + name + "'";
			Button button = go.GetComponent<Button>();
			if (button != null)
			{
				if (!button.interactable)
					return name + " is not interactable";
				// The listeners are called straight, with no raycast: a button lying under another
				// UI element is still clicked, where a touch on the phone reaches only the
				// top-most raycast target.
				button.onClick.Invoke();
				return "tapped button " + name;
			}
			Toggle toggle = go.GetComponent<Toggle>();
			if (toggle != null)
			{
				if (!toggle.interactable)
					return name + " is not interactable";
				toggle.isOn = !toggle.isOn;
				return "toggle " + name + (toggle.isOn ? " on" : " off");
			}
			if (go.transform is RectTransform && go.GetComponent<Collider>() == null)
				return name + " has no Button or Toggle: see 'screen' for what press can call";
			Vector2 p = ScreenPoint(go);
			// The touch goes in as mouse button 0, held for two frames; touchCount stays 0,
			// whereas on the phone Unity reports it as a touch.
			SetTouch(p, true);
			Frames(2);
			SetTouch(p, false);
			Frames(2);
			return "touched " + name + " at " + Format(p.x) + " " + Format(p.y);
		}

		static string TypeText(string name, string text)
		{
			GameObject go = FindTopMost(name);
			InputField field = go != null ? go.GetComponent<InputField>() : null;
			Slider slider = go != null ? go.GetComponent<Slider>() : null;
			if (field == null && slider != null)
			{
				slider.value = float.Parse(text, CultureInfo.InvariantCulture);
				return name + " = " + Format(slider.value);
			}
			if (field == null)
				return "no active input field named '" + name + "'";
			// In Unity, assigning text raises onValueChanged but not onEndEdit, which typing on
			// the phone's keyboard raises when editing ends.
			field.text = text;
			return name + " = \"" + text + "\"";
		}

		static GameObject FindTopMost(string name)
		{
			GameObject last = null, lastIgnoringCase = null;
			foreach (GameObject go in ScreenOrder())
			{
				if (go.name == name)
					last = go;
				else if (string.Equals(go.name, name, StringComparison.OrdinalIgnoreCase))
					lastIgnoringCase = go;
			}
			return last ?? lastIgnoringCase;
		}

		static Vector2 ScreenPoint(GameObject go)
		{
			Collider collider = go.GetComponentInChildren<Collider>();
			Vector3 world = collider != null ? collider.bounds.center : go.transform.position;
			Vector3 p = Camera.main.WorldToScreenPoint(world);
			return new Vector2(p.x, p.y);
		}

		// ---- input over frames

		static void SetTouch(Vector2 position, bool down)
		{
			Input.SetMouse(position, down);
		}

		static void Key(KeyCode key)
		{
			// Unity reports Android's back key as KeyCode.Escape; it is held for one frame and its
			// release shows in the next.
			Input.SetKey(key, true);
			Frames(1);
			Input.SetKey(key, false);
			Frames(1);
		}

		static string Drag(float x1, float y1, float x2, float y2)
		{
			const int steps = 10;
			SetTouch(new Vector2(x1, y1), true);
			Frames(1);
			for (int i = 1; i <= steps; i++)
			{
				SetTouch(Vector2.Lerp(new Vector2(x1, y1), new Vector2(x2, y2), (float)i / steps), true);
				Frames(1);
			}
			SetTouch(new Vector2(x2, y2), false);
			Frames(2);
			return "dragged";
		}

		static string Pinch(float amount)
		{
			Input.SetAxis("Mouse ScrollWheel", -amount);
			Frames(1);
			Input.SetAxis("Mouse ScrollWheel", 0f);
			Frames(1);
			return "pinched " + Format(amount);
		}

		static string Wait(float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (Time.realtimeSinceStartup < end && !Host.QuitRequested)
			{
				Host.Frame();
				Thread.Sleep(1000 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60));
			}
			return "waited " + Format(seconds) + " s";
		}

		static string Frames(int n)
		{
			for (int i = 0; i < n && !Host.QuitRequested; i++)
				Host.Frame();
			return "ran " + n + " frame(s)";
		}

		// ---- screen, objects

		// Sends OnApplicationFocus to every component, as the phone does when the game goes to the background or
		// comes back; what the game asked of Android's side meanwhile (e.g. local notifications) is printed.
		static string Focus(bool on)
		{
			List<string> calls = new List<string>();
			Action<string, string> log = (level, text) => { if (text.StartsWith("AndroidJavaObject ")) calls.Add(text.Substring(18)); };
			Host.Logged += log;
			try
			{
				// Only OnApplicationFocus is sent; on an Android phone Unity also sends
				// OnApplicationPause when the game goes to the background and when it returns.
				Host.SendToAll("OnApplicationFocus", on);
			}
			finally
			{
				Host.Logged -= log;
			}
			calls.Insert(0, on ? "focus on" : "focus off");
			return string.Join("\n", calls);
		}

		static string ScreenText()
		{
			List<string> lines = new List<string>();
			Dictionary<System.Type, int> counts = new Dictionary<System.Type, int>();
			foreach (GameObject go in ScreenOrder())
				foreach (MonoBehaviour c in go.GetComponents<MonoBehaviour>())
					counts[c.GetType()] = counts.TryGetValue(c.GetType(), out int n) ? n + 1 : 1;
			Dictionary<System.Type, int> seen = new Dictionary<System.Type, int>();
			foreach (GameObject root in Roots())
				lines.AddRange(Describe(root, counts, seen));
			if (Host.OpenedUrl != null)
				lines.Add("Browser " + Host.OpenedUrl);
			if (Host.QuitRequested)
				lines.Add("(the game has quit)");
			return lines.Count == 0 ? "(no UI open)" : string.Join("\n", lines);
		}

		// The lines for an object and its active descendants; an object carrying no UI adds no line of its own.
		static List<string> Describe(GameObject go, Dictionary<System.Type, int> counts, Dictionary<System.Type, int> seen)
		{
			StringBuilder head = new StringBuilder(go.name);
			bool ui = false;
			List<string> press = null;
			foreach (MonoBehaviour c in go.GetComponents<MonoBehaviour>())
			{
				System.Type t = c.GetType();
				int index = seen.TryGetValue(t, out int i) ? i + 1 : 0;
				seen[t] = index;
				if (t.Assembly != typeof(GameObject).Assembly)
				{
					head.Append(" <").Append(t.Name).Append(counts[t] > 1 ? "#" + index : "").Append('>');
					if (IsPanel(t))
					{
						ui = true;
						press = t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
							.Where(m => m.ReturnType == typeof(void) && m.GetParameters().Length == 0 && !m.IsSpecialName && !s_messages.Contains(m.Name))
							.Select(m => m.Name).Distinct().ToList();
					}
				}
				if (c is TMP_Text tmp) { ui = true; head.Append(' ').Append(Quote(tmp.text)); }
				else if (c is Text text) { ui = true; head.Append(' ').Append(Quote(text.text)); }
				else if (c is InputField input) { ui = true; head.Append(" [input ").Append(Quote(input.text)).Append(']'); }
				else if (c is Toggle toggle) { ui = true; head.Append(toggle.isOn ? " [toggle on" : " [toggle off").Append(toggle.interactable ? "]" : "*]"); }
				else if (c is Slider slider) { ui = true; head.Append(" [slider ").Append(Format(slider.value)).Append(slider.minValue != 0 ? " in " + Format(slider.minValue) + ".." : " of ").Append(Format(slider.maxValue)).Append(']'); }
				else if (c is Button button) { ui = true; head.Append(button.interactable ? " [button]" : " [button*]"); }
			}

			List<string> children = new List<string>();
			foreach (Transform child in go.transform)
				if (child.gameObject.activeSelf)
					children.AddRange(Describe(child.gameObject, counts, seen));

			bool game = head.ToString().Contains(" <");
			if (!ui && !(game && children.Count > 0))
				return children;
			List<string> lines = new List<string> { head.ToString() };
			if (press != null && press.Count > 0)
				lines.Add("  press: " + string.Join(" ", press));
			lines.AddRange(children.Select(l => "  " + l));
			return lines;
		}

		static bool IsPanel(System.Type t)
		{
			for (; t != null; t = t.BaseType)
				if (t.Name == "BasePanel")
					return true;
			return false;
		}

		static string Objects()
		{
			StringBuilder sb = new StringBuilder();
			foreach (GameObject go in ScreenOrder())
				if (go.GetComponent<Collider>() != null && go.GetComponent<Collider>().enabled)
				{
					Vector2 p = ScreenPoint(go);
					sb.Append(go.name).Append(" at ").Append(Format(p.x)).Append(' ').Append(Format(p.y)).Append('\n');
				}
			return sb.Length == 0 ? "(no tappable world objects)" : sb.ToString().TrimEnd('\n');
		}

		// ---- hierarchy walk

		static IEnumerable<GameObject> Roots()
		{
			return Host.Roots.Where(go => go.activeSelf);
		}

		// Active objects depth first, children in sibling order: the order in which the UI is drawn.
		static List<GameObject> ScreenOrder()
		{
			List<GameObject> r = new List<GameObject>();
			foreach (GameObject root in Roots())
				Walk(root, r);
			return r;
		}

		static void Walk(GameObject go, List<GameObject> r)
		{
			r.Add(go);
			foreach (Transform child in go.transform)
				if (child.gameObject.activeSelf)
					Walk(child.gameObject, r);
		}

		// ---- words

		static string[] Split(string command)
		{
			List<string> words = new List<string>();
			StringBuilder word = null;
			bool quoted = false;
			foreach (char ch in command)
			{
				if (ch == '"') { quoted = !quoted; word = word ?? new StringBuilder(); }
				else if (char.IsWhiteSpace(ch) && !quoted) { if (word != null) words.Add(word.ToString()); word = null; }
				else (word = word ?? new StringBuilder()).Append(ch);
			}
			if (word != null)
				words.Add(word.ToString());
			return words.ToArray();
		}

		// The command line after its first n words, as typed (one pair of surrounding quotes dropped).
		static string Rest(string command, int n)
		{
			string s = command.Trim();
			for (int i = 0; i < n; i++)
			{
				int space = s.IndexOfAny(new[] { ' ', '\t' });
				s = space < 0 ? "" : s.Substring(space + 1).TrimStart();
			}
			if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
				s = s.Substring(1, s.Length - 2);
			return s;
		}

		static float Number(string[] words, int i)
		{
			if (i >= words.Length)
				throw new ArgumentException("'" + words[0] + "' needs " + i + " number(s): see help");
			return float.Parse(words[i], CultureInfo.InvariantCulture);
		}

		static string Format(float f)
		{
			return f.ToString("0.##", CultureInfo.InvariantCulture);
		}

		static string Quote(string s)
		{
			s = (s ?? "").Replace("\r", "").Replace("\n", "\\n");
			return "\"" + (s.Length > 80 ? s.Substring(0, 77) + "..." : s) + "\"";
		}
	}
}
