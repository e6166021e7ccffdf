using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// the fish, copied from the example's prefabs as GenerateFish copies them
public class FishTests {
	// the tiles scene after its first frame, with none of GenerateFish's fish; without ground, nothing stands in a fish's way
	static Program.Scene empty(bool ground) {
		Program.Scene scene = Program.build(true);
		scene.fish.GetComponent<GenerateFish>().fishNumber = 0;
		// Set on the prefabs: Instantiate copies field values, and a reference outside the prefab
		// is kept as it is, so every copy gets the player.
		scene.crab.GetComponent<CrabWander>().player = scene.player.transform;
		scene.wanderingFish.GetComponent<Wander>().player = scene.player.transform;
		scene.flockingFish.GetComponent<Flock>().player = scene.player.transform;
		// One frame first, so the generators have laid the ground before it is taken away.
		Engine.playFrame();
		if (!ground) foreach (GameObject piece in Program.groundPieces()) Object.Destroy(piece);
		return scene;
	}

	static GameObject spawn(GameObject prefab, Vector3 position, Vector3 forward) {
		var fish = (GameObject)Object.Instantiate(prefab);
		fish.transform.position = position;
		fish.transform.rotation = Quaternion.LookRotation(forward);
		return fish;
	}

	// the force of a body's first frame, from rest and without gravity
	static Vector3 firstForce(GameObject fish) => fish.GetComponent<Rigidbody>().velocity / Time.deltaTime;

	[Fact]
	public void fishAreSpawnedRoundThePlayer() {
		Program.Scene scene = Program.build(false);
		Engine.playFrame();
		var generator = scene.fish.GetComponent<GenerateFish>();
		Vector3 p = scene.player.transform.position;
		float floor = generator.hitPoint(scene.crab.transform);
		Assert.Equal(30, generator.getFish().Length);
		Assert.Equal(30, Object.FindObjectsOfType<CrabWander>().Length + Object.FindObjectsOfType<Wander>().Length + Object.FindObjectsOfType<Flock>().Length);
		foreach (GameObject fish in generator.getFish()) {
			Vector3 f = fish.transform.position;
			Assert.InRange(f.x - p.x, -40.1f, 40.1f);
			Assert.InRange(f.z - p.z, -40.1f, 40.1f);
			if (fish.GetComponent<CrabWander>() is CrabWander crab) {
				Assert.Same(scene.player.transform, crab.player);
				Assert.InRange(f.y, floor + 0.31f, floor + 0.35f);
				continue;
			}
			Assert.InRange(f.y, 9.8f, 29.2f);
			if (fish.GetComponent<Wander>() is Wander wander) {
				Assert.Same(scene.player.transform, wander.player);
				Assert.Equal("Fish", fish.name);
			} else Assert.Same(scene.player.transform, fish.GetComponent<Flock>().player);
		}
	}

	// a "Fish" by its own renderer, the others by their "Body"'s
	[Fact]
	public void visibleFishAreAveragedOver1000Frames() {
		Program.Scene scene = Program.build(false);
		Engine.playFrame();
		int visible = 0;
		foreach (GameObject fish in scene.fish.GetComponent<GenerateFish>().getFish()) {
			bool flocking = fish.GetComponent<Flock>() != null;
			(fish.name == "Fish" ? fish : fish.transform.Find("Body").gameObject).GetComponent<MeshRenderer>().isVisible = flocking;
			if (flocking) visible++;
		}
		var output = new System.IO.StringWriter();
		System.IO.TextWriter console = System.Console.Out;
		System.Console.SetOut(output);
		try {
			// FishPerFrame finds the fish in the frame already played, counts the next 1000 and
			// prints on the frame after; 1005 frames reach past that point.
			Engine.play(1005);
		} finally {
			System.Console.SetOut(console);
		}
		// Only flocking fish are visible, so the total is visible × 1000 and the mean prints as
		// that whole number, such as 10.
		Assert.Equal(visible.ToString(), output.ToString().Trim());
	}

	[Fact]
	public void flockingFishSwimAtSpeed4() {
		Program.build(false);
		Engine.play(50);
		Assert.All(Object.FindObjectsOfType<Flock>(), f => Assert.InRange(f.GetComponent<Rigidbody>().velocity.magnitude, 3.8f, 4.2f));
	}

	[Fact]
	public void flockingFishSteerByNeighboursOrWanderAlone() {
		Program.Scene scene = empty(false);
		// a and b are flock-mates side by side; a wall lies ahead of a
		GameObject a = spawn(scene.flockingFish, new Vector3(0, 15, 0), Vector3.forward);
		spawn(scene.flockingFish, new Vector3(3, 15, 0), Vector3.forward);
		var wall = new GameObject("Wall");
		wall.AddComponent<BoxCollider>().size = new Vector3(20, 20, 1);
		wall.transform.position = new Vector3(0, 15, 10);
		GameObject alone = spawn(scene.flockingFish, new Vector3(-30, 15, 0), Vector3.forward);
		GameObject high = spawn(scene.flockingFish, new Vector3(0, 26, -30), Vector3.forward);
		Engine.playFrame();
		// separation -x, cohesion 1.5 x, alignment 2 z, the wall 4 -z
		Vector3 force = firstForce(a);
		Assert.Equal(0.5f, force.x, 3);
		Assert.Equal(0, force.y, 3);
		Assert.Equal(-2, force.z, 3);
		// alone: towards its "Wanderer", give or take a unit
		Assert.Equal(2, firstForce(alone).magnitude, 3);
		Assert.InRange(Vector3.Angle(firstForce(alone), Vector3.forward), 0, 30.01f);
		Assert.True(firstForce(high).y < 0);
	}

	[Fact]
	public void wanderingFishPicksANewHeadingEvery2Seconds() {
		Program.Scene scene = empty(false);
		Rigidbody body = spawn(scene.wanderingFish, new Vector3(0, 10, -15), Vector3.forward).GetComponent<Rigidbody>();
		var changes = new List<int>();
		Vector3 force = Vector3.zero;
		for (int frame = 1; frame <= 210; frame++) {
			Vector3 before = body.velocity;
			Engine.playFrame();
			// This frame's force, taking the velocity before the force as the old heading at speed
			// 4.
			Vector3 now = (body.velocity - before.normalized * 4) / Time.deltaTime;
			// Frame 1 starts from rest, so it isn't checked.
			if (frame > 1) {
				Assert.InRange(body.velocity.magnitude, 3.9f, 4.1f);
				if ((now - force).magnitude > 0.01f) changes.Add(frame);
			}
			force = now;
		}
		Assert.Equal(2, changes.Count);
		// 100 frames at 0.02 s are the 2 seconds.
		Assert.Equal(100, changes[1] - changes[0]);
	}

	// the edges stand round the player, in x and in z: 20 from it for wandering fish and crabs, 50 for flocking fish;
	// a fish 5 beyond one, heading half outwards, is sent back
	[Fact]
	public void fishFleeTheEdgesRoundThePlayer() {
		Program.Scene scene = empty(false);
		Vector3 p = new Vector3(100, 0, 50);
		scene.player.transform.position = p + 3 * Vector3.up;
		GameObject high = spawn(scene.wanderingFish, p + 26 * Vector3.up, Vector3.forward);
		var fish = new List<(GameObject, Vector3)>();
		foreach (Vector3 d in new[] { Vector3.right, -Vector3.right, Vector3.forward, -Vector3.forward })
			foreach ((GameObject prefab, float edge, float y) in new[] { (scene.wanderingFish, 20f, 10f), (scene.flockingFish, 50f, 15f), (scene.crab, 20f, 5f) })
				fish.Add((spawn(prefab, p + (edge + 5) * d + y * Vector3.up, d + new Vector3(d.z, 0, -d.x)), d));
		Engine.playFrame();
		Assert.True(firstForce(high).y < 0);
		// More than 90° from the outward direction means the force points back towards the player.
		Assert.All(fish, f => Assert.True(Vector3.Angle(firstForce(f.Item1), f.Item2) > 90, f.Item1.name + " at " + f.Item1.transform.position));
	}

	static float floor = 0.5f; // the top of the example's tiles

	[Fact]
	public void crabRoamsTheFloor() {
		Program.Scene scene = empty(true);
		GameObject crab = spawn(scene.crab, new Vector3(0, floor + 0.33f, 0), Vector3.forward);
		var heights = new List<float>();
		for (int frame = 0; frame < 300; frame++) {
			Engine.playFrame();
			heights.Add(crab.transform.position.y - floor);
		}
		Assert.InRange(heights.Min(), 0.3f, 0.34f);
		Assert.InRange(heights.Max(), 0.33f, 0.4f);
		Assert.True(new Vector3(crab.transform.position.x, 0, crab.transform.position.z).magnitude > 0.5f);
	}

	[Fact]
	public void crabFollowsALeaderAhead() {
		Program.Scene scene = empty(true);
		GameObject follower = spawn(scene.crab, new Vector3(0, floor + 0.2f, 0), Vector3.forward);
		GameObject leader = spawn(scene.crab, new Vector3(2, floor + 0.2f, 3), Vector3.forward);
		GameObject high = spawn(scene.crab, new Vector3(-10, 3, -10), Vector3.forward);
		Engine.playFrame();
		// the leader, whose neighbour is behind it, roams towards a point on its circle
		Vector3 roam = firstForce(leader);
		Assert.Equal(0.5f, new Vector3(roam.x, 0, roam.z - 1).magnitude, 2);
		// low crabs are lifted; a high one falls
		Assert.Equal(1 - 9.81f * Time.deltaTime, follower.GetComponent<Rigidbody>().velocity.y, 4);
		Assert.Equal(1 - 9.81f * Time.deltaTime, leader.GetComponent<Rigidbody>().velocity.y, 4);
		Assert.Equal(-9.81f * Time.deltaTime, high.GetComponent<Rigidbody>().velocity.y, 4);
		// from the next frame the follower, whose leader is 34° off its way, goes by arrival behind it and separation from it
		Vector3 f = follower.transform.position, l = leader.transform.position;
		Vector3 expected = (l - leader.transform.forward - f).normalized * 2 + (f - l).normalized;
		Vector3 before = follower.GetComponent<Rigidbody>().velocity.normalized * 0.4f;
		Engine.playFrame();
		Vector3 follow = (follower.GetComponent<Rigidbody>().velocity - before) / Time.deltaTime;
		Assert.Equal(expected.x, follow.x, 2);
		Assert.Equal(expected.z, follow.z, 2);
	}

	// the leg's turn about its knee, in degrees
	static float legAngle(Transform leg) => 2 * System.MathF.Atan2(leg.localRotation.x, leg.localRotation.w) * 180 / System.MathF.PI;

	[Fact]
	public void crabLegsSwingAboutTheirKnees() {
		Program.Scene scene = empty(true);
		Transform crab = spawn(scene.crab, new Vector3(0, floor + 0.33f, 0), Vector3.forward).transform, leg = crab.Find("Leg");
		// where the knee stands on the crab
		System.Func<Vector3> knee = () => Quaternion.Inverse(crab.rotation) * (leg.Find("Knee").position - crab.position);
		Vector3 kneeAtStart = knee();
		var swings = new List<float> { 0 };
		float last = -30; // the stance, before the first swing
		for (int frame = 0; frame < 400; frame++) {
			Engine.playFrame();
			float step = legAngle(leg) - last;
			last = legAngle(leg);
			if (step == 0) continue;
			// A change of sign starts a new swing.
			if (swings[^1] != 0 && step > 0 != swings[^1] > 0) swings.Add(0);
			swings[^1] += step;
		}
		Assert.True(swings.Count > 4);
		Assert.Equal(0, (knee() - kneeAtStart).magnitude, 3);
		// Each whole swing, alternating in sign, turns 60 to 61.6 degrees; the last one may be cut
		// short by the loop's end, so it isn't checked.
		for (int i = 0; i < swings.Count - 1; i++) Assert.InRange(swings[i] * (i % 2 == 0 ? 1 : -1), 60, 61.6f);
	}

	[Fact]
	public void flockingFishBodySwims() {
		Program.Scene scene = empty(false);
		Transform body = spawn(scene.flockingFish, new Vector3(0, 15, 0), Vector3.forward).transform.Find("Body");
		var angles = new List<float>();
		for (int frame = 0; frame < 90; frame++) {
			Engine.playFrame();
			angles.Add(2 * System.MathF.Atan2(body.localRotation.y, body.localRotation.w) * 180 / System.MathF.PI);
		}
		// Indices 29, 59 and 89 are 30 frames (0.6 s) apart: 15° out, straight, then 15° again.
		Assert.Equal(15, angles[29], 2);
		Assert.Equal(0, angles[59], 2);
		Assert.Equal(15, angles[89], 2);
		Assert.Equal(15, angles.Max(), 2);
	}
}
