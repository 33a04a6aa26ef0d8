/// <summary>
/// Input that the on-screen stick sets each frame: sideways and forward, 0 when untouched.
/// </summary>
public static class Globals {
	public static float MoveSideways;
	public static float MoveForwards;
}
