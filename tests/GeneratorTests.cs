// Generators: the simple room grid, the skinned mesh combiner, the PNG writer and the quadtree floors.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class GeneratorTests : GameTest
{
	[Fact]
	public void SimpleDungeonGeneratorCarvesOneRoomRectangle()
	{
		SimpleDungeonGenerator generator = Singleton<SimpleDungeonGenerator>.Instance;
		for (int n = 0; n < 10; n++)
		{
			int[,] grid = generator.CreateDungeon();
			Assert.Equal(10, generator.GetDungeonMaxX());
			Assert.Equal(10, generator.GetDungeonMaxZ());
			Assert.Equal(new[] { 10, 10 }, new[] { grid.GetLength(0), grid.GetLength(1) });
			List<(int x, int z)> ones = new List<(int x, int z)>();
			for (int x = 0; x < 10; x++)
				for (int z = 0; z < 10; z++)
				{
					Assert.InRange(grid[x, z], 0, 1);
					if (grid[x, z] == 1) ones.Add((x, z));
				}
			// This is the bounding box of the 1-cells. Its area equals their count only when the
			// room is one solid rectangle with no holes; for example, 7 × 8 gives 56 cells.
			int width = ones.Max(c => c.x) - ones.Min(c => c.x) + 1, length = ones.Max(c => c.z) - ones.Min(c => c.z) + 1;
			Assert.InRange(width, 7, 8);
			Assert.InRange(length, 7, 8);
			Assert.Equal(width * length, ones.Count);
		}
	}

	[Fact]
	public void SkinnedMeshCombinerMergesChildrenIntoOneAtlasedRenderer()
	{
		GameObject root = new GameObject("Body");
		Transform[] bones = Enumerable.Range(0, 3).Select(i => new GameObject("bone" + i).transform).ToArray();
		foreach (Transform bone in bones)
			bone.parent = root.transform;
		// Part a has 3 vertices on bones 0 and 1 from a 64 × 64 red texture; part b has 4 vertices
		// on its own bone from a 32 × 16 green texture, placed at x 5.
		GameObject a = SkinnedPart(root, Vector3.zero, 64, 64, Color.red, new[] { bones[0], bones[1] }, new[] { 0, 1, 1 });
		GameObject b = SkinnedPart(root, new Vector3(5, 0, 0), 32, 16, Color.green, new[] { bones[2] }, new[] { 0, 0, 0, 0 });
		root.AddComponent<SkinnedMeshCombiner>();
		Engine.Step();

		SkinnedMeshRenderer renderer = Assert.Single(root.GetComponents<SkinnedMeshRenderer>());
		Mesh mesh = renderer.sharedMesh;
		Assert.Equal(7, mesh.vertexCount);
		// Vertex 3 is b's first vertex, (0.25, 0.25, 0) shifted 5 in x by b's offset, so part
		// vertices land in root space.
		Assert.Equal(new Vector3(5.25f, 0.25f, 0), mesh.vertices[3]);
		Texture2D atlas = Assert.IsType<Texture2D>(renderer.sharedMaterial.mainTexture);
		Vector2[] uv = mesh.uv;
		// Sampling the atlas at each remapped UV must give that vertex's own part colour, which
		// holds only if each part got its own atlas rect.
		for (int i = 0; i < 7; i++)
			Assert.Equal(i < 3 ? Color.red : Color.green, atlas.GetPixel((int)(uv[i].x * atlas.width), (int)(uv[i].y * atlas.height)));
		Assert.True(bones.SequenceEqual(renderer.bones));
		// b's local bone 0 becomes combined index 2, after a's two bones, so all four of its
		// weights read 2.
		Assert.Equal(new[] { 0, 1, 1, 2, 2, 2, 2 }, mesh.boneWeights.Select(w => w.boneIndex0));
		Assert.True(a == null && b == null);
	}

	[Fact]
	public void SkinnedMeshCombinerUnderMovedRootBindsBonesAndGivesUntexturedMeshItsOwnRect()
	{
		GameObject root = new GameObject("Body");
		Transform bone = new GameObject("bone").transform;
		bone.parent = root.transform;
		bone.localPosition = new Vector3(0, 1, 0);
		// The first part loses its texture, so its two vertices must sample white from a rect of
		// their own.
		SkinnedPart(root, Vector3.zero, 8, 8, Color.red, new[] { bone }, new[] { 0, 0 }).GetComponent<SkinnedMeshRenderer>().material.mainTexture = null;
		SkinnedPart(root, new Vector3(5, 0, 0), 8, 8, Color.green, new[] { bone }, new[] { 0, 0, 0 });
		root.transform.position = new Vector3(1, 2, 3);
		root.AddComponent<SkinnedMeshCombiner>();
		Engine.Step();

		SkinnedMeshRenderer renderer = root.GetComponent<SkinnedMeshRenderer>();
		Mesh mesh = renderer.sharedMesh;
		// Vertex 4 is the second part's third, (0.5, 0.75, 0) + (5, 0, 0) = (5.5, 0.75, 0). Bind
		// pose 0 subtracts the bone's local y of 1, giving (5.5, −0.25, 0), unaffected by the root
		// sitting at (1, 2, 3).
		Assert.Equal(new Vector3(5.5f, -0.25f, 0), mesh.bindposes[0].MultiplyPoint3x4(mesh.vertices[4]));
		Texture2D atlas = (Texture2D)renderer.sharedMaterial.mainTexture;
		Vector2[] uv = mesh.uv;
		for (int i = 0; i < 5; i++)
			Assert.Equal(i < 2 ? Color.white : Color.green, atlas.GetPixel((int)(uv[i].x * atlas.width), (int)(uv[i].y * atlas.height)));
	}

	/// <summary>
	/// Each vertex sits at its UV point with z 0. Take keeps one vertex per bone index, at most
	/// four, and each vertex is fully weighted to its listed boneIndex0.
	/// </summary>
	static GameObject SkinnedPart(GameObject root, Vector3 position, int width, int height, Color color, Transform[] bones, int[] boneIndices)
	{
		GameObject part = new GameObject("part");
		part.transform.parent = root.transform;
		part.transform.position = position;
		Texture2D texture = new Texture2D(width, height);
		texture.SetPixels(Enumerable.Repeat(color, width * height).ToArray());
		SkinnedMeshRenderer renderer = part.AddComponent<SkinnedMeshRenderer>();
		renderer.material = new Material(Shader.Find("Diffuse")) { mainTexture = texture };
		renderer.bones = bones;
		Vector2[] uv = new[] { new Vector2(0.25f, 0.25f), new Vector2(0.75f, 0.25f), new Vector2(0.5f, 0.75f), new Vector2(0.75f, 0.75f) }.Take(boneIndices.Length).ToArray();
		renderer.sharedMesh = new Mesh
		{
			vertices = uv.Select(p => new Vector3(p.x, p.y, 0)).ToArray(),
			uv = uv,
			boneWeights = boneIndices.Select(i => new BoneWeight { boneIndex0 = i, weight0 = 1 }).ToArray(),
		};
		return part;
	}

	[Fact]
	public void TextureToFileWritesPngUnderResourcesGenerated()
	{
		Directory.CreateDirectory(Path.Combine(dataPath, "Resources", "Generated"));
		Texture2D texture = new Texture2D(20, 24);
		texture.SetPixel(3, 4, Color.blue);
		new GameObject("gen").AddComponent<DungeonGenerator>().TextureToFile(texture, "map");

		byte[] png = File.ReadAllBytes(Path.Combine(dataPath, "Resources", "Generated", "map.png"));
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, png.Take(8));
		Assert.Equal("IHDR", System.Text.Encoding.ASCII.GetString(png, 12, 4));
		// PNG stores the IHDR width and height as big-endian 32-bit integers at bytes 16 and 20,
		// after the 8-byte signature and the chunk's length and type.
		Assert.Equal(20, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
		Assert.Equal(24, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
	}

	[Fact]
	public void QuadtreeFloorsPutExitNorthWestEnterSouthEastAndRoadDownToRowZero()
	{
		Play();
		Assert.All(Enumerable.Range(0, 11), c => Assert.Equal(2, Dungeon.GetTileId(12, c)));
		Assert.Equal(new[] { 5, 8, 8 }, new[] { Dungeon.GetTileId(23, 2), Dungeon.GetTileId(14, 8), Dungeon.GetTileId(19, 2) });

		DungeonGenerator generator = Dungeon.dungeonGenerator;
		DungeonData data = new DungeonData { dungeonContainer = new GameObject("floor") };
		System.Random random = new System.Random();
		for (int n = 0; n < 30; n++)
		{
			Thread.Sleep(3);
			// This is the previous floor's exit, at column 1 to 17 of row 23; tiles are indexed
			// [row, col], that is [y, x].
			XY lastExit = new XY(random.Next(1, 18), 23);
			generator.StartGenerateDungeon(data, 10, 240, lastExit);
			Tile[,] tiles = data.tiles;
			Assert.Equal(new[] { 24, 20 }, new[] { tiles.GetLength(0), tiles.GetLength(1) });

			Room first = generator.rooms[0], last = generator.rooms[generator.rooms.Count - 1];
			Assert.Equal(new[] { 0, 24 }, new[] { first.quadtree.boundary.LeftTile(), first.quadtree.boundary.TopTile() });
			Assert.Equal(new[] { 20, 0 }, new[] { last.quadtree.boundary.RightTile(), last.quadtree.boundary.BottomTile() });
			// The exit lies in the top-left room or the row just above it (rowsAbove 1), and the
			// enter lies strictly inside the bottom-right room; each has its own tile id.
			Assert.True(Inside(first, data.exit, 1) && tiles[(int)data.exit.y, (int)data.exit.x].id == 5);
			Assert.True(Inside(last, data.enter, 0) && tiles[(int)data.enter.y, (int)data.enter.x].id == 4);

			// Open tiles reached from the enter must include row 0 at the previous exit's column.
			Assert.Contains((0, (int)lastExit.x), Reach(tiles, data.enter));

			XY bottom = data.bottomPoint;
			Assert.NotNull(bottom);
			// bottomPoint sits either on the enter row or in the previous exit's column below it.
			Assert.True(bottom.y == data.enter.y || (bottom.x == lastExit.x && bottom.y < data.enter.y));
		}
	}

	[Fact]
	public void QuadtreeFloorObstaclesFollowTheFloorLevel()
	{
		Play();
		DungeonGenerator generator = Dungeon.dungeonGenerator;
		DungeonData data = new DungeonData { dungeonContainer = new GameObject("floor") };
		for (int n = 0; n < 5; n++)
		{
			Thread.Sleep(3);
			generator.StartGenerateDungeon(data, 1, 24, new XY(5, 23));
			Tile[] tiles = data.tiles.Cast<Tile>().ToArray();
			Assert.DoesNotContain(tiles, t => t.id == Tile.TILE_FIREGRID);
			Assert.InRange(tiles.Count(t => t.id == Tile.TILE_PRICKER), 0, 4);
		}
	}

	/// <summary>
	/// The box is half-open, with x in [left, right) and y in [bottom, top + rowsAbove): with top
	/// 24 and rowsAbove 1, y 24 is inside and y 25 is not.
	/// </summary>
	static bool Inside(Room room, XY point, int rowsAbove)
	{
		AABB box = room.boundary;
		return point.x >= box.LeftTile() && point.x < box.RightTile() && point.y >= box.BottomTile() && point.y < box.TopTile() + rowsAbove;
	}

	/// <summary>
	/// Breadth-first flood over 4-neighbours from the start cell, which counts even when it is
	/// blocked. Listed ids stop the flood, and seen.Add returning false keeps any cell from being
	/// queued twice.
	/// </summary>
	static HashSet<(int row, int col)> Reach(Tile[,] tiles, XY from)
	{
		int[] blocked = { 0, 2, 8, 14 };
		HashSet<(int row, int col)> seen = new HashSet<(int row, int col)> { ((int)from.y, (int)from.x) };
		Queue<(int row, int col)> queue = new Queue<(int row, int col)>(seen);
		while (queue.Count > 0)
		{
			(int row, int col) = queue.Dequeue();
			foreach ((int r, int c) in new[] { (row + 1, col), (row - 1, col), (row, col + 1), (row, col - 1) })
				if (r >= 0 && c >= 0 && r < tiles.GetLength(0) && c < tiles.GetLength(1) && !blocked.Contains(tiles[r, c].id) && seen.Add((r, c)))
					queue.Enqueue((r, c));
		}
		return seen;
	}
}
