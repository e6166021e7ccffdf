// Stands in for the Unity engine: terrains, meshes and the blank art the scripts hand on (textures,
// materials, renderers). Nothing is drawn; there are no cameras, so Renderer.isVisible is a plain value.
using System;

namespace UnityEngine {
	public class Texture2D : Object {
		public void Apply(bool updateMipmaps) { }
	}

	public class Material : Object { }

	public class SplatPrototype {
		public Texture2D texture, normalMap;
		public Vector2 tileOffset, tileSize;
	}

	public class TerrainData : Object {
		public Vector3 size = new Vector3(1, 1, 1);
		public SplatPrototype[] splatPrototypes;
		float[,] heights = new float[33, 33];

		public int heightmapWidth => heights.GetLength(1);
		public int heightmapHeight => heights.GetLength(0);

		// heights[y, x], y along z
		public float[,] GetHeights(int xBase, int yBase, int width, int height) {
			var h = new float[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++) h[y, x] = heights[yBase + y, xBase + x];
			return h;
		}

		// heights are kept within 0..1, as Unity's normalised heightmaps are
		public void SetHeights(int xBase, int yBase, float[,] h) {
			for (int y = 0; y < h.GetLength(0); y++)
				for (int x = 0; x < h.GetLength(1); x++) heights[yBase + y, xBase + x] = Math.Clamp(h[y, x], 0f, 1f);
		}

		// the surface's height over the point x, z of the terrain, scaled by size
		internal float height(float x, float z) {
			float u = Math.Clamp(x / size.x, 0, 1) * (heightmapWidth - 1), v = Math.Clamp(z / size.z, 0, 1) * (heightmapHeight - 1);
			int i = Math.Min((int)u, heightmapWidth - 2), j = Math.Min((int)v, heightmapHeight - 2);
			float fu = u - i, fv = v - j;
			float near = heights[j, i] * (1 - fu) + heights[j, i + 1] * fu, far = heights[j + 1, i] * (1 - fu) + heights[j + 1, i + 1] * fu;
			return (near * (1 - fv) + far * fv) * size.y;
		}
	}

	public class Terrain : Component {
		public static Terrain activeTerrain;
		public TerrainData terrainData;
		public int heightmapMaximumLOD;

		// a GameObject "Terrain" with a Terrain and a TerrainCollider
		public static GameObject CreateTerrainGameObject(TerrainData assignTerrain) {
			var go = new GameObject("Terrain");
			activeTerrain = go.AddComponent<Terrain>();
			activeTerrain.terrainData = assignTerrain;
			go.AddComponent<TerrainCollider>().terrainData = assignTerrain;
			return go;
		}

		public float SampleHeight(Vector3 worldPosition) =>
			terrainData.height(worldPosition.x - transform.position.x, worldPosition.z - transform.position.z);
	}

	public class Mesh : Object {
		public Vector3[] vertices, normals;
		public Vector2[] uv;
		public int[] triangles;
		internal Vector3 min, max;

		public void RecalculateBounds() {
			min = max = vertices[0];
			foreach (Vector3 v in vertices) {
				min = new Vector3(MathF.Min(min.x, v.x), MathF.Min(min.y, v.y), MathF.Min(min.z, v.z));
				max = new Vector3(MathF.Max(max.x, v.x), MathF.Max(max.y, v.y), MathF.Max(max.z, v.z));
			}
		}
	}

	public class MeshFilter : Component {
		public Mesh mesh;
	}

	public class Renderer : Component {
		public Material material;
		public bool isVisible = true;
	}

	public class MeshRenderer : Renderer { }
}
