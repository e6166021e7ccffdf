/*
 * Tests that build the example's scene with Program.build, play its frames through Engine, and
 * check what the ground generators and the rotating light leave in the scene. assertCentred finds
 * the ground piece under the player with the same downward ray of 5 that the example uses, then
 * checks that the grid of pieces is centred on it. assertBuilt checks one terrain's heightmap
 * border, splat textures and attached objects. Each test builds a fresh scene, since Engine and
 * the object list are static and shared.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// the scene and the engine's loop are shared: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// the ground and the light, in the scene the example builds
public class SceneTests {
	// the ground pieces lie round the one under the player, (2 half + 1) a side, size apart
	static void assertCentred(GameObject player, int half, float size) {
		GameObject[] pieces = Program.groundPieces();
		// First throws when no ground piece lies within 5 below the player, and that fails the
		// test.
		GameObject under = Physics.RaycastAll(player.transform.position, -Vector3.up, 5).Select(h => h.collider.gameObject).First(pieces.Contains);
		Vector3 c = under.transform.position;
		// Positions are counted as distinct strings, so two pieces at the same spot count once.
		// half 5 expects 121 places and half 1 expects 9.
		Assert.Equal((2 * half + 1) * (2 * half + 1), pieces.Select(g => g.transform.position.ToString()).Distinct().Count());
		// For example, with tiles, a centre piece at x 0, half 5 and size 10, the pieces must span
		// x from -50 to 50.
		Assert.Equal(c.x - half * size, pieces.Min(g => g.transform.position.x), 2);
		Assert.Equal(c.x + half * size, pieces.Max(g => g.transform.position.x), 2);
		Assert.Equal(c.z - half * size, pieces.Min(g => g.transform.position.z), 2);
		Assert.Equal(c.z + half * size, pieces.Max(g => g.transform.position.z), 2);
	}

	// a 33×33 heightmap with its border at 1, the splat textures, and 50 objects on it
	static void assertBuilt(Terrain t, TerrainGenerator generator) {
		float[,] h = t.terrainData.GetHeights(0, 0, 33, 33);
		for (int i = 0; i < 33; i++)
			Assert.True(h[0, i] == 1 && h[32, i] == 1 && h[i, 0] == 1 && h[i, 32] == 1);
		Assert.Same(generator.texture, t.terrainData.splatPrototypes[0].texture);
		Assert.Same(generator.normal, t.terrainData.splatPrototypes[0].normalMap);
		// Only boxes parented to this terrain count, so rocks on the neighbouring terrains are
		// kept apart.
		Collider[] objects = Object.FindObjectsOfType<BoxCollider>().Where(b => b.transform.parent == t.transform).ToArray();
		Assert.Equal(50, objects.Length);
		Assert.All(objects, o => Assert.InRange(o.transform.position.x - t.transform.position.x, 0, 100));
	}

	[Fact]
	public void terrainsAreBuiltWithTheirObjects() {
		Program.Scene scene = Program.build(false);
		Engine.playFrame();
		Terrain[] terrains = Object.FindObjectsOfType<Terrain>();
		// Three distinct x values and three distinct z values describe a 3 by 3 block of terrains
		// around the one at the origin.
		Assert.Equal(new[] { -100f, 0, 100 }, terrains.Select(t => t.transform.position.x).Distinct().OrderBy(x => x));
		Assert.Equal(new[] { -100f, 0, 100 }, terrains.Select(t => t.transform.position.z).Distinct().OrderBy(z => z));
		Assert.All(terrains, t => assertBuilt(t, scene.ground.GetComponent<TerrainGenerator>()));
		// without noise, diamond-square reaches every point of the map from its four corners
		float[,] heights = new float[33, 33];
		// The four corners are set to 1 and the last argument is 0. Every other point then gets
		// its height only from averaging, so any point left at 0 would mean it was never reached.
		heights[0, 0] = heights[0, 32] = heights[32, 0] = heights[32, 32] = 1;
		heights = scene.ground.GetComponent<TerrainGenerator>().diamondSquare(heights, 0, 0, 33, 0);
		Assert.All(heights.Cast<float>(), h => Assert.True(h > 0));
	}

	[Fact]
	public void tilesAreBuiltRoundThePlayer() {
		Program.Scene scene = Program.build(true);
		Engine.playFrame();
		assertCentred(scene.player, 5, 10);
		GameObject[] tiles = Program.groundPieces();
		// The tile at the origin is a copy of the first prefab.
		Assert.Equal("Tile0(Clone)", tiles.Single(t => t.transform.position.magnitude < 0.01f).name);
		// Each tile is turned about y by a multiple of 90 degrees, so its forward vector has one
		// horizontal component of magnitude 1.
		Assert.All(tiles, t => Assert.Equal(1, System.MathF.Max(System.MathF.Abs(t.transform.forward.x), System.MathF.Abs(t.transform.forward.z)), 3));
	}

	// a step onto each of the eight pieces round the centre
	[Theory]
	[InlineData(false, 0, 1)] [InlineData(false, 0, -1)] [InlineData(false, 1, 0)] [InlineData(false, -1, 0)]
	[InlineData(false, 1, 1)] [InlineData(false, -1, 1)] [InlineData(false, 1, -1)] [InlineData(false, -1, -1)]
	[InlineData(true, 0, 1)] [InlineData(true, 0, -1)] [InlineData(true, 1, 0)] [InlineData(true, -1, 0)]
	[InlineData(true, 1, 1)] [InlineData(true, -1, 1)] [InlineData(true, 1, -1)] [InlineData(true, -1, -1)]
	public void groundFollowsAStep(bool tiles, int x, int z) {
		Program.Scene scene = Program.build(tiles);
		float size = tiles ? 10 : 100;
		// For example, tiles with x 1 and z -1 move the player from (0, 3, 0) to (10, 3, -10)
		// before the first frame.
		scene.player.transform.position = scene.start + new Vector3(x * size, 0, z * size);
		Engine.playFrame();
		assertCentred(scene.player, tiles ? 5 : 1, size);
		if (!tiles) Assert.All(Object.FindObjectsOfType<Terrain>(), t => assertBuilt(t, scene.ground.GetComponent<TerrainGenerator>()));
	}

	// the example's square route: every piece is crossed in every direction, many times in a row
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void groundStaysUnderThePlayerAllRound(bool tiles) {
		Program.Scene scene = Program.build(tiles);
		// 1360 frames make one whole lap of route, so the player ends where it started and each
		// leg lasts 340 frames.
		for (int frame = 1; frame <= 1360; frame++) {
			scene.player.transform.position = Program.route(scene.start, frame);
			Engine.playFrame();
			Assert.True(Program.groundUnder(scene.player), $"no ground under the player at frame {frame}");
		}
		assertCentred(scene.player, tiles ? 5 : 1, tiles ? 10 : 100);
	}

	[Fact]
	public void seascapeIsAMeshWithCollider() {
		Program.Scene scene = Program.build(false);
		var generator = scene.ground.GetComponent<TerrainGenerator>();
		// The seascape is built directly, without playing a frame, so no terrain from the frame
		// loop is present and the single MeshFilter belongs to it.
		generator.initializeSeascape();
		MeshFilter filter = Object.FindObjectsOfType<MeshFilter>().Single();
		Assert.Equal("Terrain", filter.gameObject.name);
		// 1089 vertices form a 33 by 33 grid. Its 32 by 32 squares give 2048 triangles, which need
		// 6144 indices.
		Assert.Equal(1089, filter.mesh.vertices.Length);
		Assert.Equal(2048 * 3, filter.mesh.triangles.Length);
		Assert.All(filter.mesh.triangles, i => Assert.InRange(i, 0, 1088));
		Assert.Same(generator.mat, filter.GetComponent<MeshRenderer>().material);
		Assert.Same(filter.mesh, filter.GetComponent<MeshCollider>().sharedMesh);
	}

	[Fact]
	public void lightTurnsAboutTheWorldsUpAxis() {
		Program.Scene scene = Program.build(false);
		// The 30-degree tilt about x keeps forward off the vertical axis, so it has a horizontal
		// part whose turn can be measured.
		scene.light.transform.Rotate(new Vector3(30, 0, 0));
		Vector3 before = scene.light.transform.forward;
		Engine.play(100);
		Vector3 after = scene.light.transform.forward;
		Assert.Equal(before.y, after.y, 4);
		// 5 degrees over 100 frames of 0.02 seconds is 0.05 degrees per frame, or 2.5 degrees per
		// second. y stays the same, which shows the turn is about the world's up axis.
		Assert.Equal(5f, Vector3.Angle(new Vector3(before.x, 0, before.z), new Vector3(after.x, 0, after.z)), 2);
	}
}
