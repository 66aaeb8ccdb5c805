// Stands in for UnityEngine's rendering types (Renderer family, Material, Shader, textures, Sprite, Projector, Graphics, light probes, Gradient, UIVertex): they hold values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_materials = { new Material() };
		bool m_instanced;

		public bool enabled { get; set; } = true;

		/// <summary>
		/// A unit box at the transform's position, scaled and never rotated; Unity's bounds enclose
		/// the renderer's mesh in world space.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		// As Unity: the first access gives the renderer its own copies; the array returned is a copy.
		public Material[] materials
		{
			get
			{
				if (!m_instanced)
				{
					for (int i = 0; i < m_materials.Length; i++)
						if (m_materials[i] != null) m_materials[i] = new Material(m_materials[i]);
					m_instanced = true;
				}
				return (Material[])m_materials.Clone();
			}
		}

		public Material material { get { return m_materials.Length > 0 ? materials[0] : null; } }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class LineRenderer : Renderer { }

	public sealed class ParticleSystemRenderer : Renderer
	{
		public float lengthScale { get; set; } = 2f;
	}

	public sealed class Projector : Behaviour { }

	public class Material : Object
	{
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		internal Material() { }

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (KeyValuePair<string, object> kv in source.m_values) m_values[kv.Key] = kv.Value;
		}

		public Shader shader { get; set; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		T Get<T>(string name, T missing)
		{
			object v;
			return m_values.TryGetValue(name, out v) && v is T ? (T)v : missing;
		}

		public void SetColor(string name, Color value) { m_values[name] = value; }

		public Color GetColor(string name) { return Get(name, Color.white); }

		public void SetFloat(string name, float value) { m_values[name] = value; }

		public float GetFloat(string name) { return Get(name, 0f); }

		public void SetVector(string name, Vector4 value) { m_values[name] = value; }

	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here; Unity returns null when no shader of that name is in
		/// the build.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }

		public static void SetGlobalFloat(string name, float value) { }
	}

	public class Texture : Object { }

	public sealed class Texture2D : Texture
	{
		// A 1x1 transparent PNG: a blank texture has no pixels of its own.
		static readonly byte[] s_png = System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		public byte[] EncodeToPNG() { return (byte[])s_png.Clone(); }
	}

	public class RenderTexture : Texture { }

	public sealed class Sprite : Object { }

	public class Graphics
	{
		/// <summary>
		/// Does nothing here; Unity draws source into dest through mat, so here dest keeps what it
		/// held before.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public sealed class LightProbes : Object { }

	public sealed class LightmapSettings : Object
	{
		static LightmapSettings() { StandIn.Host.Resetting += () => lightProbes = null; }

		public static LightProbes lightProbes { get; set; }
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public class Gradient
	{
		GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

		public GradientColorKey[] colorKeys { get { return (GradientColorKey[])m_colorKeys.Clone(); } set { m_colorKeys = (GradientColorKey[])value.Clone(); } }

		// Linear between neighbouring keys, clamped at the ends; alpha is the default alpha keys' 1.
		public Color Evaluate(float time)
		{
			GradientColorKey[] k = m_colorKeys;
			Color c = k.Length == 0 ? Color.white : k[k.Length - 1].color;
			if (k.Length > 0 && time <= k[0].time) c = k[0].color;
			else
				for (int i = 1; i < k.Length; i++)
					if (time <= k[i].time) { c = Color.Lerp(k[i - 1].color, k[i].color, (time - k[i - 1].time) / Mathf.Max(1e-6f, k[i].time - k[i - 1].time)); break; }
			c.a = 1f;
			return c;
		}
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color32 color;
		public Vector2 uv0;
		public Vector2 uv1;
	}
}
