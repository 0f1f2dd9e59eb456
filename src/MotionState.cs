public enum MotionState {
	IDLE,
	ROTATE,
	MOVE,
	ATTACK,
	DEAD,
	FALL
}
