/*
 * Builds a landscape from a 3×3 grid of 100×100 terrains that keeps itself around the player.
 * Start fills the grid through initializeTerrains, and each heightmap comes from diamondSquare
 * before 50 random child objects are scattered on it. Each frame, checkPlayerLocation casts a ray
 * down from the player. When the ray lands on a tile next to the centre tile, the row or column on
 * the far side is destroyed, rebuilt by createTerrain and moved 300 units to the leading edge. The
 * array is never reordered: bottom and right record which row and column are currently outermost,
 * so all index arithmetic wraps modulo length. initializeSeascape separately turns the same height
 * routine into a 33×33 mesh.
 */
using UnityEngine;

public class TerrainGenerator : MonoBehaviour {
	
	public Texture2D texture;
	public Texture2D normal;
	public Material mat;
	public GameObject player;
	/// <summary>
	/// Random.Range(0,5) with int arguments yields 0 to 4, so at least five prefabs must be
	/// assigned.
	/// </summary>
	public GameObject[] terrainObjects = new GameObject[5];

	/// <summary>
	/// Indexed [row, column]; after initializeTerrains row 0 is northmost (largest z) and column 0
	/// westmost, but shifts change which index is outermost.
	/// </summary>
	private GameObject[,] terrains = new GameObject[3, 3];

	private int length = 3;
	/// <summary>
	/// Row currently farthest south; rows run north to south starting at bottom+1, wrapping.
	/// </summary>
	private int bottom = 2;
	/// <summary>
	/// Column currently farthest east; columns run west to east starting at right+1, wrapping.
	/// </summary>
	private int right = 2;
	
	/// <summary>
	/// Recursive midpoint displacement on the square of side size with corner [xStart, yStart]. The
	/// centre gets the four-corner average and each edge midpoint its two-corner average, each plus
	/// a random offset in [-noise/2, noise/2], added to what the cell already holds. It then
	/// recurses into four quadrants of side mid+1 that share edges, with half the noise, and stops
	/// below side 3. With size 33: mid 16, quadrants of 17 at offsets 0 and 16, then 9, 5, 3, and
	/// side 2 returns unchanged. The array is changed in place and returned.
	/// </summary>
	public float [,] diamondSquare(float[,] heights, int xStart, int yStart, int size, float noise) {
		if (size < 3) {
			return heights;
		}
		
		int mid = size / 2;
		
		// Set square value
		float temp = heights[xStart, yStart] + heights[xStart, yStart + size - 1] + heights[xStart + size - 1, yStart] + heights[xStart + size - 1, yStart + size - 1];
		temp = temp / 4.0f + Random.Range(-noise / 2.0f, noise / 2.0f);
		heights[xStart + mid, yStart + mid] += temp;
		
		// Set diamond values
		temp = heights[xStart, yStart] + heights[xStart, yStart + size - 1];
		temp = temp/2 + Random.Range(-noise / 2.0f, noise / 2.0f);
		heights[xStart, yStart + mid] += temp;
		
		temp = heights[xStart, yStart] + heights[xStart + size - 1, yStart];
		temp = temp/2 + Random.Range(-noise / 2.0f, noise / 2.0f);
		heights[xStart + mid, yStart] += temp;
		
		temp = heights[xStart + size - 1, yStart + size - 1] + heights[xStart + size - 1, yStart];
		temp = temp / 2 + Random.Range(-noise / 2.0f, noise / 2.0f);
		heights[xStart + size - 1, yStart + mid] += temp;
		
		temp = heights[xStart + size - 1, yStart + size - 1] + heights[xStart, yStart + size - 1];
		temp = temp / 2 + Random.Range(-noise / 2.0f, noise / 2.0f);
		heights[xStart + mid, yStart + size - 1] += temp;


		
		// Break into 4 squares and recursively do it again
		heights = diamondSquare(heights, xStart, yStart, mid + 1, noise / 2.0f);
		heights = diamondSquare(heights, xStart, yStart + mid, mid + 1, noise / 2.0f);
		heights = diamondSquare(heights, xStart + mid, yStart, mid + 1, noise / 2.0f);
		heights = diamondSquare(heights, xStart + mid, yStart + mid, mid + 1, noise / 2.0f);
		
		return heights;
	}
	
	/// <summary>
	/// Builds one 100×100 terrain at the origin with a random heightmap, one splat layer and 50
	/// random children, and returns it for the caller to move.
	/// </summary>
	public GameObject createTerrain() {
		TerrainData terrainData = new TerrainData ();
		terrainData.size = new Vector3 (100, 1, 100);
		
		GameObject terrain = Terrain.CreateTerrainGameObject (terrainData);
		float widthX = 0;
		float widthZ = 0;

		terrain.transform.position = new Vector3 (0, 0, 0);
		Terrain t = terrain.GetComponent<Terrain> ();
		
		int heightMapWidth = terrainData.heightmapWidth;
		int heightMapHeight = terrainData.heightmapHeight;
		
		// Acts on Terrain.activeTerrain, which need not be the terrain just created.
		Terrain.activeTerrain.heightmapMaximumLOD = 0;
		float[,] heights = terrainData.GetHeights(0, 0, heightMapWidth, heightMapHeight);
		// Seeding index 32 needs a heightmap at least 33 samples wide.
		heights[0,0] = Random.Range(0f,7f);
		heights[0,32] = Random.Range(0f,7f);
		heights[32,0] = Random.Range(0f,7f);
		heights[32,32] = Random.Range(0f,7f);
		

		// A coarse pass with noise 10, then a fine pass with noise 0.5 added on top, since
		// diamondSquare adds to existing cells.
		float[,] temp = diamondSquare(heights, 0, 0, heightMapWidth, 10);
		temp = diamondSquare(temp, 0, 0, heightMapWidth, 0.5f);
		for (int y = 0; y < heightMapHeight; ++y) {
			for (int x = 0; x < heightMapWidth; ++x) {
				// Cells at index 0 or above 31 are pinned to 1, so every tile's outer ring has the
				// same height; interior cells are raised by 1.
				if (x < 1 || y < 1 || x > 31 || y > 31)
				{
					temp[x,y] = 1;
				}
				else 
					temp[x,y] += 1;
			}
		}
		terrainData.SetHeights(0, 0, temp);

		SplatPrototype t1 = new SplatPrototype();
		t1.texture = texture;
		t1.normalMap = normal;
		t1.tileOffset = new Vector2(0,0);
		// The texture repeats every 15 units across the terrain.
		t1.tileSize = new Vector2(15,15);
		t1.texture.Apply (true );
		terrainData.splatPrototypes = new SplatPrototype[] { t1 };
		
		for(int i = 0; i < 50; i++){
			GameObject objectTerrain;
			objectTerrain = Instantiate (terrainObjects [Random.Range(0,5)]) as GameObject;
			
			// choose position
			Vector3 position = Vector3.zero;
			position.x = Random.Range(widthX, widthX + 100);
			position.z = Random.Range(widthZ, widthZ + 100);
			// Sinks each object below the sampled ground by up to half its world-space height,
			// e.g. scale 4 gives 0 to 2 units.
			position.y = t.SampleHeight(new Vector3(position.x, 0, position.z)) - Random.Range(0, objectTerrain.transform.lossyScale.y/2); 
			objectTerrain.transform.position = position;
			
			Vector3 rotation = new Vector3(Random.Range(-180, 180), Random.Range(-180, 180), 0);
			objectTerrain.transform.Rotate(rotation);
			// Parenting makes the children follow when the caller repositions the terrain and go
			// with it when the move methods destroy it.
			objectTerrain.transform.parent = terrain.transform;
		}
		
		return terrain;
	}

	private void initializeTerrains() {
				
		int width = 100;
		for (int x=0; x<length; x++) {
			for (int y=0; y<length; y++) {

				TerrainData terrainData = new TerrainData ();
				terrainData.size = new Vector3 (width, 1, width);
		
				GameObject terrain = Terrain.CreateTerrainGameObject (terrainData);
				// Column y gives x = -100, 0, 100 and row x gives z = 100, 0, -100, so
				// terrains[2,0] sits at (-100, 0, -100). Each terrain extends from its position
				// toward +x and +z.
				float widthX = y*width-width;
				float widthZ = width-x*width;
				
				terrain.transform.position = new Vector3 (widthX, 0, widthZ);
				Terrain t = terrain.GetComponent<Terrain> ();
				
				int heightMapWidth = terrainData.heightmapWidth;
				int heightMapHeight = terrainData.heightmapHeight;
				
				Terrain.activeTerrain.heightmapMaximumLOD = 0;
				float[,] heights = terrainData.GetHeights(0, 0, heightMapWidth, heightMapHeight);
				heights[0,0] = Random.Range(0f,7f);
				heights[0,32] = Random.Range(0f,7f);
				heights[32,0] = Random.Range(0f,7f);
				heights[32,32] = Random.Range(0f,7f);
				
				
				float[,] temp = diamondSquare(heights, 0, 0, heightMapWidth, 10);
				temp = diamondSquare(temp, 0, 0, heightMapWidth, 0.5f);
				for (int h = 0; h < heightMapHeight; ++h) {
					for (int g = 0; g < heightMapWidth; ++g) {
						if (g < 1 || h < 1 || g > 31 || h > 31)
						{
							temp[g,h] = 1;
						}
						else 
							temp[g,h] += 1;
					}
				}
				terrainData.SetHeights(0, 0, temp);
				
				SplatPrototype t1 = new SplatPrototype();
				t1.texture = texture;
				t1.normalMap = normal;
				t1.tileOffset = new Vector2(0,0);
				t1.tileSize = new Vector2(15,15);
				t1.texture.Apply (true );
				terrainData.splatPrototypes = new SplatPrototype[] { t1 };
				
				for(int i = 0; i < 50; i++){
					GameObject objectTerrain;
					objectTerrain = Instantiate (terrainObjects [Random.Range(0,5)]) as GameObject;
					
					// choose position
					Vector3 position = Vector3.zero;
					// Children are spread over this cell's own world square.
					position.x = Random.Range(widthX, widthX + width);
					position.z = Random.Range(widthZ, widthZ + width);
					position.y = t.SampleHeight(new Vector3(position.x, 0, position.z)) - Random.Range(0, objectTerrain.transform.lossyScale.y/2); 
					objectTerrain.transform.position = position;
					
					Vector3 rotation = new Vector3(Random.Range(-180, 180), Random.Range(-180, 180), 0);
					objectTerrain.transform.Rotate(rotation);
					objectTerrain.transform.parent = terrain.transform;
				}

				terrains[x, y] = terrain;
			}
		}
		
	}
	
	/// <summary>
	/// Makes a 33×33 vertex mesh from diamondSquare heights with noise 1 and gives it a mesh
	/// filter, renderer, collider and mat.
	/// </summary>
	public void initializeSeascape() {
		float[,] heights = new float[33, 33];
		heights = diamondSquare(heights, 0, 0, 33, 1f);
		// Corners are set after the height pass, to random values between -1.5 and 1.5.
		heights[0, 0] = Random.Range(-.5f,.5f)*3;
		heights[0, 32] = Random.Range(-.5f,.5f)*3;
		heights[32, 0] = Random.Range(-.5f,.5f)*3;
		heights[32, 32] = Random.Range(-.5f,.5f)*3;
		
		Mesh mesh = new Mesh();
		Vector3[] vertices = new Vector3[1089];
		// 1089 = 33×33 vertices; 6144 = 32×32 cells × 2 triangles × 3 indices.
		int[] indices = new int[6144];
		
		int count = 0;
		for (int y = 0; y < 33; ++y) {
			for (int x = 0; x < 33; ++x) {
				// Vertex index is y*33 + x; the grid is centred, with row y running from z = 16
				// down to -16.
				vertices[count] = new Vector3(x-16, heights[y, x], 16-y);
				count++;
			}
		}
		
		mesh.vertices = vertices;
		
		int counter = 0;
		// First triangle of each cell, (p, p+1, p+33); points with (p-32) % 33 == 0 are the last
		// column and are skipped, leaving 1024 triangles.
		for (int point = 0; point < vertices.Length-33; ++point) {
			
			if ((point-32) % 33 != 0) {
				indices[counter] = point;
				indices[counter+1] = point+1;
				indices[counter+2] = point+33;
				counter +=3;
			}
		}
		// Second triangle of each cell, walking backward as (p, p-1, p-33); multiples of 33,
		// including the start value 1089, are skipped, giving another 1024 triangles.
		for (int point = vertices.Length; point > 32; --point) {
			if (point % 33 != 0) {
				indices[counter] = point;
				indices[counter+1] = point-1;
				indices[counter+2] = point-33;
				counter += 3;
			}
		}
		mesh.triangles = indices;
		
		Vector3[] normals = new Vector3[1089];
		for (int point = 0; point < normals.Length; ++point) {
			normals[point] = Vector3.up;
		}
		mesh.normals = normals;
		
		Vector2[] UVs = new Vector2[1089];
		
		for (int point = 0; point < UVs.Length; ++point) {
			UVs[point] = new Vector2(0, 0);
		}
		mesh.uv = UVs;
		
		GameObject water = new GameObject();
		water.name = "Terrain";
		water.AddComponent("MeshFilter");
		water.AddComponent("MeshRenderer");
		water.AddComponent("MeshCollider");
		water.GetComponent<MeshFilter>().mesh = mesh;
		mesh.RecalculateBounds();
		water.GetComponent<MeshCollider>().sharedMesh = mesh;
		water.GetComponent<MeshRenderer>().material = mat;
	}

	/// <summary>
	/// Recycles the southernmost row 300 units north, then moves bottom back one index, wrapping 0
	/// to 2. From the start state, row 2 goes from z = -100 to 200 and bottom becomes 1.
	/// </summary>
	private void moveRowToTop() {
		for (int i=0; i<length; i++) {
			Vector3 pos = terrains[bottom, i].transform.position;
			Destroy ( terrains [bottom, i]);
			terrains[bottom,i] = createTerrain();
			terrains [bottom, i].transform.position = new Vector3(pos.x, 0, pos.z + length*100);
		}
		// move bottom up
		if (bottom == 0) {
			bottom = length-1;
		}
		else 
			bottom = bottom - 1;

	}

	/// <summary>
	/// The northernmost row is the one after bottom in ring order. It moves 300 units south and
	/// becomes the new bottom: with bottom 2, row 0 goes from z = 100 to -200 and bottom becomes 0.
	/// </summary>
	private void moveRowToBottom() {
		int topRow;
		if (bottom == length-1) {
			topRow = 0;
		}
		else {
			topRow = bottom + 1;
		}

		for (int i=0; i<length; i++) {
			Vector3 pos = terrains[topRow, i].transform.position;
			Destroy(terrains[topRow, i]);
			terrains[topRow, i] = createTerrain();
			terrains [topRow, i].transform.position = new Vector3(pos.x, 0, pos.z - length*100);
		}
		if (bottom == length-1) {
			bottom = 0;
		}
		else 
			bottom = bottom + 1;
	}

	/// <summary>
	/// Moves the easternmost column 300 units west; the column before it becomes the new right
	/// edge.
	/// </summary>
	private void moveColumnLeft() {
		for (int i=0; i<length; i++) {
			Vector3 pos = terrains[i, right].transform.position;
			Destroy ( terrains [i, right]);
			terrains[i,right] = createTerrain();
			terrains [i, right].transform.position = new Vector3(pos.x- (length*100), 0, pos.z);
		}
		if (right == 0) {
			right = length-1;
		}
		else 
			right = right - 1;
	}

	/// <summary>
	/// Moves the westernmost column, the one after right, 300 units east and makes it the new right
	/// edge.
	/// </summary>
	private void moveColumnRight() {
		int topColumn;
		if (right == length-1) {
			topColumn = 0;
		}
		else {
			topColumn = right+1;
		}

		for (int i=0; i<length; i++) {
			Vector3 pos = terrains[i, topColumn].transform.position;
			Destroy ( terrains [i, topColumn]);
			terrains[i, topColumn] = createTerrain();
			terrains [i, topColumn].transform.position = new Vector3(pos.x + (length*100), 0, pos.z);
		}
		if (right == length-1) {
			right = 0;	
		}
		else 
			right = right + 1;
	}

	 
	private void checkPlayerLocation() {
		
		RaycastHit[] hits;
		hits = Physics.RaycastAll(player.transform.position, -Vector3.up, 5);

		// The centre row is length/2 steps past the top row, (bottom + 1 + length/2) mod length:
		// bottom 2 gives 1, bottom 0 gives 2.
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

		// upperRow is one row north of centre, and lowerRow, two further on, is one south. With
		// bottom 2 they are 0 and 2; with bottom 1 they are 2 and 1.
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
		// A corner tile shifts both a column and a row. Hits on any other object, including the
		// children placed on the terrains, match no branch.
		foreach (RaycastHit hit in hits) {
			if (hit.collider.gameObject == terrains[upperRow, centerColumn]) {
				moveRowToTop();
			}
			else if (hit.collider.gameObject == terrains[lowerRow, centerColumn]) {
				moveRowToBottom();
			}
			else if (hit.collider.gameObject == terrains[centerRow, leftColumn]) {
				moveColumnLeft();
			}
			else if (hit.collider.gameObject == terrains[centerRow, rightColumn]) {
				moveColumnRight();
			}
			else if (hit.collider.gameObject == terrains[upperRow, leftColumn]) {
				moveColumnLeft();
				moveRowToTop();
			}
			else if (hit.collider.gameObject == terrains[upperRow, rightColumn]) {
				moveColumnRight();
				moveRowToTop();
			}
			else if (hit.collider.gameObject == terrains[lowerRow, leftColumn]) {
				moveColumnLeft();
				moveRowToBottom();
			}
			else if (hit.collider.gameObject == terrains[lowerRow, rightColumn]) {
				moveColumnRight();
				moveRowToBottom();
			}
		}
	}
	
	// Use this for initialization
	void Start () {
		initializeTerrains();
	}
	
	// Update is called once per frame
	void Update () {
		checkPlayerLocation ();
	}
}
