/*
 * Swings the leg back and forth about its knee forever, driven by a coroutine started in Start.
 * The leg is first tilted 30 degrees one way, then each pivot coroutine turns it about 60 degrees,
 * so it sweeps between the two tilts around the knee.
 */
using UnityEngine;

public class CrabLeg : MonoBehaviour {
	public Transform kneeJoint;
	bool wentLeft = false;
	Vector3 pivot;
	Vector3 startAngle;
	
	// Use this for initialization
	System.Collections.IEnumerator Start () {
		//RotateAround adopted from http://docs.unity3d.com/ScriptReference/Transform.RotateAround.html
		pivot = kneeJoint.position;
		startAngle = Vector3.down;
		
		// alter initial stance
		transform.RotateAround(pivot, -kneeJoint.right, 30f);
		
		// Each StartCoroutine is yielded on, so the right swing starts only after the left one has
		// passed 60 degrees.
		while (true) {
			yield return StartCoroutine(pivotLeft());
			yield return StartCoroutine(pivotRight());
		}
	}
	
	System.Collections.IEnumerator pivotLeft()
	{
		// http://stackoverflow.com/questions/5197094/unity3d-transform-rotatearound-back-and-forth-animation
		float angle = 0;
		
		while(angle < 60f) {
			pivot = kneeJoint.position;
			// Integer Random.Range excludes its upper bound, so the rate is 70 to 78 degrees per
			// second, and the last step may overshoot 60 slightly.
			float temp = Time.deltaTime * Random.Range(35,40) * 2;
			transform.RotateAround(pivot, kneeJoint.right, temp);
			angle += temp;
			yield return null;
		}
	}
	
	System.Collections.IEnumerator pivotRight()
	{
		// http://stackoverflow.com/questions/5197094/unity3d-transform-rotatearound-back-and-forth-animation
		float angle = 0;
		
		while(angle < 60f) {
			pivot = kneeJoint.position;
			float temp = Time.deltaTime * Random.Range(35,40) * 2;
			transform.RotateAround(pivot, -kneeJoint.right, temp);
			angle += temp;
			yield return null;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
