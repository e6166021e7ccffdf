using UnityEngine;

public class RotateLight : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// 2.5 degrees per second about world up, one full turn every 144 seconds.
		transform.Rotate(0,Time.deltaTime*2.5f,0,Space.World);
	}
}
