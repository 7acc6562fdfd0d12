// A plain stand-in for the Unity engine, not Unity: assets, textures, meshes and materials. Nothing
// here draws.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public byte[] bytes { get; private set; }

		public TextAsset(byte[] bytes)
		{
			this.bytes = bytes;
		}
	}

	public enum TextureFormat
	{
		ARGB32
	}

	public enum FilterMode
	{
		Point,
		Bilinear
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Takes the size from the PNG's IHDR chunk; bytes that are no PNG leave the texture as it
		/// is and answer false.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			if (data.Length < 24 || BinaryPrimitives.ReadUInt64BigEndian(data) != 0x89504E470D0A1A0A || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
			{
				return false;
			}
			this.width = (int)BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(16));
			this.height = (int)BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(20));
			return true;
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}
	}

	/// <summary>
	/// Loads from a folder that the host names, standing for the project's Resources folders: a
	/// path is a file's path under it without its extension.
	/// </summary>
	public static class Resources
	{
		public static string folder = "Resources";
		private static Dictionary<string, Object> Loaded = new Dictionary<string, Object>();

		/// <summary>
		/// A TextAsset from any file, a Texture2D from a .png; the same asset until it is unloaded.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			string key = typeof(T).Name + ":" + path;
			if (Loaded.ContainsKey(key)) return (T)Loaded[key];
			if (!Directory.Exists(folder)) return null;
			foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
			{
				string name = Path.GetRelativePath(folder, file).Replace('\\', '/');
				if (name.Substring(0, name.Length - Path.GetExtension(name).Length) != path) continue;
				Object Asset = null;
				if (typeof(T) == typeof(TextAsset))
				{
					Asset = new TextAsset(File.ReadAllBytes(file));
				}
				else if (typeof(T) == typeof(Texture2D) && Path.GetExtension(file) == ".png")
				{
					Texture2D Tx = new Texture2D(0, 0, TextureFormat.ARGB32, false, false);
					if (Tx.LoadImage(File.ReadAllBytes(file))) Asset = Tx;
				}
				if (Asset != null) return (T)(Loaded[key] = Asset);
			}
			return null;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (string key in Loaded.Keys.ToArray())
			{
				if (Loaded[key] == assetToUnload) Loaded.Remove(key);
			}
		}
	}

	public enum SpriteMeshType
	{
		FullRect
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public float pixelsPerUnit { get; private set; }
		public Vector4 border { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, new Vector4(0, 0, 0, 0), false);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
		{
			return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, border = border };
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public Bounds bounds { get; set; }

		public int vertexCount
		{
			get { return this.vertices.Length; }
		}

		public void Clear()
		{
			this.vertices = new Vector3[0];
			this.uv = new Vector2[0];
			this.triangles = new int[0];
			this.colors32 = new Color32[0];
		}

		/// <summary>
		/// Nothing draws here, so no normals are kept.
		/// </summary>
		public void RecalculateNormals()
		{
		}

		public void RecalculateBounds()
		{
			if (this.vertices.Length == 0)
			{
				this.bounds = new Bounds();
				return;
			}
			Vector3 min = this.vertices[0], max = this.vertices[0];
			foreach (Vector3 v in this.vertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			this.bounds = new Bounds((min + max) / 2, new Vector3(max.x - min.x, max.y - min.y, max.z - min.z));
		}
	}

	/// <summary>
	/// Found by the name in the "Shader" line of the .shader files that the build puts beside the
	/// program, as Unity finds the project's shaders.
	/// </summary>
	public class Shader : Object
	{
		public string name { get; private set; }
		internal string[] properties;

		public static Shader Find(string name)
		{
			foreach (string file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories))
			{
				string source = File.ReadAllText(file);
				if (Regex.Match(source, "Shader\\s+\"([^\"]*)\"").Groups[1].Value != name) continue;
				return new Shader {
					name = name,
					properties = Regex.Matches(source, @"(?m)^\s*(_\w+)\s*\(").Select(M => M.Groups[1].Value).ToArray()
				};
			}
			return null;
		}
	}

	public class Material : Object
	{
		public Shader shader { get; private set; }
		public Texture mainTexture;
		private Dictionary<string, Color> Colors = new Dictionary<string, Color>();

		public Material(Shader shader)
		{
			if (shader == null) throw new ArgumentNullException("shader");
			this.shader = shader;
		}

		public void SetColor(string name, Color value)
		{
			this.Colors[name] = value;
		}

		public Color GetColor(string name)
		{
			return this.Colors.ContainsKey(name) ? this.Colors[name] : new Color(0, 0, 0, 0);
		}

		public bool HasProperty(string name)
		{
			return Array.IndexOf(this.shader.properties, name) >= 0;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class MeshRenderer : Component
	{
		public Material[] sharedMaterials = new Material[0];

		public Material sharedMaterial
		{
			get { return this.sharedMaterials.Length > 0 ? this.sharedMaterials[0] : null; }
		}
	}
}
