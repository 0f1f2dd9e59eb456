// Stand-in for the Unity engine (UnityEngine): textures, meshes, renderers, materials and the plain scene parts (camera, particles, listener).
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat { ARGB32 = 5 }
	public enum FilterMode { Point, Bilinear }
	public enum TextureWrapMode { Clamp }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
	}

	// Pixels are stored bottom row first, as Unity's are.
	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) { Resize(width, height); }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		public static Texture2D whiteTexture
		{
			get { Texture2D t = new Texture2D(4, 4); System.Array.Fill(t.pixels, Color.white); return t; }
		}

		void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
		public Color GetPixel(int x, int y)
		{
			x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1);
			return pixels[y * width + x];
		}
		public void SetPixels(Color[] colors) { System.Array.Copy(colors, pixels, System.Math.Min(colors.Length, pixels.Length)); }
		/// <summary>
		/// An empty body here; in Unity, Apply uploads the changed pixels to the GPU, but these
		/// pixels never leave the array.
		/// </summary>
		public void Apply() { }

		// Shelf-packs the textures into this one (resized to powers of two); returns their rects in 0..1.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048)
		{
			long area = 0;
			int widest = 1;
			foreach (Texture2D t in textures)
			{
				area += (long)(t.width + padding) * (t.height + padding);
				widest = Mathf.Max(widest, t.width);
			}
			int w = Mathf.Min(NextPow2(Mathf.Max(widest, (int)System.Math.Ceiling(System.Math.Sqrt(area)))), maximumAtlasSize);
			int[] px = new int[textures.Length], py = new int[textures.Length];
			int x = 0, y = 0, row = 0;
			for (int i = 0; i < textures.Length; i++)
			{
				if (x > 0 && x + textures[i].width > w) { x = 0; y += row + padding; row = 0; }
				px[i] = x; py[i] = y;
				x += textures[i].width + padding;
				row = Mathf.Max(row, textures[i].height);
			}
			int h = NextPow2(Mathf.Max(1, y + row));
			Resize(w, h);
			Rect[] rects = new Rect[textures.Length];
			for (int i = 0; i < textures.Length; i++)
			{
				Texture2D t = textures[i];
				for (int ty = 0; ty < t.height; ty++)
					for (int tx = 0; tx < t.width; tx++) SetPixel(px[i] + tx, py[i] + ty, t.pixels[ty * t.width + tx]);
				rects[i] = new Rect((float)px[i] / w, (float)py[i] / h, (float)t.width / w, (float)t.height / h);
			}
			return rects;
		}
		static int NextPow2(int v) { int p = 1; while (p < v) p <<= 1; return p; }

		public byte[] EncodeToPNG()
		{
			byte[] data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color c = pixels[(height - 1 - y) * width + x];
					int i = (y * width + x) * 4;
					data[i] = Byte(c.r); data[i + 1] = Byte(c.g); data[i + 2] = Byte(c.b); data[i + 3] = Byte(c.a);
				}
			using (MemoryStream stream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}
		static byte Byte(float f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f); }
	}

	public struct BoneWeight
	{
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
		public float weight0;
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	// Arrays are copied in and out, as in Unity.
	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		BoneWeight[] weights = new BoneWeight[0];

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
		public BoneWeight[] boneWeights { get { return (BoneWeight[])weights.Clone(); } set { weights = (BoneWeight[])value.Clone(); } }
		/// <summary>
		/// Unlike Unity, which hands out a copy of the bind poses, this stub stores and returns the
		/// array itself.
		/// </summary>
		public Matrix4x4[] bindposes { get; set; }
		public int vertexCount { get { return verts.Length; } }
		public int subMeshCount { get; set; } = 1;

		// Joins the meshes' vertices, uvs and bone weights in order (vertices moved by each transform).
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
		{
			List<Vector3> v = new List<Vector3>();
			List<Vector2> u = new List<Vector2>();
			List<BoneWeight> b = new List<BoneWeight>();
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null) continue;
				foreach (Vector3 p in m.verts) v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(p) : p);
				for (int i = 0; i < m.verts.Length; i++)
				{
					u.Add(i < m.uvs.Length ? m.uvs[i] : Vector2.zero);
					b.Add(i < m.weights.Length ? m.weights[i] : new BoneWeight());
				}
			}
			verts = v.ToArray(); uvs = u.ToArray(); weights = b.ToArray();
			subMeshCount = mergeSubMeshes ? 1 : combine.Length;
		}

		public void RecalculateBounds() { } // bounds are not kept: nothing here culls or renders
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new Shader in this stub; Unity's Shader.Find returns null for a shader
		/// it does not know.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Texture mainTexture;
		public Material(Shader shader) { name = shader != null ? shader.name : ""; }
	}

	public class Renderer : Component
	{
		[SerializeField] Material mat;
		/// <summary>
		/// Unity's material getter makes a per-renderer copy of a shared material; this stub
		/// returns the same object as sharedMaterial.
		/// </summary>
		public Material material { get { return mat; } set { mat = value; } }
		public Material sharedMaterial { get { return mat; } set { mat = value; } }
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
	}

	public class ParticleSystem : Component { }
	public class Camera : Behaviour { }
	public class AudioListener : Behaviour { }
}
