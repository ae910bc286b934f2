using UnityEngine;

/// <summary>
/// Tile flags for <see cref="tk2dTileMap"/> indicating whether the tile is
/// flipped around the X and/or Y axis, or rotated by 90 degree steps.
/// </summary>
[System.Flags]
public enum tk2dTileFlags
{
	None	= 0,
	/// <summary>
	/// Horizontal flip.
	/// </summary>
	FlipX	= 1 << 24,
	/// <summary>
	/// Vertical flip.
	/// </summary>
	FlipY	= 1 << 25,
	/// <summary>
	/// 90 degree clockwise rotation.
	/// </summary>
	Rot90	= 1 << 26,
}
