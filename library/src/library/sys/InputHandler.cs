using UnityEngine;

namespace library.sys {
	/// <summary>
	/// One place for touch, stick and button input. Touch 0 is the engine's pointer; down and up
	/// are true only in the frame the press starts or ends.
	/// </summary>
	public static class InputHandler {
		public enum Sticks {
			LEFTSTICK_X
		}

		public enum Buttons {
			CROSS
		}

		public static bool GetTouchDown(int touch) {
			return touch == 0 && Input.GetMouseButtonDown(0);
		}

		public static bool GetTouch() {
			return Input.GetMouseButton(0);
		}

		public static bool GetTouchUp(int touch) {
			return touch == 0 && Input.GetMouseButtonUp(0);
		}

		public static Vector3 GetTouchPosition(int touch) {
			return Input.mousePosition;
		}

		public static float GetAxis(Sticks stick) {
			return Input.GetAxis("Horizontal");
		}

		public static bool GetButton(Buttons button) {
			return Input.GetButton("Fire1");
		}
	}
}
