/// <summary>
/// Mod tile ids that entities write on the cell they stand on.
/// </summary>
public enum EntityModTileType {
	ArrowEntity = ModTile.MODTILE_ARROW
}
