// Stands in for UnityEngine's rendering types (Renderer family, Material, Shader, textures, Sprite, Projector, Graphics, light probes, Gradient, UIVertex): they hold values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_shared = { new Material() };
		bool m_instanced;

		public bool enabled { get; set; } = true;

		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		public Material sharedMaterial
		{
			get { return m_shared.Length > 0 ? m_shared[0] : null; }
			set { m_shared = new[] { value }; m_instanced = false; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_shared.Clone(); }
			set { m_shared = (Material[])value.Clone(); m_instanced = false; }
		}

		// As Unity: the first access gives the renderer its own copies; the array returned is a copy.
		public Material[] materials
		{
			get
			{
				if (!m_instanced)
				{
					for (int i = 0; i < m_shared.Length; i++)
						if (m_shared[i] != null) m_shared[i] = new Material(m_shared[i]);
					m_instanced = true;
				}
				return (Material[])m_shared.Clone();
			}
			set { m_shared = (Material[])value.Clone(); m_instanced = true; }
		}

		public Material material
		{
			get { return m_shared.Length > 0 ? materials[0] : null; }
			set { sharedMaterial = value; m_instanced = true; }
		}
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

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		T Get<T>(string name, T missing)
		{
			object v;
			return m_values.TryGetValue(name, out v) && v is T ? (T)v : missing;
		}

		public void SetColor(string name, Color value) { m_values[name] = value; }

		public Color GetColor(string name) { return Get(name, Color.white); }

		public void SetFloat(string name, float value) { m_values[name] = value; }

		public float GetFloat(string name) { return Get(name, 0f); }

		public void SetTexture(string name, Texture value) { m_values[name] = value; }

		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
	}

	public sealed class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }

		public static void SetGlobalFloat(string name, float value) { }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; } = 1;
		public virtual int height { get; set; } = 1;
	}

	public sealed class Texture2D : Texture
	{
		// A 1x1 transparent PNG: a blank texture has no pixels of its own.
		static readonly byte[] s_png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		internal Texture2D() { }

		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		public byte[] EncodeToPNG() { return (byte[])s_png.Clone(); }
	}

	public class RenderTexture : Texture
	{
		internal RenderTexture() { }

		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public sealed class Sprite : Object { }

	public class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public sealed class LightProbes : Object { }

	public sealed class LightmapSettings : Object
	{
		public static LightProbes lightProbes { get; set; }
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	public class Gradient
	{
		GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientColorKey[] colorKeys { get { return (GradientColorKey[])m_colorKeys.Clone(); } set { m_colorKeys = (GradientColorKey[])value.Clone(); } }

		public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])m_alphaKeys.Clone(); } set { m_alphaKeys = (GradientAlphaKey[])value.Clone(); } }

		// Blend mode: linear between neighbouring keys, clamped at the ends.
		public Color Evaluate(float time)
		{
			Color c = Pick(m_colorKeys, time, k => k.time, k => k.color, Color.Lerp, Color.white);
			c.a = Pick(m_alphaKeys, time, k => k.time, k => k.alpha, Mathf.Lerp, 1f);
			return c;
		}

		static V Pick<K, V>(K[] keys, float t, Func<K, float> time, Func<K, V> value, Func<V, V, float, V> lerp, V none)
		{
			if (keys.Length == 0) return none;
			if (t <= time(keys[0])) return value(keys[0]);
			for (int i = 1; i < keys.Length; i++)
				if (t <= time(keys[i]))
					return lerp(value(keys[i - 1]), value(keys[i]), (t - time(keys[i - 1])) / Mathf.Max(1e-6f, time(keys[i]) - time(keys[i - 1])));
			return value(keys[keys.Length - 1]);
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
