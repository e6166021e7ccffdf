using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Crab steering on a Rigidbody. It wanders toward a point near the child "Circle" until a crab
/// ahead of it is taken as leader, then it follows that leader.
/// </summary>
public class CrabWander : MonoBehaviour {
	public Transform player;
	private float height = 0.33f;
	private float maxSpeed = 0.4f;
	private float stoppingRadius = 0.5f;
	private Transform circle;
	private Transform leader;
	private Quaternion rotate;
	private Vector3 towards;

	// Use this for initialization
	IEnumerator Start () {
		circle = transform.Find("Circle");
		// Nothing here clears leader, so this retargeting loop stops for good once a leader is
		// found.
		while(leader == null) {
			yield return StartCoroutine(setDest());
			yield return new WaitForSeconds(2);
		}
	}
	
	IEnumerator setDest(){
		//generate random point on circle
		Vector2 circ = Random.insideUnitCircle.normalized/2;
		towards.x = circ.x;
		towards.y = 0;
		towards.z = circ.y;
		
		//add circle direction, change direction to away from obstacles, and set y to 0
		towards = (circle.position + towards - transform.position);
		towards += (obstacleFlee().normalized * 2) + (boundaryFlee().normalized * 2);
		towards.y = 0;
		
		//adjust for boundary fleeing and get quaternion
		Vector3 temp = new Vector3(towards.x, 0, towards.z);
		if(Vector3.Angle(temp, towards) > 50){
			towards.y /= 10; 
		}
		rotate = Quaternion.LookRotation(towards.normalized);
		yield break;
	}
	
	public Vector3 obstacleFlee(){
		Vector3 force = Vector3.zero;
		RaycastHit hit;
		float distance = 5f;
		// Hits on the leader are ignored so that following it is not treated as an obstacle. The
		// forward 5 unit probe is reflected about the surface normal and kept horizontal.
		if (Physics.Raycast (transform.position, transform.forward, out hit, distance) && hit.collider.transform != leader) {
			force = Vector3.Reflect(hit.point - transform.position, hit.normal);
			force.y = 0;
		}
		return force;
	}
	
	public Vector3 boundaryFlee(){
		Vector3 flee = Vector3.zero;
		Vector3 pos = transform.position;
		Vector3 playerPos = player.position; // I want the walk to continous to occur around the player so added
		// Past 20 units from the player on an axis, the crab is pushed back toward the player.
		// Callers normalize the result, so only the sign matters. For example, 25 units east gives
		// flee.x = -15.
		if(pos.x >= 20 + playerPos.x){
			flee.x = -Mathf.Abs((40+playerPos.x) - pos.x);
		}else if(pos.x <= playerPos.x - 20){
			flee.x = Mathf.Abs((playerPos.x - 40) - pos.x);
		}
		if(pos.z >= 20 + playerPos.z){
			flee.z = -Mathf.Abs((40+playerPos.z) - pos.z);
		}else if(pos.z <= playerPos.z - 20){
			flee.z = Mathf.Abs((playerPos.z - 40) - pos.z);
		}
		return flee;
	}
	
	/// <summary>
	/// The first crab within 5 units and within 50 degrees of the heading to Circle becomes leader.
	/// Its own body is skipped. Among several candidates, the order of the overlap results decides.
	/// </summary>
	public void findLeader(){
		Collider[] neighbors = Physics.OverlapSphere(transform.position, 5);
		Vector3 towardsCircle = circle.position - transform.position;
		Rigidbody rb;
		foreach(Collider neighbor in neighbors){
			rb = neighbor.attachedRigidbody;
			if(rb == null){
				continue;
			}
			if(rb.gameObject.GetComponent<CrabWander>() == null){
				continue;
			}
			if(Vector3.Angle(towardsCircle, rb.transform.position - transform.position) > 50){
				continue;
			}
			if(rb != GetComponent<Rigidbody>()){
				leader = rb.transform;
				break;
			}
		}
	}
	
	public Vector3 arrivalForce() {
		Vector3 followTowards = Vector3.zero;
		// The target sits one unit behind the leader.
		Vector3 target = -leader.forward.normalized + leader.position;
		float distance = Vector3.Magnitude(target - transform.position);
		if(distance > stoppingRadius) { // if bug is further than the stopping radius
			followTowards = target - transform.position;
		}else {
			// Inside the stopping radius the vector is reversed and halved, so it pushes away. For
			// example, 0.4 units off gives 0.2 away.
			followTowards = target - transform.position;
			followTowards = -followTowards/2;
		}
		return followTowards;
	}
	
	public Vector3 seperationForce(){
		Vector3 force = Vector3.zero;
		Collider[] colliders = Physics.OverlapSphere(transform.position, 5);
		List<Rigidbody> neighbors = new List<Rigidbody>();
		Vector3 towardsCircle = circle.position - transform.position;
		Rigidbody rb;
		foreach(Collider c in colliders){
			rb = c.attachedRigidbody;
			if(rb == null){
				continue;
			}
			if(rb.gameObject.GetComponent<CrabWander>() == null){
				continue;
			}
			// This uses a wider 120 degree cone than leader search. Each neighbour pushes with
			// weight 1/distance, so nearer crabs dominate. The result is zero when there are none.
			if(Vector3.Angle(towardsCircle, rb.transform.position - transform.position) > 120){
				continue;
			}
			if(!neighbors.Contains(rb) && rb != GetComponent<Rigidbody>()){
				neighbors.Add(rb);
			}
		}
		Vector3 towards;
		foreach(Rigidbody r in neighbors){
			towards = transform.position - r.transform.position;
			force += towards.normalized * (1f / towards.magnitude);
		}
		return force.normalized;
	}	

	public Vector3 avoidLeader(){
		Vector3 force = Vector3.zero;
		// if fish is behind the leader
		if(Vector3.Angle(transform.position - leader.position, leader.forward) < 70){
			force = (transform.position - leader.position).normalized;
		}
		return force;
	}
	
	public float hitPoint(){
		RaycastHit hit;
		// Returns 0 when no ground lies within 1 unit below, so the height check then treats y = 0
		// as ground.
		if(Physics.Raycast(transform.position, Vector3.down, out hit, 1)){
			return (hit.point.y);
		}
		return 0;
	}
	
	//Use FixedUpdate to ensure that it is called at a fixed rate, so that the movement is consistent between
	//rigidbody calls
	void FixedUpdate () {
		if(leader == null) { // if fish does not have a leader, roam semi randomly 
			findLeader();
			if(leader == null) {
				// A new heading is chosen only when the rotation exactly equals the target.
				if(transform.rotation == rotate) {
					// set new destination after arriving
					towards = towards + (obstacleFlee().normalized * 2) + (boundaryFlee().normalized * 2);
					rotate = Quaternion.LookRotation(towards.normalized);
				} else {
					transform.rotation = Quaternion.Slerp(transform.rotation, rotate, Time.deltaTime * 2); //lerps
				}
			}
		} else { // if fish has a leader, everyone gathers together
			towards = arrivalForce().normalized * 2 + seperationForce() + avoidLeader(); //towards is the combination of all forces
			// While following, the facing tracks the actual velocity rather than the steering
			// vector.
			rotate = Quaternion.LookRotation(GetComponent<Rigidbody>().velocity);
			transform.rotation = Quaternion.Slerp(transform.rotation, rotate, Time.deltaTime * 2); //lerps
		}
		GetComponent<Rigidbody>().AddForce(towards);
		Vector3 tempVelocity = GetComponent<Rigidbody>().velocity.normalized * maxSpeed;
		// Near the ground, horizontal speed is reset to maxSpeed (0.4) and vertical velocity is
		// set to the body's mass value. A mass of 1 gives an upward speed of 1.
		if(transform.position.y <= height + hitPoint()){ //changes the y to neutralize floating and makes them not sink to ocean floor
			GetComponent<Rigidbody>().velocity = new Vector3(tempVelocity.x, GetComponent<Rigidbody>().mass, tempVelocity.z);
		}
	}
}
