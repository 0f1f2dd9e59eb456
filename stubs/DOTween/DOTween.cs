// Stand-in for DOTween (tweening): a shake tween; nothing moves.
using UnityEngine;

namespace DG.Tweening {
	public enum LoopType { Yoyo }

	public class Tweener {
		public Tweener SetLoops (int loops, LoopType loopType) {
			return this;
		}

		public void Kill () { }
	}

	public static class ShortcutExtensions {
		public static Tweener DOShakeRotation (this Transform target, float duration, Vector3 strength, int vibrato) {
			return new Tweener();
		}
	}
}
