using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A node of the floor's space partition. A node has four children or none; each leaf gets one
/// room. North is toward higher rows.
/// </summary>
public class QuadTree {

	public AABB boundary;
	public QuadTree northWest;
	public QuadTree northEast;
	public QuadTree southWest;
	public QuadTree southEast;
	public Room room;

	private int depth;

	public QuadTree (AABB boundary) {
		this.boundary = boundary;
	}

	private QuadTree (AABB boundary, int depth) {
		this.boundary = boundary;
		this.depth = depth;
	}

	public bool HasChildren () {
		return northWest != null;
	}

	public void GenerateQuadTree (int seed) {
		Random.seed = seed;
		Subdivide ();
	}

	/// <summary>
	/// Splits at a whole-tile point drawn up to SLICE_TRIES times, keeping the first one that
	/// leaves every child room for a room and its walls; then splits the children the same way.
	/// </summary>
	private void Subdivide () {
		DungeonGenerator generator = Singleton<DungeonGenerator>.Instance;
		if (depth >= generator.MAX_DEPTH || Random.Range (0, 100) < generator.CHANCE_STOP)
			return;

		int minSize = generator.ROOM_MIN_SIZE + 2 * generator.ROOM_WALL_BORDER;
		int left = boundary.LeftTile ();
		int right = boundary.RightTile ();
		int bottom = boundary.BottomTile ();
		int top = boundary.TopTile ();
		if (right - left < 2 * minSize || top - bottom < 2 * minSize)
			return;

		for (int i = 0; i < generator.SLICE_TRIES; i++) {
			int x = Random.Range (left + 1, right);
			int y = Random.Range (bottom + 1, top);
			if (x - left < minSize || right - x < minSize || y - bottom < minSize || top - y < minSize)
				continue;

			northWest = new QuadTree (AABB.FromTiles (left, y, x, top), depth + 1);
			northEast = new QuadTree (AABB.FromTiles (x, y, right, top), depth + 1);
			southWest = new QuadTree (AABB.FromTiles (left, bottom, x, y), depth + 1);
			southEast = new QuadTree (AABB.FromTiles (x, bottom, right, y), depth + 1);
			northWest.Subdivide ();
			northEast.Subdivide ();
			southWest.Subdivide ();
			southEast.Subdivide ();
			return;
		}
	}

	/// <summary>
	/// Joins the rooms under each child, then the children to each other (NW-NE, NW-SW, NE-SE),
	/// each time between the two rooms nearest the split point, so every room is reachable.
	/// </summary>
	public void GenerateCorridors () {
		if (!HasChildren ())
			return;
		northWest.GenerateCorridors ();
		northEast.GenerateCorridors ();
		southWest.GenerateCorridors ();
		southEast.GenerateCorridors ();

		XY split = new XY (northWest.boundary.Right (), northWest.boundary.Bottom ());
		Join (northWest.GetNearestRoom (split), northEast.GetNearestRoom (split));
		Join (northWest.GetNearestRoom (split), southWest.GetNearestRoom (split));
		Join (northEast.GetNearestRoom (split), southEast.GetNearestRoom (split));
	}

	private void Join (Room a, Room b) {
		if (a != null && b != null)
			Singleton<DungeonGenerator>.Instance.DigCorridor (a.boundary.center, b.boundary.center);
	}

	private Room GetNearestRoom (XY point) {
		if (!HasChildren ())
			return room;
		Room nearest = null;
		foreach (QuadTree child in new QuadTree[] { northWest, northEast, southWest, southEast }) {
			Room r = child.GetNearestRoom (point);
			if (r != null && (nearest == null || XY.Distance (r.boundary.center, point) < XY.Distance (nearest.boundary.center, point)))
				nearest = r;
		}
		return nearest;
	}
}

/// <summary>
/// An axis-aligned box: x is the column axis, y the row axis. Its tiles run from LeftTile to
/// RightTile - 1 and from BottomTile to TopTile - 1.
/// </summary>
public class AABB {

	// Keeps a float bound that lands on a whole tile from spilling into the next one.
	private const float EPSILON = 0.0001f;

	public XY center;
	public XY half;

	public AABB (XY center, XY half) {
		this.center = center;
		this.half = half;
	}

	public static AABB FromTiles (int left, int bottom, int right, int top) {
		return new AABB (new XY ((left + right) / 2f, (bottom + top) / 2f), new XY ((right - left) / 2f, (top - bottom) / 2f));
	}

	public float Left () {
		return center.x - half.x;
	}

	public float Right () {
		return center.x + half.x;
	}

	public float Bottom () {
		return center.y - half.y;
	}

	public float Top () {
		return center.y + half.y;
	}

	public int LeftTile () {
		return Mathf.FloorToInt (Left () + EPSILON);
	}

	public int RightTile () {
		return Mathf.CeilToInt (Right () - EPSILON);
	}

	public int BottomTile () {
		return Mathf.FloorToInt (Bottom () + EPSILON);
	}

	public int TopTile () {
		return Mathf.CeilToInt (Top () - EPSILON);
	}

	public XY TopLeft () {
		return new XY (Left (), Top ());
	}
}
