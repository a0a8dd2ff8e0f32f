// Stand-in for Unity's textures, meshes and drawing components. Textures hold real pixels (PNG and
// JPG decoded by StbImageSharp, bottom row first as Unity's UVs run) and sample bilinearly; a mesh
// refuses triangles past its vertices as Unity does; what only draws (shaders, materials, LOD
// switching, colliders) just holds the values it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode;

        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// RGBA bytes, bottom row first.
        /// </summary>
        public void LoadRawTextureData(byte[] data)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color(data[4 * i] / 255f, data[4 * i + 1] / 255f, data[4 * i + 2] / 255f, data[4 * i + 3] / 255f);
            }
        }

        /// <summary>
        /// Empty because GetPixelBilinear reads the pixel array directly, so there is nothing to
        /// upload. In Unity, Apply sends changed pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Blends the four texels around (u, v), texel centres at half steps; outside 0..1 the
        /// wrap mode repeats or clamps.
        /// </summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f;
            float fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx);
            int y0 = (int)Math.Floor(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            Color bottom = Mix(Pixel(x0, y0), Pixel(x0 + 1, y0), tx);
            Color top = Mix(Pixel(x0, y0 + 1), Pixel(x0 + 1, y0 + 1), tx);
            return Mix(bottom, top, ty);
        }

        Color Pixel(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = (x % width + width) % width;
                y = (y % height + height) % height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, width - 1);
                y = Mathf.Clamp(y, 0, height - 1);
            }
            return pixels[y * width + x];
        }

        static Color Mix(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        internal static Texture2D Decode(byte[] file, string name)
        {
            ImageResult image = ImageResult.FromMemory(file, ColorComponents.RedGreenBlueAlpha);
            byte[] bottomFirst = new byte[image.Data.Length];
            int rowLength = image.Width * 4;
            for (int row = 0; row < image.Height; row++)
            {
                Array.Copy(image.Data, row * rowLength, bottomFirst, (image.Height - 1 - row) * rowLength, rowLength);
            }
            Texture2D texture = new Texture2D(image.Width, image.Height, TextureFormat.RGBA32, false) { name = name };
            texture.LoadRawTextureData(bottomFirst);
            return texture;
        }
    }

    public class Mesh : Object
    {
        int[] indices = new int[0];
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];

        /// <summary>
        /// Refused, with a logged error, when an index passes the vertices already set.
        /// </summary>
        public int[] triangles
        {
            get { return indices; }
            set
            {
                if (value.Any(index => index < 0 || index >= vertices.Length))
                {
                    Debug.LogError("Failed setting triangles: some indices reference vertices past the " + vertices.Length + " set.");
                    return;
                }
                indices = value;
            }
        }

        internal static Mesh Cube()
        {
            Mesh cube = new Mesh();
            // These are eight shared corners taken from the bits of i: bit 0 gives x, bit 1 gives
            // y and bit 2 gives z, so i = 5 gives (0.5, -0.5, 0.5). They have no normals or UVs,
            // whereas Unity's cube has 24 vertices with both.
            cube.vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f)).ToArray();
            cube.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return cube;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = new Material[0];
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshCollider : Component
    {
        public Mesh sharedMesh;
        public bool convex;
    }

    public class BoxCollider : Component
    {
        public bool isTrigger;
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // This always gives a new shader with the given name. Unity returns null for a name it
            // cannot find.
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
        public Shader shader;
        public Texture mainTexture;
        public Color color = Color.white;
        public Vector2 mainTextureScale = new Vector2(1f, 1f);

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            textureOffsets[name] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            return textureOffsets.GetValueOrDefault(name);
        }
    }

    public enum LODFadeMode
    {
        None
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        public LODFadeMode fadeMode;
        public bool animateCrossFading;
        public float size;

        public void SetLODs(LOD[] lods)
        {
            this.lods = lods;
        }

        public LOD[] GetLODs()
        {
            return lods;
        }

        /// <summary>
        /// Leaves size as it was set, whereas Unity recomputes it from the bounds of the renderers.
        /// </summary>
        public void RecalculateBounds()
        {
        }
    }
}
