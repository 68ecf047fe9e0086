using UnityEngine;

// The computer screen's virtual mouse. Its screen size is static so window headers can scale drag deltas to
// the 1920x1080 UI.
public class CustomVirtualMouseInput : MonoBehaviour {
	public static Vector2 size = new Vector2(1920f, 1080f);
	public Vector2 screenSize = new Vector2(1920f, 1080f);

	private void Awake() {
		size = screenSize;
	}
}
