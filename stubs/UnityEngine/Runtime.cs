// Stand-in for the Unity engine: time, input, logging and the immediate-mode GUI, plus the
// host-side calls that press a button and read what the GUI drew.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1;
	}

	public static class Input {
		internal static readonly HashSet<string> buttons = new HashSet<string>();
		public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
		/// <summary>Host side: holds a button down or lets it go.</summary>
		public static void SetButton(string buttonName, bool down) {
			if (down) buttons.Add(buttonName); else buttons.Remove(buttonName);
		}
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
	}

	public static class GUI {
		/// <summary>Host side: the labels that the last frame drew, in order.</summary>
		public static readonly List<string> labels = new List<string>();
		public static void Label(Rect position, string text) => labels.Add(text);
	}
}
