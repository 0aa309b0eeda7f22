/*
 * Runs a 5 by 5 grid of tiles that scrolls one cell at a time around a fixed centre cell [2, 2],
 * and the hulk object and carousel take their data from that cell. Start builds and places the
 * tiles, fills the centre and its neighbours, and gives the centre's path and points to the hulk.
 * A public ShiftGrid call stores target positions, one direction flag and the hulk's setup, then
 * sets transitionNeeded. While that flag is set, Update drives TransitionGrid each frame through a
 * one-second slide. When the slide ends, the array is rotated with wrap-around, new neighbour
 * tiles are filled and the carousel is refreshed from the new centre.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GridManager : MonoBehaviour
{
    /// <summary>
    /// Rows and columns both use this size. Index 2 is the centre, and 0 and 4 are the edges that
    /// wrap around during a shift.
    /// </summary>
    private const int GridSize = 5;
    public Tile tilePrefab;
    public Transform TileMap;

    /// <summary>
    /// Seconds elapsed in the current slide. TransitionGrid compares it with transitionTime and
    /// resets it to zero when the slide completes.
    /// </summary>
    private float transitionTimer;
    private float transitionTime = 1f;

	/// <summary>
	/// Set by the ShiftGrid methods and cleared by TransitionGrid. While it is true, Update runs
	/// one slide step per frame.
	/// </summary>
	public bool transitionNeeded;

    public Hulk hulk;
	#region Variables for Testing
	public Projectiles testProjectile;
	#endregion
    private Tile[,] gameTiles = new Tile[GridSize, GridSize];
    /// <summary>
    /// Scratch array that receives the wrapped tiles at the end of a slide before it is cloned into
    /// gameTiles.
    /// </summary>
    private Tile[,] tempTiles = new Tile[GridSize, GridSize];

    /// <summary>
    /// Screen offset added by GetTilePosition. Each ShiftGrid call swaps it before computing
    /// targets, so every tile position depends on the last shift requested.
    /// </summary>
    private Vector3 tileOffset;

    /// <summary>
    /// The ShiftGrid methods read this by index, not by key: 0 Left, 1 Right, 2 Up, 3 Down, 4
    /// Final.
    /// </summary>
    private List<KeyValuePair<string, Vector3>> tileOffsets = new List<KeyValuePair<string, Vector3>>();

    /// <summary>
    /// Each ShiftGrid call leaves exactly one of these four flags true. TransitionGrid tests them
    /// in a fixed order to pick the wrap direction and the neighbours to fill.
    /// </summary>
    private bool shiftingRight = false;
    private bool shiftingLeft = true;
    private bool shiftingUp = false;
    private bool shiftingDown = false;

    /// <summary>
    /// Shared counter passed to PopulateTiles by every Generate method. Each method resets it to 0
    /// once it reaches the length of the centre's array for its direction, then increments it after
    /// use.
    /// </summary>
    private int avengerNumbers = 0;

    public CarouselController carousel;

    /// <summary>
    /// Raised when a slide finishes, so Update refreshes the carousel from the new centre tile.
    /// </summary>
    private bool newAvengers = false;

    /// <summary>
    /// Reads from the centre tile: "First" gives its leftAvenger, "Second" its rightAvenger, and
    /// any other string falls back to leftAvenger.
    /// </summary>
    public Avenger GetAvenger(string atype)
    {
        if (atype == "First")
        {
            return gameTiles[2, 2].leftAvenger;
        }
        else if (atype == "Second")
        {
            return gameTiles[2, 2].rightAvenger;
        }
        else
        {
            return gameTiles[2, 2].leftAvenger;
        }
    }

    /// <summary>
    /// True while the centre tile is flagged final. On every frame this holds, Update hides the
    /// carousel.
    /// </summary>
    public bool FinalTile()
    {
        return gameTiles[2, 2].finalTile;
    }

    void Start()
    {
        // Tiles must exist before any PopulateTiles call. GetTilePosition also reads the first
        // building image of tilePrefab, so the prefab needs at least one.
        InitializeGameGrid(); // Fill grid with new tiles

        GenerateLeftTiles();

        // GenerateLeftTiles has already raised the counter to 1, so the centre is filled with
        // index 1 and the counter ends at 2.
        gameTiles[2, 2].PopulateTiles("Left", avengerNumbers);
        avengerNumbers++;

        hulk.SetObstaclePath(gameTiles[2, 2].leftObstaclePath);
        hulk.startHolder = gameTiles[2, 2].leftStart;
        hulk.endHolder = gameTiles[2, 2].leftEnd;
        carousel.SetCarousel(gameTiles[2, 2].leftAvenger.avengerName, gameTiles[2, 2].rightAvenger.avengerName);
    }

	/// <summary>
	/// Marks all four cells next to the centre as final. The Up and Left neighbours get "FinalBack"
	/// and the Down and Right ones get "FinalFront", all with index 0, so whichever shift comes
	/// next moves a final tile into the centre.
	/// </summary>
	public void GenerateFinalTiles() {
        gameTiles[2, 1].PopulateTiles("FinalBack", 0);
        gameTiles[2, 1].finalTile = true;

        gameTiles[2, 3].PopulateTiles("FinalFront", 0);
        gameTiles[2, 3].finalTile = true;

        gameTiles[1, 2].PopulateTiles("FinalBack", 0);
        gameTiles[1, 2].finalTile = true;

        gameTiles[3, 2].PopulateTiles("FinalFront", 0);
        gameTiles[3, 2].finalTile = true;
	}

    /// <summary>
    /// Fills the Up, Down and Left neighbours after a right shift. Wrap example: with three entries
    /// in leftLAvengers and the counter at 3, it resets to 0, all three tiles get index 0 and the
    /// counter becomes 1.
    /// </summary>
    void GenerateLeftTiles()
    {
        if (avengerNumbers >= gameTiles[2, 2].leftLAvengers.Length)
        {
            avengerNumbers = 0;
        }
        // Get Avengers for New Tiles
        gameTiles[2, 1].PopulateTiles("Up",avengerNumbers);
        gameTiles[2, 3].PopulateTiles("Down", avengerNumbers);
        gameTiles[1, 2].PopulateTiles("Left", avengerNumbers);
        avengerNumbers++;
    }

    /// <summary>
    /// Same pattern for the Up, Down and Right neighbours after a left shift, bounded by the
    /// centre's rightLAvengers.
    /// </summary>
    void GenerateRightTiles()
    {
        if (avengerNumbers >= gameTiles[2, 2].rightLAvengers.Length)
        {
            avengerNumbers = 0;
        }
        gameTiles[2, 1].PopulateTiles("Up",avengerNumbers);
        gameTiles[2, 3].PopulateTiles("Down", avengerNumbers);
        gameTiles[3, 2].PopulateTiles("Right", avengerNumbers);
        avengerNumbers++;
    }

    /// <summary>
    /// Fills the Right, Left and Up neighbours after an up shift, bounded by upLAvengers.
    /// </summary>
    void GenerateUpTiles()
    {
        if (avengerNumbers >= gameTiles[2, 2].upLAvengers.Length)
        {
            avengerNumbers = 0;
        }
        gameTiles[3, 2].PopulateTiles("Right", avengerNumbers);
        gameTiles[1, 2].PopulateTiles("Left", avengerNumbers);
        gameTiles[2, 1].PopulateTiles("Up", avengerNumbers);
        avengerNumbers++;
    }

    /// <summary>
    /// Fills the Left, Right and Down neighbours after a down shift, bounded by downLAvengers.
    /// </summary>
    void GenerateDownTiles()
    {
        if (avengerNumbers >= gameTiles[2, 2].downLAvengers.Length)
        {
            avengerNumbers = 0;
        }
        gameTiles[1, 2].PopulateTiles("Left", avengerNumbers);
        gameTiles[3, 2].PopulateTiles("Right", avengerNumbers);
        gameTiles[2, 3].PopulateTiles("Down", avengerNumbers);
        avengerNumbers++;
    }

    void InitializeGameGrid()
    {
        tileOffsets.Add(new KeyValuePair<string, Vector3>("Left", new Vector3(-45.0f, -50.0f, 0f)));
        tileOffsets.Add(new KeyValuePair<string, Vector3>("Right", new Vector3(30f, 20f, 0f)));
        tileOffsets.Add(new KeyValuePair<string, Vector3>("Up", new Vector3(-70f, 30f, 0f)));
        tileOffsets.Add(new KeyValuePair<string, Vector3>("Down", new Vector3(70f, -30f, 0f)));
        tileOffsets.Add(new KeyValuePair<string, Vector3>("Final", new Vector3(0.0f, 0.0f, 0f)));
        // The first entry is used for the initial layout; later shifts pick entries by index.
        tileOffset = tileOffsets[0].Value;
        // The outer loop is the row h and the inner loop the column w. Names run Tile0 to Tile24
        // as w + h * 5; for example, w 3 and h 1 gives Tile8.
        for (int h = 0; h < GridSize; h++)
        {
            for (int w = 0; w < GridSize; w++)
            {
                Vector3 pos = GetTilePosition(w, h);
                Tile tile = Instantiate(tilePrefab, pos, Quaternion.identity) as Tile;
                tile.name = "Tile" + (w + h * GridSize);
                tile.transform.SetParent(TileMap);
                // currentPosition is the starting point of the next slide, so it must match where
                // the tile was placed.
                tile.currentPosition = pos;
                tile.RandomizeBuilding();
				gameTiles[w, h] = tile;
            }
        }
    }

    /// <summary>
    /// Lays cells out on a diamond: raising w adds spacingOffsetX to x and spacingOffsetY to y,
    /// while raising h adds to x but subtracts from y. Example with a 256 by 256 image:
    /// triangleWidth is 228, spacingOffsetX 114 and spacingOffsetY 16. Cell (2, 2) then gives x = 4
    /// * 114 - 456 = 0 and y = 0, so the centre sits exactly at tileOffset.
    /// </summary>
    private Vector3 GetTilePosition(int width, int height)
    {
        int yOverlap = 28;
        int yOffset = 112;
        int triangleWidth = tilePrefab.buildingImages[0].texture.width - yOverlap;
        int spacingOffsetX = (int)(triangleWidth * 0.5f);
        int triangleHeight = tilePrefab.buildingImages[0].texture.height;
        int spacingOffsetY = (int)(triangleHeight * 0.5f) - yOffset;

        // Every term is truncated to an int. With an odd triangleWidth the centre lands two units
        // below tileOffset.x, and any fraction of the offset is dropped.
        int positionX = (int)(width * spacingOffsetX + height * spacingOffsetX - 2 * triangleWidth + tileOffset.x); // Position of tile in vertical pattern
        int positionY = (int)(width * spacingOffsetY - height * spacingOffsetY + tileOffset.y);
        return new Vector3(positionX, positionY, 0f);
    }

    // Update is called once per frame
    void Update()
    {
        // TransitionGrid runs before the newAvengers check, so the carousel updates in the same
        // frame that the slide finishes.
        if (transitionNeeded)
        {
            TransitionGrid();
        }
        if (newAvengers)
        {
            carousel.SetCarousel(gameTiles[2, 2].leftAvenger.avengerName, gameTiles[2, 2].rightAvenger.avengerName);
            newAvengers = false;
        }
        if (FinalTile())
        {
            carousel.HideCarousel();
        }

    }

    public void TransitionGrid()
    {
        // Slide phase: transitionTimer / transitionTime rises from 0 toward 1, and Vector3.Lerp
        // clamps any overshoot. Tiles with needsTransition slide toward their target. The wrapping
        // edge row or column jumps straight to its target instead of crossing the whole grid.
        if (transitionTimer < transitionTime)
        {
            transitionTimer += Time.deltaTime;
            for (int g = 0; g < GridSize; g++)
            {
                for (int i = 0; i < GridSize; i++)
                {
                    if (gameTiles[i, g].needsTransition)
                    {
                        gameTiles[i, g].transform.position = Vector3.Lerp(gameTiles[i, g].currentPosition, gameTiles[i, g].endPosition, (transitionTimer / transitionTime));
                    }
                    else
                    {
                        gameTiles[i, g].transform.position = gameTiles[i, g].endPosition;
                    }
                }
            }
            // The hulk moves from where it stood when the shift was requested (endHolder) toward
            // startHolder, which the ShiftGrid call took from the centre tile.
            hulk.transform.localPosition = Vector3.Lerp(hulk.endHolder, hulk.startHolder, (transitionTimer / transitionTime));
        }
        else
        {
            // Completion phase, reached on the first frame after the timer passes one second. It
            // resets the timer, restarts the hulk's own movement from startHolder, then reorders
            // the array.
            hulk.startPosition = hulk.startHolder;
            transitionNeeded = false;
            transitionTimer = 0;
            hulk.moveTimer = 0;
            hulk.moveHulk = true;

            // Each cell takes the tile from its neighbour against the direction of travel,
            // wrapping at the edge. For a left shift, [2, 2] receives the tile from [3, 2] and
            // column 4 receives column 0.
            for (int g = 0; g < GridSize; g++)
            {
                for (int w = 0; w < GridSize; w++)
                {
                    if (shiftingUp)
                    {
                        if (g == 0)
                        {
                            tempTiles[w, g] = gameTiles[w, 4];
                            tempTiles[w, g].currentPosition = GetTilePosition(w, 4);
                        }
                        else
                        {
                            tempTiles[w, g] = gameTiles[w, g - 1];
                            tempTiles[w, g].currentPosition = GetTilePosition(w, g - 1);
                        }
                    }
                    else if (shiftingDown)
                    {
                        if (g == 4)
                        {
                            tempTiles[w, g] = gameTiles[w, 0];
                            tempTiles[w, g].currentPosition = GetTilePosition(w, 0);
                        }
                        else
                        {
                            tempTiles[w, g] = gameTiles[w, g + 1];
                            tempTiles[w, g].currentPosition = GetTilePosition(w, g + 1);
                        }
                    }
                    else if (shiftingLeft)
                    {
                        if (w == 4)
                        {
                            tempTiles[w, g] = gameTiles[0, g];
                            tempTiles[w, g].currentPosition = GetTilePosition(0, g);
                        }
                        else
                        {
                            tempTiles[w, g] = gameTiles[w + 1, g];
                            tempTiles[w, g].currentPosition = GetTilePosition(w + 1, g);
                        }
                    }
                    else if (shiftingRight)
                    {
                        if (w == 0)
                        {
                            tempTiles[w, g] = gameTiles[4, g];
                            tempTiles[w, g].currentPosition = GetTilePosition(4, g);
                        }
                        else
                        {
                            tempTiles[w, g] = gameTiles[w - 1, g];
                            tempTiles[w, g].currentPosition = GetTilePosition(w - 1, g);
                        }
                    }
                }
            }
            // Clone gives gameTiles its own array. Assigning tempTiles directly would make the
            // next completion overwrite the array it is reading from.
            gameTiles = (Tile[,])tempTiles.Clone(); // Update array with new positions
            // Fills three neighbours of the new centre for the direction just taken and gives the
            // hulk the matching path from that centre.
            if (shiftingRight)
            {
                GenerateLeftTiles();
                hulk.SetObstaclePath(gameTiles[2, 2].leftObstaclePath);
            }
            else if (shiftingLeft)
            {
                GenerateRightTiles();
                hulk.SetObstaclePath(gameTiles[2, 2].rightObstaclePath);
            }
            else if (shiftingUp)
            {
                GenerateUpTiles();
                hulk.SetObstaclePath(gameTiles[2, 2].upObstaclePath);
            }
            else if (shiftingDown)
            {
                GenerateDownTiles();
                hulk.SetObstaclePath(gameTiles[2, 2].downObstaclePath);
            }
			
			// When the hulk reports a final tile, its endPosition is zeroed and its totalTime set
			// to 3.
			if(hulk.finalTile) {
                hulk.endPosition = new Vector3(0, 0, 0);
                hulk.totalTime = 3;
			}
            
			// Recomputed with this shift's tileOffset, these values equal each tile's endPosition,
			// so the next slide starts where the tile now stands.
			for (int g = 0; g < GridSize; g++)
            {
                for (int i = 0; i < GridSize; i++)
                {
                    gameTiles[i, g].currentPosition = GetTilePosition(i, g); // Update positions after shift
                }
            }
            newAvengers = true;
        }
    }

    /// <summary>
    /// Sends every tile one column toward index 0 over the following frames, with column 0 jumping
    /// to column 4. It uses offset entry 1 (keyed Right), or the Final entry once the hulk reports
    /// finalTile.
    /// </summary>
    public void ShiftGridLeft()
    {
        if (!hulk.finalTile)
        {
            tileOffset = tileOffsets[1].Value;
        }
        else
        {
            tileOffset = tileOffsets[4].Value;
        }
        for (int g = 0; g < GridSize; g++)
        {
            for (int w = 0; w < GridSize; w++)
            {
                if (w == 0)
                {
                    gameTiles[w, g].endPosition = GetTilePosition(4, g);
                    gameTiles[w, g].needsTransition = false;
                }
                else
                {
                    gameTiles[w, g].endPosition = GetTilePosition(w - 1, g);
                    gameTiles[w, g].needsTransition = true;
                }
            }
        }
		// Left to center
        hulk.hulkAnimator.runtimeAnimatorController = hulk.hulkBackAnim;
        // A negative x scale mirrors the hulk sprite horizontally.
        hulk.transform.localScale = new Vector3(-40f, 40f, 1f);
        hulk.exitDirection = "Left";
        // Integer Random.Range excludes its upper bound, so the result is 0 or 1 and the redirect
        // is Up or Down with equal odds.
        int rand = UnityEngine.Random.Range(0, 2);
        if (rand == 0) {
            hulk.redirectDirection = "Up";       
        } else {
            hulk.redirectDirection = "Down";
        }

        shiftingLeft = true;
        shiftingUp = false;
        shiftingDown = false;
        shiftingRight = false;
        // startHolder is read from the centre before the array rotates. endHolder records the
        // hulk's current world position as the start of its slide.
        hulk.startHolder = gameTiles[2, 2].leftEnd;
        hulk.endHolder = hulk.gameObject.transform.position;

        transitionNeeded = true;
    }

    /// <summary>
    /// Mirror of ShiftGridLeft: column 4 jumps to column 0, offset entry 0 is used, the front
    /// animation is set and the scale is 35.
    /// </summary>
    public void ShiftGridRight()
    {
        if (!hulk.finalTile)
        {
            tileOffset = tileOffsets[0].Value;
        }
        else
        {
            tileOffset = tileOffsets[4].Value;
        }
        for (int g = 0; g < GridSize; g++)
        {
            for (int w = 0; w < GridSize; w++)
            {
                if (w == 4)
                {
                    gameTiles[w, g].endPosition = GetTilePosition(0, g);
                    gameTiles[w, g].needsTransition = false;
                }
                else
                {
                    gameTiles[w, g].endPosition = GetTilePosition(w + 1, g);
                    gameTiles[w, g].needsTransition = true;
                }
            }
        }
		// Right to center
        hulk.hulkAnimator.runtimeAnimatorController = hulk.hulkFrontAnim;
        hulk.transform.localScale = new Vector3(-35f, 35f, 1f);
        hulk.exitDirection = "Right";
        int rand = UnityEngine.Random.Range(0, 2);
        if (rand == 0) {
            hulk.redirectDirection = "Up";       
        } else {
            hulk.redirectDirection = "Down";
        }

        shiftingLeft = false;
        shiftingUp = false;
        shiftingDown = false;
        shiftingRight = true;
        hulk.startHolder = gameTiles[2, 2].rightEnd;
        hulk.endHolder = hulk.gameObject.transform.position;

        transitionNeeded = true;
    }

    /// <summary>
    /// Moves tiles one row toward higher indices, with row 4 wrapping to row 0. The redirect is
    /// Right or Left.
    /// </summary>
    public void ShiftGridUp()
    {

        if (!hulk.finalTile)
        {
            tileOffset = tileOffsets[2].Value;
        }
        else
        {
            tileOffset = tileOffsets[4].Value;
        }
        for (int g = 0; g < GridSize; g++)
        {
            for (int w = 0; w < GridSize; w++)
            {
                if (g == 4)
                {
                    gameTiles[w, g].endPosition = GetTilePosition(w, 0);
                    gameTiles[w, g].needsTransition = false;
                }
                else
                {
                    gameTiles[w, g].endPosition = GetTilePosition(w, g + 1);
                    gameTiles[w, g].needsTransition = true;
                }
            }
        }
        // Up to center
        hulk.hulkAnimator.runtimeAnimatorController = hulk.hulkBackAnim;
        hulk.transform.localScale = new Vector3(40f, 40f, 1f);
        hulk.exitDirection = "Up";
        int rand = UnityEngine.Random.Range(0, 2);
        if (rand == 0) {
            hulk.redirectDirection = "Right";       
        } else {
            hulk.redirectDirection = "Left";
        }

		shiftingLeft = false;
		shiftingUp = true;
		shiftingDown = false;
		shiftingRight = false;
        // Uses the centre's upStart rather than an end point, unlike the left and right shifts.
        hulk.startHolder = gameTiles[2, 2].upStart;
        hulk.endHolder = hulk.gameObject.transform.position;

        transitionNeeded = true;
    }

    /// <summary>
    /// Opposite of ShiftGridUp: rows step toward index 0 and row 0 wraps to row 4. Offset entry 3
    /// is used, and startHolder is downStart.
    /// </summary>
    public void ShiftGridDown()
    {
        if (!hulk.finalTile)
        {
            tileOffset = tileOffsets[3].Value;
        }
        else
        {
            tileOffset = tileOffsets[4].Value;
        }
        for (int g = 0; g < GridSize; g++)
        {
            for (int w = 0; w < GridSize; w++)
            {
                if (g == 0)
                {
                    gameTiles[w, g].endPosition = GetTilePosition(w, 4);
                    gameTiles[w, g].needsTransition = false;
                }
                else
                {
                    gameTiles[w, g].endPosition = GetTilePosition(w, g - 1);
                    gameTiles[w, g].needsTransition = true;
                }
            }
        }
        // Down to center
        hulk.hulkAnimator.runtimeAnimatorController = hulk.hulkFrontAnim;
        hulk.transform.localScale = new Vector3(35f, 35f, 1f);
        hulk.exitDirection = "Down";
        int rand = UnityEngine.Random.Range(0, 2);
        if (rand == 0) {
            hulk.redirectDirection = "Right";       
        } else {
            hulk.redirectDirection = "Left";
        }

        shiftingLeft = false;
        shiftingUp = false;
        shiftingDown = true;
        shiftingRight = false;
        hulk.startHolder = gameTiles[2, 2].downStart;
        hulk.endHolder = hulk.gameObject.transform.position;

        transitionNeeded = true;
    }
}
