// Stand-in for Unity's terrain: a heightmap of 0..1 samples ([y, x]) scaled by the terrain's size,
// sampled bilinearly in world units, with the splat maps and layers held as given.
using System;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public Material materialTemplate;

        public static Terrain activeTerrain
        {
            get
            {
                foreach (GameObject gameObject in EngineHost.ActiveObjects())
                {
                    Terrain terrain = gameObject.GetComponent<Terrain>();
                    if (terrain != null && terrain.enabled)
                    {
                        return terrain;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The height at the world position's x and z, measured from the terrain's own height.
        /// </summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            Vector3 local = worldPosition - transform.position;
            return terrainData.GetInterpolatedHeight(Mathf.Clamp01(local.x / terrainData.size.x), Mathf.Clamp01(local.z / terrainData.size.z));
        }
    }

    public class TerrainCollider : Component
    {
        public TerrainData terrainData;
    }

    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture;
        public Vector2 tileSize;
    }

    public class TerrainData : Object
    {
        float[,] heights = new float[33, 33];
        float[,,] alphamaps = new float[0, 0, 0];
        public Vector3 size;
        public int alphamapResolution = 512;
        public TerrainLayer[] terrainLayers = new TerrainLayer[0];

        /// <summary>
        /// Setting it makes a new flat heightmap of that many samples a side.
        /// </summary>
        public int heightmapResolution
        {
            get { return heights.GetLength(0); }
            set { heights = new float[value, value]; }
        }

        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            for (int y = 0; y < values.GetLength(0); y++)
            {
                for (int x = 0; x < values.GetLength(1); x++)
                {
                    heights[yBase + y, xBase + x] = values[y, x];
                }
            }
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            float[,] values = new float[height, width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    values[y, x] = heights[yBase + y, xBase + x];
                }
            }
            return values;
        }

        /// <summary>
        /// The height in world units at normalised coordinates, blended between the four samples
        /// around them.
        /// </summary>
        public float GetInterpolatedHeight(float x, float y)
        {
            int last = heightmapResolution - 1;
            float fx = Mathf.Clamp01(x) * last;
            float fy = Mathf.Clamp01(y) * last;
            int x0 = Math.Min((int)fx, last - 1);
            int y0 = Math.Min((int)fy, last - 1);
            float tx = fx - x0;
            float ty = fy - y0;
            float bottom = heights[y0, x0] + (heights[y0, x0 + 1] - heights[y0, x0]) * tx;
            float top = heights[y0 + 1, x0] + (heights[y0 + 1, x0 + 1] - heights[y0 + 1, x0]) * tx;
            return (bottom + (top - bottom) * ty) * size.y;
        }

        /// <summary>
        /// Holds the splat weights as given; the scripts set the whole map at once.
        /// </summary>
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            alphamaps = map;
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            float[,,] map = new float[height, width, alphamaps.GetLength(2)];
            for (int row = 0; row < height; row++)
            {
                for (int column = 0; column < width; column++)
                {
                    for (int layer = 0; layer < alphamaps.GetLength(2); layer++)
                    {
                        map[row, column, layer] = alphamaps[y + row, x + column, layer];
                    }
                }
            }
            return map;
        }
    }
}
