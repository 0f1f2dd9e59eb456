// Stand-in for NGUI (UI toolkit): labels, buttons, progress bar, grid, centring on a child and AddChild.
using UnityEngine;

public class UILabel : MonoBehaviour {
	[SerializeField] string mText = "";

	public string text { get { return mText; } set { mText = value; } }
}

public class UIButton : MonoBehaviour {
	[SerializeField] bool mIsEnabled = true;

	// A disabled button ignores presses (the host checks it).
	public bool isEnabled { get { return mIsEnabled; } set { mIsEnabled = value; } }
}

public class UIProgressBar : MonoBehaviour {
	[SerializeField] float mValue;

	public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UIScrollView : MonoBehaviour {
}

public class UIGrid : MonoBehaviour {
	public bool repositionNow;
	public float cellWidth = 200f;

	void Update () {
		if (!repositionNow) return;
		repositionNow = false;
		int i = 0;
		foreach (Transform child in transform) {
			if (!child.gameObject.activeSelf) continue;
			// The stub lays active children in a single row along x, while NGUI's grid also uses
			// cellHeight, arrangement and maxPerLine to wrap into rows or columns.
			child.localPosition = new Vector3(i * cellWidth, 0f, 0f);
			i++;
		}
		UICenterOnChild center = GetComponent<UICenterOnChild>();
		if (center != null) center.Recenter();
	}
}

public class UICenterOnChild : MonoBehaviour {
	public delegate void OnCenterCallback (GameObject centeredObject);

	public OnCenterCallback onCenter;
	public System.Action onFinished;
	public GameObject centeredObject;

	int finishAfterFrame = -1;

	// Moves this object so the target sits at x 0; onFinished follows on a later frame.
	public void CenterOn (Transform target) {
		centeredObject = target.gameObject;
		// The stub jumps in one step, while NGUI springs the panel toward the target over several
		// frames.
		Vector3 p = transform.localPosition;
		p.x = -target.localPosition.x;
		transform.localPosition = p;
		finishAfterFrame = Time.frameCount;
		if (onCenter != null) onCenter(centeredObject);
	}

	public void Recenter () {
		float centre = -transform.localPosition.x;
		Transform nearest = null;
		foreach (Transform child in transform) {
			if (!child.gameObject.activeSelf) continue;
			if (nearest == null || Mathf.Abs(child.localPosition.x - centre) < Mathf.Abs(nearest.localPosition.x - centre))
				nearest = child;
		}
		if (nearest != null) CenterOn(nearest);
	}

	void Update () {
		if (finishAfterFrame < 0 || Time.frameCount <= finishAfterFrame) return;
		finishAfterFrame = -1;
		if (onFinished != null) onFinished();
	}
}

public static class NGUITools {
	public static GameObject AddChild (GameObject parent, GameObject prefab) {
		// The copy keeps the prefab's layer here, while NGUI's AddChild gives it the parent's
		// layer.
		GameObject go = (GameObject)Object.Instantiate(prefab);
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		return go;
	}
}
