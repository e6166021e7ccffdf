/*
 * Runs the same moving-grid scheme as TerrainGenerator, but on an 11×11 grid of 10-unit tiles
 * drawn from prefabs. Start lays the grid out around the origin. Each frame, checkPlayerLocation
 * casts a ray down from the player, and stepping onto a neighbour of the centre tile recycles the
 * far row or column. The recycled tiles are new random prefabs with a random quarter-turn yaw,
 * moved 110 units to the leading edge. bottom and right mark the current southernmost row and
 * easternmost column.
 */
using UnityEngine;

public class TileGenerator : MonoBehaviour {
	/// <summary>
	/// Set in Start to the square root of tiles.Length: sqrt(121) = 11.
	/// </summary>
	private int length;

	public GameObject player;
	public GameObject[] tilePrefabs = new GameObject[5];

	private GameObject[,] tiles = new GameObject[11,11];
	private int[] rotation = new int[] {0, 90, 180, 270};
	private int tileSize = 10;
	/// <summary>
	/// Start places row 10 lowest in z and column 10 highest in x, so these begin as the south and
	/// east edges.
	/// </summary>
	private int bottom = 10;
	private int right = 10;

	void Start () {
		length = ((int)Mathf.Sqrt(tiles.Length));
		// The centre tile always uses the first prefab, unrotated, at the origin.
		tiles[length/2, length/2] = Instantiate(tilePrefabs[0]) as GameObject;
		tiles[length/2, length/2].transform.position = Vector3.zero;
		for (int y=0; y<length; y++) {
			for (int x=0; x<length; x++) {
				if (y == length/2 && x == length/2) {
					continue;
				}
				int i = Random.Range (0, tilePrefabs.Length);
				tiles[y, x] = Instantiate(tilePrefabs[i]) as GameObject;
				tiles[y, x].transform.Rotate(new Vector3(0, rotation[Random.Range(0,4)], 0));
				// tiles[y, x] goes to ((x-5)*10, 0, (5-y)*10), so tiles[0,0] sits at (-50, 0, 50).
				tiles[y, x].transform.position = new Vector3((x - length/2)*(tileSize), 0, (length/2 - y)*(tileSize));
			}
		}
	}

	private void moveRowToTop() {
		for (int i=0; i<length; i++) {
			Vector3 pos = tiles[bottom, i].transform.position;
			Destroy ( tiles [bottom, i]);
			tiles[bottom,i] = Instantiate(tilePrefabs[Random.Range(0, tilePrefabs.Length)]) as GameObject;
			tiles[bottom, i].transform.Rotate(new Vector3(0, rotation[Random.Range(0,4)], 0));
			// length*tileSize = 110, one full grid width.
			tiles [bottom, i].transform.position = new Vector3(pos.x, 0, pos.z + length*tileSize);
		}
		// move bottom up
		if (bottom == 0) {
			bottom = length-1;
		}
		else 
			bottom = bottom - 1;
		
	}
	
	private void moveRowToBottom() {
		int topRow;
		if (bottom == length-1) {
			topRow = 0;
		}
		else {
			topRow = bottom + 1;
		}
		
		for (int i=0; i<length; i++) {
			Vector3 pos = tiles[topRow, i].transform.position;
			Destroy(tiles[topRow, i]);
			tiles[topRow, i] = Instantiate(tilePrefabs[Random.Range(0, tilePrefabs.Length)]) as GameObject;
			tiles[topRow, i].transform.Rotate(new Vector3(0, rotation[Random.Range(0,4)], 0));
			tiles [topRow, i].transform.position = new Vector3(pos.x, 0, pos.z - length*tileSize);
		}
		if (bottom == length-1) {
			bottom = 0;
		}
		else 
			bottom = bottom + 1;
	}
	
	private void moveColumnLeft() {
		for (int i=0; i<length; i++) {
			Vector3 pos = tiles[i, right].transform.position;
			Destroy ( tiles [i, right]);
			tiles[i,right] = Instantiate(tilePrefabs[Random.Range(0, tilePrefabs.Length)]) as GameObject;
			tiles[i, right].transform.Rotate(new Vector3(0, rotation[Random.Range(0,4)], 0));
			tiles [i, right].transform.position = new Vector3(pos.x- (length*tileSize), 0, pos.z);
		}
		if (right == 0) {
			right = length-1;
		}
		else 
			right = right - 1;
	}
	
	private void moveColumnRight() {
		int topColumn;
		if (right == length-1) {
			topColumn = 0;
		}
		else {
			topColumn = right+1;
		}
		
		for (int i=0; i<length; i++) {
			Vector3 pos = tiles[i, topColumn].transform.position;
			Destroy ( tiles [i, topColumn]);
			tiles[i, topColumn] = Instantiate(tilePrefabs[Random.Range(0, tilePrefabs.Length)]) as GameObject;
			tiles[i, topColumn].transform.Rotate(new Vector3(0, rotation[Random.Range(0,4)], 0));
			tiles [i, topColumn].transform.position = new Vector3(pos.x + (length*tileSize), 0, pos.z);
		}
		if (right == length-1) {
			right = 0;	
		}
		else 
			right = right + 1;
	}
	
	
	/// <summary>
	/// Uses TerrainGenerator's modular formulas; with length 11 and bottom 10 the centre row is 5,
	/// upper 4, lower 6.
	/// </summary>
	private void checkPlayerLocation() {
		
		RaycastHit[] hits;
		hits = Physics.RaycastAll(player.transform.position, -Vector3.up, 5);
		
		int centerRow;
		if (bottom < length/2) {
			centerRow = length - 1 - (length/2 - bottom - 1);
		}
		else {
			centerRow = bottom - (length/2);
		}
		
		int centerColumn;
		if (right < length/2) {
			centerColumn = length - 1 - (length/2 - right - 1);
		}
		else {
			centerColumn = right - (length/2);
		}
		
		int upperRow;
		if (bottom < length/2+1) {
			upperRow = length - 1 - (length/2 - bottom);
		}
		else {
			upperRow = bottom - (length/2+1);
		}
		
		int lowerRow;
		if (upperRow <= length-3) {
			lowerRow = upperRow+2;
		}
		else {
			lowerRow = upperRow - (length -2);
		}
		
		int leftColumn;
		if (right < length/2+1) {
			leftColumn = length - 1 - (length/2 - right);
		}
		else {
			leftColumn = right - (length/2+1);
		}
		
		int rightColumn;
		if (leftColumn <= length-3) {
			rightColumn = leftColumn+2;
		}
		else {
			rightColumn = leftColumn - (length -2);
		}
		foreach (RaycastHit hit in hits) {
			if (hit.collider.gameObject == tiles[upperRow, centerColumn]) {
				moveRowToTop();
			}
			else if (hit.collider.gameObject == tiles[lowerRow, centerColumn]) {
				moveRowToBottom();
			}
			else if (hit.collider.gameObject == tiles[centerRow, leftColumn]) {
				moveColumnLeft();
			}
			else if (hit.collider.gameObject == tiles[centerRow, rightColumn]) {
				moveColumnRight();
			}
			else if (hit.collider.gameObject == tiles[upperRow, leftColumn]) {
				moveColumnLeft();
				moveRowToTop();
			}
			else if (hit.collider.gameObject == tiles[upperRow, rightColumn]) {
				moveColumnRight();
				moveRowToTop();
			}
			else if (hit.collider.gameObject == tiles[lowerRow, leftColumn]) {
				moveColumnLeft();
				moveRowToBottom();
			}
			else if (hit.collider.gameObject == tiles[lowerRow, rightColumn]) {
				moveColumnRight();
				moveRowToBottom();
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		checkPlayerLocation ();
	}
}
