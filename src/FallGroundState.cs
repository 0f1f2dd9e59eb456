public enum FallGroundState {
	UNACTIVE,
	ACTIVE,
	FALL
}
