using System.Linq;
using UnityEngine;
using Xunit;

// the scene and the engine's loop are shared: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SceneTests {
	[Fact]
	public void lightTurnsAboutTheWorldsUpAxis() {
		Program.Scene scene = Program.build(false);
		scene.light.transform.Rotate(new Vector3(30, 0, 0));
		Vector3 before = scene.light.transform.forward;
		Engine.play(100);
		Vector3 after = scene.light.transform.forward;
		Assert.Equal(before.y, after.y, 4);
		Assert.Equal(5f, Vector3.Angle(new Vector3(before.x, 0, before.z), new Vector3(after.x, 0, after.z)), 2);
	}
}
