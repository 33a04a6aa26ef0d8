// Stand-in for the Unity engine's UI: a text element that holds its string.
namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text = "";
	}
}
