/*
 * Steers one fish with flocking rules on each physics step. Every FixedUpdate first rebuilds the
 * neighbor list through findNeighbors, and the force methods then read that list. With no
 * neighbors, the fish heads toward its Wanderer child plus random jitter. Otherwise it blends
 * separation, cohesion, alignment, boundary flee and obstacle flee. The combined force sets a
 * slerped rotation and is applied to the rigidbody, whose speed is then reset to 4.
 */
using UnityEngine;
using System.Collections.Generic;

public class Flock : MonoBehaviour {
	public Transform player;
	private float searchRadius = 10;
	private float searchAngle = 120;
	private float maxSpeed = 2;
	
	private Collider[] neighbors;
	private List<Rigidbody> fish = new List<Rigidbody>();
	private Vector3 flockForce;
	private Quaternion rotate;
	private Transform sphere;

	// Use this for initialization
	void Start () {
		flockForce = Vector3.zero;
		rotate = transform.rotation;
		sphere = transform.Find("Wanderer");
	}
	
	/// <summary>
	/// Keeps rigidbodies within 10 units that carry Flock, lie at most 120 degrees off the
	/// direction to the Wanderer child, and are not this fish. Contains drops a body that is
	/// reached through several colliders.
	/// </summary>
	public void findNeighbors(){
		fish.Clear();
		neighbors = Physics.OverlapSphere(transform.position, searchRadius);
		Vector3 towardsSphere = sphere.position - transform.position;
		Rigidbody rb;
		foreach(Collider c in neighbors){
			rb = c.attachedRigidbody;
			if(rb == null){
				continue;
			}
			if(rb.gameObject.GetComponent<Flock>() == null){
				continue;
			}
			if(Vector3.Angle(towardsSphere, rb.transform.position - transform.position) > searchAngle){
				continue;
			}
			if(!fish.Contains(rb) && rb != GetComponent<Rigidbody>()){
				fish.Add(rb);
			}
		}
	}
	
	//separation http://gamedevelopment.tutsplus.com/tutorials/the-three-simple-rules-of-flocking-behaviors-alignment-cohesion-and-separation--gamedev-3444
	public Vector3 separationForce(){
		Vector3 force = Vector3.zero;
		Vector3 towards; 
		foreach(Rigidbody r in fish){
			towards = transform.position - r.transform.position;
			// Each neighbor adds a unit push away weighted by inverse distance, so a fish 0.5 away
			// counts four times as much as one 2 away.
			force += towards.normalized * (1f / towards.magnitude);
		}
		return force.normalized;
	}
	
	//cohesion http://gamedevelopment.tutsplus.com/tutorials/the-three-simple-rules-of-flocking-behaviors-alignment-cohesion-and-separation--gamedev-3444
	public Vector3 cohesionForce(){
		Vector3 force = Vector3.zero;
		Vector3 towards = Vector3.zero;
		foreach(Rigidbody r in fish){
			towards += r.transform.position;
		}
		// FixedUpdate calls this only when fish.Count is nonzero, so the division has a valid
		// count.
		towards /= fish.Count;
		force = towards - transform.position;
		return force.normalized;
	}
	
	//alignment http://gamedevelopment.tutsplus.com/tutorials/the-three-simple-rules-of-flocking-behaviors-alignment-cohesion-and-separation--gamedev-3444
	public Vector3 alignmentForce(){
		Vector3 force = Vector3.zero;
		Vector3 towards = Vector3.zero;
		foreach(Rigidbody r in fish){
			towards += r.transform.forward;
		}
		towards /= fish.Count;
		force = towards.normalized;
		return force;
	}
	
	private Vector3 setFlee(){
		Vector3 flee = Vector3.zero;
		Vector3 pos = transform.position;
		Vector3 playerPos = player.transform.position;
		// Beyond 50 units from the player on x or z, the fish is pushed back toward the player.
		// For example, with the player at x 0 and the fish at 55, flee.x is -5 before normalizing.
		if(pos.x >= 50 + playerPos.x){
			flee.x = -Mathf.Abs((60+playerPos.x) - pos.x);
		}else if(pos.x <= playerPos.x - 50){
			flee.x = Mathf.Abs((playerPos.x - 60) - pos.x);
		}
		if(pos.z >= 50 + playerPos.z){
			flee.z = -Mathf.Abs((60+playerPos.z) - pos.z);
		}else if(pos.z <= playerPos.z - 50){
			flee.z = Mathf.Abs((playerPos.z - 60) - pos.z);
		}
		float height = 24.5f;
		// Above 24.5, the y component points down.
		if(pos.y >= height){
			flee.y = -Mathf.Abs(1-pos.y); 
		}
		return flee.normalized;
	}
	
	public Vector3 obstacleFlee(){
		Vector3 force = Vector3.zero;
		RaycastHit hit;
		float distance = 30;
		// Casts 30 units from the Wanderer child along forward, ignores hits on current neighbors,
		// and reflects the hit offset about the surface normal.
		if (Physics.Raycast (sphere.position, transform.forward, out hit, distance) && !fish.Contains(hit.rigidbody)) {
			force = Vector3.Reflect(hit.point - sphere.position, hit.normal);
		}
		return force.normalized;
	}
	
	//Use FixedUpdate to ensure that it is called at a fixed rate, so that the movement is consistent between
	//rigidbody calls
	void FixedUpdate () {
		findNeighbors();
		if(fish.Count == 0){
			Vector3 randomMove = (sphere.position + Random.onUnitSphere - transform.position).normalized + setFlee() + obstacleFlee();
			Vector3 noY = new Vector3(randomMove.x, 0, randomMove.z);
			// Damps steep climbs: for (1, 2, 0) the angle to horizontal is about 63 degrees, so y
			// becomes 0.2.
			if(Vector3.Angle(noY, randomMove) > 50){
				randomMove.y /= 10; 
			}
			flockForce = randomMove * maxSpeed;
		} else {
			//Combines all the steering forces
			flockForce = separationForce() + 1.5f * cohesionForce() + 2 * alignmentForce() + 0.5f * setFlee() 
				+ 4 * obstacleFlee();
			Vector3 noY = new Vector3(flockForce.x, 0, flockForce.z);
			if(Vector3.Angle(noY, flockForce) > 50){
				flockForce.y /= 10; 
			}
		}
		rotate = Quaternion.LookRotation(flockForce.normalized);
		transform.rotation = Quaternion.Slerp(transform.rotation, rotate, Time.deltaTime * 2); //lerps
		GetComponent<Rigidbody>().AddForce(flockForce);
		// Normalizing after AddForce fixes the speed at 4 on every step, whatever the forces add
		// up to.
		GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity.normalized*4; //we don't want fish going too fast

	}
}
