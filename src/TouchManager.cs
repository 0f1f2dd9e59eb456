using UnityEngine;

/// <summary>
/// Turns a press that moves past dragDistance pixels into one swipe along its dominant axis.
/// </summary>
public class TouchManager : Singleton<TouchManager> {

	public event System.Action<Vector3> OnDrag;
	public float dragDistance = 30f;

	private Vector3 pressPosition;
	private bool isPressing;

	void Awake () {
		DontDestroyOnLoad (gameObject);
	}

	void Update () {
		if (Input.GetMouseButtonDown (0)) {
			pressPosition = Input.mousePosition;
			isPressing = true;
		}
		if (!Input.GetMouseButton (0)) {
			isPressing = false;
			return;
		}
		if (!isPressing)
			return;

		Vector3 delta = Input.mousePosition - pressPosition;
		if (delta.magnitude < dragDistance)
			return;

		// One swipe per press.
		isPressing = false;
		Vector3 direction;
		if (Mathf.Abs (delta.x) > Mathf.Abs (delta.y))
			direction = delta.x > 0 ? Vector3.right : Vector3.left;
		else
			direction = delta.y > 0 ? Vector3.forward : Vector3.back;
		if (OnDrag != null)
			OnDrag (direction);
	}
}
