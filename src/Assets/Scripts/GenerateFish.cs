using UnityEngine;

public class GenerateFish : MonoBehaviour {
	/// <summary>
	/// Integer Random.Range(0,3) picks indices 0 to 2, so all three slots must be filled.
	/// </summary>
	public GameObject[] prefabs = new GameObject[3];
	public int fishNumber;
	public Transform player;
	private GameObject[] fish;
	
	//SetY
	public float hitPoint(Transform t){
		RaycastHit hit;
		// Returns 0 when nothing lies within 1 unit below.
		if(Physics.Raycast(t.position, Vector3.down, out hit, 1)){
			return (hit.point.y);
		}
		return 0;
	}

	// Use this for initialization
	void Start() {
		fish = new GameObject[fishNumber];
		Vector3 playerPos = player.transform.position;
		// instantiate new fish and set position 
		for(int i = 0; i < fishNumber; i++){
			GameObject fishy = Instantiate(prefabs[Random.Range(0,3)]) as GameObject;
			if(fishy.GetComponent<CrabWander>() != null){ // if the fish is crab then set to bottom of ocean
				fishy.GetComponent<CrabWander>().player = player;
				// For crabs, the ground probe runs at the freshly instantiated position, before x
				// and z are randomized within ±40 units of the player.
				fishy.transform.position = new Vector3(Random.Range(playerPos.x-40,playerPos.x+40),
				                                       0.33f + hitPoint(fishy.transform),
				                                       Random.Range(playerPos.z-40,playerPos.z+40));
			} else { // else set to random area in the sky
				// Integer Random.Range gives heights 10 to 29.
				fishy.transform.position = new Vector3(Random.Range(playerPos.x-40,playerPos.x+40),
				                                       Random.Range(10,30),
				                                       Random.Range(playerPos.z-40,playerPos.z+40));
				if(fishy.GetComponent<Wander>() != null){
					fishy.GetComponent<Wander>().player = player;
					fishy.name = "Fish"; // set name for frame count
				} else { // set player for flocking fish 
					// Every prefab must carry CrabWander, Wander or Flock.
					fishy.GetComponent<Flock>().player = player;
				}
			}
			fish[i] = fishy; 
		}
	}
	
	// return array of fish 
	public GameObject[] getFish(){
		return fish;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
