// The program's start. It does Unity's part and no more: builds in code the scene the scripts expect
// (player, light, ground, fish and their prefabs, with blank art), plays its frames and prints what happened.
// Arguments: `tiles` for TileGenerator's ground instead of TerrainGenerator's, then the number of frames.
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program {
	public class Scene {
		public GameObject player, light, ground, fish;
		public GameObject crab, wanderingFish, flockingFish; // the prefabs
		public Vector3 start;
	}

	// the scene, as Unity would load it
	public static Scene build(bool tiles) {
		// Engine.reset empties the static object list and the frame clock, so build can run again
		// in the same process, as each test does, without objects from an earlier scene.
		Engine.reset();
		var scene = new Scene { player = new GameObject("Player"), light = new GameObject("Light") };
		// The tests step the player one piece size away from this start, and the route squares
		// start from it.
		scene.start = tiles ? new Vector3(0, 3, 0) : new Vector3(50, 3, 50);
		scene.player.transform.position = scene.start;
		scene.light.AddComponent<RotateLight>();

		scene.ground = new GameObject("Ground");
		if (tiles) {
			var tileGenerator = scene.ground.AddComponent<TileGenerator>();
			tileGenerator.player = scene.player;
			// Each tile is a 10 by 1 by 10 box. tilePrefabs must already have at least five slots,
			// or the index throws. prefab() takes each box out of the scene, so only its copies
			// are live.
			for (int i = 0; i < 5; i++) tileGenerator.tilePrefabs[i] = prefab(box("Tile" + i, new Vector3(10, 1, 10)));
		} else {
			var terrainGenerator = scene.ground.AddComponent<TerrainGenerator>();
			terrainGenerator.texture = new Texture2D();
			terrainGenerator.normal = new Texture2D();
			terrainGenerator.mat = new Material();
			terrainGenerator.player = scene.player;
			for (int i = 0; i < 5; i++) {
				GameObject rock = box("Rock" + i, new Vector3(1, 1, 1));
				// Rocks grow with i: i = 0 gives 1 by 1 by 1, and i = 4 gives 5 by 3 by 5.
				rock.transform.localScale = new Vector3(1 + i, 1 + i / 2f, 1 + i);
				terrainGenerator.terrainObjects[i] = prefab(rock);
			}
		}

		// a crab: legs that swing about their knees, a circle ahead that it walks towards
		scene.crab = body("Crab", true);
		scene.crab.AddComponent<BoxCollider>().size = new Vector3(1, 0.5f, 1);
		scene.crab.AddComponent<CrabWander>();
		child(scene.crab, "Circle", new Vector3(0, 0, 1));
		child(scene.crab, "Body", Vector3.zero).AddComponent<MeshRenderer>();
		for (int i = 0; i < 4; i++) {
			float side = i < 2 ? -1 : 1;
			// Legs 0 and 1 go on the -x side and legs 2 and 3 on the +x side. On each side, one
			// leg is at z 0.25 and one at -0.25.
			GameObject leg = child(scene.crab, "Leg", new Vector3(0.7f * side, -0.2f, i % 2 == 0 ? 0.25f : -0.25f));
			// The knee's position is a world position. Adding the leg's world position places it
			// 0.2 outwards and 0.2 up from its leg.
			leg.AddComponent<CrabLeg>().kneeJoint = child(leg, "Knee", leg.transform.position + new Vector3(0.2f * side, 0.2f, 0)).transform;
		}
		// The crab moves only after all its parts are attached. Until then it sits at the origin,
		// so the world positions given to child() equal positions on the crab. The parts then move
		// with it.
		scene.crab.transform.position = new Vector3(0, 1.5f, 0);

		scene.wanderingFish = body("WanderingFish", false);
		scene.wanderingFish.AddComponent<SphereCollider>();
		scene.wanderingFish.AddComponent<MeshRenderer>();
		scene.wanderingFish.AddComponent<Wander>();
		child(scene.wanderingFish, "Wanderer", new Vector3(0, 0, 2));

		scene.flockingFish = body("FlockingFish", false);
		scene.flockingFish.AddComponent<SphereCollider>();
		scene.flockingFish.AddComponent<Flock>();
		child(scene.flockingFish, "Wanderer", new Vector3(0, 0, 2));
		GameObject fishBody = child(scene.flockingFish, "Body", Vector3.zero);
		fishBody.AddComponent<MeshRenderer>();
		fishBody.AddComponent<Swim>();

		scene.fish = new GameObject("Fish");
		var generateFish = scene.fish.AddComponent<GenerateFish>();
		// Until this line the three fish are live objects in the scene. prefab() takes each one
		// out, so only GenerateFish's copies run scripts and collide.
		generateFish.prefabs = new[] { prefab(scene.crab), prefab(scene.wanderingFish), prefab(scene.flockingFish) };
		generateFish.fishNumber = 30;
		generateFish.player = scene.player.transform;
		scene.fish.AddComponent<FishPerFrame>().fishContainer = scene.fish;
		return scene;
	}

	static GameObject prefab(GameObject go) {
		Engine.prefab(go);
		return go;
	}

	static GameObject box(string name, Vector3 size) {
		var go = new GameObject(name);
		go.AddComponent<BoxCollider>().size = size;
		return go;
	}

	static GameObject body(string name, bool gravity) {
		var go = new GameObject(name);
		go.AddComponent<Rigidbody>().useGravity = gravity;
		return go;
	}

	/// <summary>
	/// The position is set before the parent. Because the parent setter keeps the world pose,
	/// position is a world position, not one relative to the parent.
	/// </summary>
	static GameObject child(GameObject parent, string name, Vector3 position) {
		var go = new GameObject(name);
		go.transform.position = position;
		go.transform.parent = parent.transform;
		return go;
	}

	// the player swims a square again and again: north, west, south, east, 170 each at 0.5 a frame
	public static Vector3 route(Vector3 start, int frame) {
		// Each leg covers 170 units at 0.5 per frame, which is 340 frames. A whole lap takes 1360
		// frames.
		Vector3[] legs = { Vector3.forward, -Vector3.right, -Vector3.forward, Vector3.right };
		float along = frame * 0.5f % 680;
		Vector3 position = start;
		// Full legs are added first, then the part of the current leg already travelled. For
		// example, frame 500 gives along 250: the first leg adds 170 north, the second adds 80
		// west, and the result is start + (-80, 0, 170). Because along is below 680, i never
		// passes 3.
		for (int i = 0; along > 0; i++, along -= 170) position += legs[i] * System.MathF.Min(along, 170);
		return position;
	}

	// the terrains or tiles now in the scene
	public static GameObject[] groundPieces() => Object.FindObjectsOfType<Collider>()
		.Where(c => c is TerrainCollider || c.gameObject.name.StartsWith("Tile")).Select(c => c.gameObject).ToArray();

	// ground under the player, by a ray down 5 as the generators cast
	public static bool groundUnder(GameObject player) {
		GameObject[] pieces = groundPieces();
		// Only hits on a ground piece count. A hit on a fish or a rock collider does not.
		return Physics.RaycastAll(player.transform.position, -Vector3.up, 5).Any(h => pieces.Contains(h.collider.gameObject));
	}

	static void report(Scene scene, int frame) {
		Vector3 p = scene.player.transform.position;
		GameObject[] pieces = groundPieces();
		System.Console.WriteLine($"frame {frame}: player {p}, ground under it: {(groundUnder(scene.player) ? "yes" : "no")}");
		System.Console.WriteLine($"  ground: {pieces.Length} pieces, x {pieces.Min(g => g.transform.position.x)}..{pieces.Max(g => g.transform.position.x)}, "
			+ $"z {pieces.Min(g => g.transform.position.z)}..{pieces.Max(g => g.transform.position.z)}");
		kind("crabs", Object.FindObjectsOfType<CrabWander>(), p);
		kind("wandering fish", Object.FindObjectsOfType<Wander>(), p);
		kind("flocking fish", Object.FindObjectsOfType<Flock>(), p);
		Vector3 f = scene.light.transform.forward;
		// Atan2(x, z) measures the heading from +z towards +x. Adding 360 before the modulo maps
		// it into 0 to 360; for example, forward (1, 0, 0) prints 90.0.
		System.Console.WriteLine($"  light: {(System.MathF.Atan2(f.x, f.z) * 180 / System.MathF.PI + 360) % 360:F1} degrees about y");
	}

	static void kind(string name, MonoBehaviour[] fish, Vector3 player) {
		if (fish.Length == 0) {
			System.Console.WriteLine($"  {name}: 0");
			return;
		}
		// Each counted fish must carry a Rigidbody, because its velocity is read here.
		System.Console.WriteLine($"  {name}: {fish.Length}, mean height {fish.Average(f => f.transform.position.y):F2}, "
			+ $"speed {fish.Average(f => f.GetComponent<Rigidbody>().velocity.magnitude):F2}, distance from the player {fish.Average(f => (f.transform.position - player).magnitude):F1}");
	}

	public static void Main(string[] args) {
		// The invariant culture makes the report print decimals with a point on any machine.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Scene scene = build(args.Length > 0 && args[0] == "tiles");
		// With no second argument the run lasts 2000 frames. A second argument that is not an
		// integer makes int.Parse throw.
		int frames = args.Length > 1 ? int.Parse(args[1]) : 2000;
		for (int frame = 1; frame <= frames; frame++) {
			// The player moves before the frame, so every script sees its new position in that
			// frame.
			scene.player.transform.position = route(scene.start, frame);
			Engine.playFrame();
			if (frame % 250 == 0) report(scene, frame);
		}
	}
}
