// Stand-in for DOTween (tweening): a shake tween that records its settings; nothing moves.
using UnityEngine;

namespace DG.Tweening {
	public enum LoopType { Restart, Yoyo, Incremental }

	public class Tweener {
		public Transform target;
		public float duration;
		public int loops = 1;
		public LoopType loopType;
		public bool isActive = true;

		public Tweener SetLoops (int loops, LoopType loopType) {
			this.loops = loops;
			this.loopType = loopType;
			return this;
		}

		public void Kill () { isActive = false; }
	}

	public static class ShortcutExtensions {
		public static Tweener DOShakeRotation (this Transform target, float duration, Vector3 strength, int vibrato) {
			return new Tweener { target = target, duration = duration };
		}
	}
}
