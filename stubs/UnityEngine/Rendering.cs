// Stand-in for the Unity engine API: Camera, Mesh, Shader, MeshFilter, Renderer, MeshRenderer, Material,
// ParticleSystem, Sprite, SpriteRenderer, AudioClip, Canvas, CanvasGroup and VideoPlayer.
// The renderer, audio and video are not rebuilt: these hold their data and do nothing else.
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		// The first live camera, in creation order.
		public static Camera main
		{
			get
			{
				foreach (var g in EngineHost.objects)
				{
					var c = g.GetComponent<Camera>();
					if (c != null && c.enabled && g.activeInHierarchy) return c;
				}
				return null;
			}
		}

		public float aspect { get; set; }
		public RenderTexture targetTexture { get; set; }
		public void Render() { }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
		}
	}

	// Shaders are not compiled here: Find names one.
	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Material : Object
	{
		internal Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
	}

	public class Renderer : Component
	{
		Material _material;
		[System.NonSerialized] bool _ownMaterial;

		// As in the engine, reading it first gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (!_ownMaterial) _material = _material == null ? new Material() : Instantiate(_material);
				_ownMaterial = true;
				return _material;
			}
			set
			{
				_material = value;
				_ownMaterial = true;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Sprite : Object { }

	public sealed class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public sealed class ParticleSystem : Component
	{
		// No simulation: the particles emitted so far.
		public int particleCount { get; private set; }
		public void Emit(int count) { particleCount += count; }
	}

	public sealed class AudioClip : Object { }

	public sealed class Canvas : Behaviour { }

	public sealed class CanvasGroup : Component
	{
		public float alpha { get; set; } = 1f;
	}
}

namespace UnityEngine.Video
{
	public sealed class VideoPlayer : Behaviour
	{
		public string url { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
	}
}
