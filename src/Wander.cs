/*
 * Steers a rigidbody along a wandering path that stays near the player and turns away from
 * obstacles. Start loops forever, calling setDest and then waiting 2 seconds. FixedUpdate turns
 * toward the chosen heading, recomputes it with setFlee and obstacleFlee once facing it, and
 * pushes the body along towards at speed maxSpeed.
 */
using UnityEngine;
using System.Collections;

public class Wander : MonoBehaviour {
	public Transform player;

	/// <summary>
	/// Child named "Wanderer"; base of each random target and origin of the obstacle ray.
	/// </summary>
	private Transform sphere;
	Vector3 towards;
	private Quaternion rotate;
	private float maxSpeed = 4;

	// Use this for initialization
	IEnumerator Start () {
		sphere = transform.Find("Wanderer");
		while(true) {
			yield return StartCoroutine(setDest());
			yield return new WaitForSeconds(2);
		}
	}
	
	IEnumerator setDest() {
		// Points from this object to a random spot within one unit of the child.
		towards = sphere.transform.position + Random.onUnitSphere -transform.position;
		towards = setFlee() + towards;
		towards = towards + obstacleFlee();
		Vector3 temp = new Vector3(towards.x, 0, towards.z);
		// A heading steeper than 50 degrees from horizontal has its vertical part cut to a tenth.
		if (Vector3.Angle(temp, towards) > 50) {

			towards.y = towards.y/10;

		}
		rotate = Quaternion.LookRotation(towards.normalized);
		yield break;
	}

	Vector3 setFlee() {
		Vector3 flee = Vector3.zero;
		Vector3 pos = transform.position;
		Vector3 playerPos = player.transform.position;
		// Beyond 20 units from the player on an axis, a pull back is added: player x 0 and own x
		// 25 give flee.x = -15.
		if (pos.x >= 20 + playerPos.x) {
			flee.x = -Mathf.Abs(40 + playerPos.x - pos.x);
		}
		else if (pos.x <= playerPos.x - 20) {
			flee.x = Mathf.Abs(playerPos.x - 40 - pos.x);
		}
		
		if (pos.z >= 20 + playerPos.z) {
			flee.z = -Mathf.Abs(40 + playerPos.z - pos.z);
		}
		else if (pos.z <= playerPos.z - 20) {
			flee.z = Mathf.Abs(playerPos.z - 40 - pos.z);
		}
		
		float height = 24.5f;
		if (pos.y >= height) {
			// y = 30 gives flee.y = -29.
			flee.y = -Mathf.Abs(1 - pos.y);
		}
		return flee;
	}
	
	public Vector3 obstacleFlee() {
		
		Vector3 flee = Vector3.zero;
		RaycastHit hit;
		if (Physics.Raycast(sphere.position, transform.forward, out hit, 20)) {
			// Reflects the child-to-hit vector about the surface normal, for hits within 20 units
			// ahead.
			flee = Vector3.Reflect(hit.point - sphere.position, hit.normal);
		}
		return flee;
	}
	
	void FixedUpdate() {
		// Unity's Quaternion == is approximate, so this runs once the slerp has nearly finished.
		if (transform.rotation == rotate) {
			towards = setFlee() + towards;
			towards = towards + obstacleFlee();
			Vector3 temp = new Vector3(towards.x, 0, towards.z);
			if (Vector3.Angle(temp, towards) > 50) {
				
				towards.y = towards.y/10;
				
			}
			rotate = Quaternion.LookRotation(towards.normalized);
		}
		else {
			transform.rotation = Quaternion.Slerp(transform.rotation, rotate, Time.deltaTime*2);
		}
		GetComponent<Rigidbody>().AddForce(towards);
		// Speed is reset to maxSpeed, 4, every step; a zero velocity stays zero.
		GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity.normalized * maxSpeed;
	}
}
