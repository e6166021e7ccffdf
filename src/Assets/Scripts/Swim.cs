/*
 * Rocks the fish side to side by turning it 0.5 degrees about Y each frame, counting steps up to
 * 30 and back down to 0, so each swing spans 15 degrees.
 */
using UnityEngine;

public class Swim : MonoBehaviour {
	bool swamLeft;
	float angle;

	// Use this for initialization
	void Start () {
		
	}
	
	public void swimLeft(){
		
		transform.Rotate(Vector3.up/2);
		angle++;
		if(angle >= 30)
		{
			swamLeft = true;
		}
	}
	public void swimRight(){
		transform.Rotate (Vector3.down/2);
		angle--;
		if (angle<=0){
			swamLeft=false;
		}
	}
	
	void Update(){
		
		if(swamLeft)
		{
			//swim right
			swimRight();
		}
		else
		{
			//swim left
			swimLeft();
		}
	}
	
}
