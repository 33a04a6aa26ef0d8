/// <summary>
/// Block values that the scripts name. None is an empty cell, the value that water fills and that
/// exposes faces.
/// </summary>
public static class BlockType {
	public const int None = 0;
}
