/*
 * Measures how many fish are on screen on average. Once the generator has spawned them, it sums
 * the visible fish over 1000 frames and then prints that sum divided by 1000.
 */
using UnityEngine;

public class FishPerFrame : MonoBehaviour {
	public GameObject fishContainer;
	private GameObject[] fish;
	private int visibleFish;
	private int startCount;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(fish == null) {
			fish = fishContainer.GetComponent<GenerateFish>().getFish();
			if(fish != null) {
				startCount = Time.frameCount + 1;
			}
		} else if (Time.frameCount < 1000 + startCount) {
			foreach (GameObject t in fish) {
				// Fish named "Fish" have their renderer on the root, and the others on a child
				// called "Body".
				if(t.name == "Fish") {
					if(t.GetComponent<MeshRenderer>().isVisible){
						visibleFish++;
					}
				} else {
					if(t.transform.Find("Body").GetComponent<MeshRenderer>().isVisible){
						visibleFish++;
					}
				}
			}
		} else if (Time.frameCount == 1000 + startCount) {
			print (visibleFish/1000f);
		}
	}
}
