/*
 * Sets up one reusable track tile. PopulateTiles turns on one of four direction layouts, or an end
 * layout, and picks a left and right Avenger from that direction's arrays by index.
 * ActivateObstacles hands that direction's obstacle waypoints to the Hulk component. The building
 * sprite is random except on end tiles, which use buildingImages[4] and endRoad until the tile is
 * populated with a direction again.
 */
using UnityEngine;

public class Tile : MonoBehaviour
{
    public Hulk hulk;
    public Vector3 currentPosition, endPosition;

    public bool needsTransition;
    // 5 different types of buildings
    public Sprite[] buildingImages;
    public SpriteRenderer buildingImage;

    // There are 4 different versions of tiles for each part of the track.

    public Vector3 leftStart, leftEnd;
    public GameObject leftTileLayout;

    public Avenger[] leftLAvengers;
    public Avenger[] leftRAvengers;

    public Transform[] leftObstaclePath;

    public Vector3 rightStart, rightEnd;
    public GameObject rightTileLayout;
    public Avenger[] rightLAvengers;
    public Avenger[] rightRAvengers;
    public Transform[] rightObstaclePath;

    public Vector3 upStart, upEnd;
    public GameObject upTileLayout;
    public Avenger[] upLAvengers;
    public Avenger[] upRAvengers;

    public Transform[] upObstaclePath;

    public Vector3 downStart, downEnd;
    public GameObject downTileLayout;
    public Avenger[] downLAvengers;
    public Avenger[] downRAvengers;

    public Transform[] downObstaclePath;

    // End Tiles
    public GameObject finalTileLayout;
    public GameObject finalFront, finalBack;

    public bool finalTile = false;

    public Avenger leftAvenger, rightAvenger;

    public SpriteRenderer roadTile;
    public Sprite endRoad, normalRoad;

    public void RandomizeBuilding()
    {
        // Random.Range with ints excludes the max, so with five sprites it picks 0–3 and never the
        // end-tile sprite at index 4.
        int randomPick = Random.Range(0, buildingImages.Length - 1);
        buildingImage.sprite = buildingImages[randomPick];
    }

    public void ResetAvengers()
    {
        // The loop length comes from leftLAvengers, so all eight arrays must be at least that
        // long.
        for (int i = 0; i < leftLAvengers.Length; i++)
        {
            leftLAvengers[i].gameObject.SetActive(false);
            leftRAvengers[i].gameObject.SetActive(false);

            rightLAvengers[i].gameObject.SetActive(false);
            rightRAvengers[i].gameObject.SetActive(false);

            upLAvengers[i].gameObject.SetActive(false);
            upRAvengers[i].gameObject.SetActive(false);

            downLAvengers[i].gameObject.SetActive(false);
            downRAvengers[i].gameObject.SetActive(false);
        }
    }

    public void PopulateTiles(string direction, int avengerNumber)
    {
        ResetAvengers();

        if (hulk == null)
        {
            // Looks up the object named "Hulk" on first use. If none exists, Find returns null and
            // GetComponent throws.
            hulk = GameObject.Find("Hulk").GetComponent<Hulk>();
        }

        // All four direction layouts are turned off so that only one is showing.
        leftTileLayout.SetActive(false);
        rightTileLayout.SetActive(false);
        upTileLayout.SetActive(false);
        downTileLayout.SetActive(false);


        if (direction == "Left")
        {
            leftTileLayout.SetActive(true);
            // avengerNumber must be a valid index into the chosen direction's L and R arrays.
            leftAvenger = leftLAvengers[avengerNumber];
            rightAvenger = leftRAvengers[avengerNumber];
        }
        else if (direction == "Right")
        {
            rightTileLayout.SetActive(true);
            leftAvenger = rightLAvengers[avengerNumber];
            rightAvenger = rightRAvengers[avengerNumber];
        }
        else if (direction == "Up")
        {
            upTileLayout.SetActive(true);
            leftAvenger = upLAvengers[avengerNumber];
            rightAvenger = upRAvengers[avengerNumber];
        }
        else if (direction == "Down")
        {
            downTileLayout.SetActive(true);
            leftAvenger = downLAvengers[avengerNumber];
            rightAvenger = downRAvengers[avengerNumber];
        }
        else if (direction == "FinalBack")
        {
            // End tiles choose no Avengers, and ResetAvengers has already hidden them all.
            buildingImage.sprite = buildingImages[4];
            finalTileLayout.SetActive(true);
            finalBack.SetActive(true);
            roadTile.sprite = endRoad;
        }
        else if (direction == "FinalFront")
        {
            buildingImage.sprite = buildingImages[4];
            finalTileLayout.SetActive(true);
            finalFront.SetActive(true);
            roadTile.sprite = endRoad;
        }

        // An unrecognised direction also takes this branch and re-shows whichever Avengers were
        // chosen before.
        if (direction != "FinalFront" && direction != "FinalBack")
        {
            leftAvenger.gameObject.SetActive(true);
            rightAvenger.gameObject.SetActive(true);

            // A tile that was an end piece before shows a normal building and road again.
            finalTileLayout.SetActive(false);
            finalFront.SetActive(false);
            finalBack.SetActive(false);
            roadTile.sprite = normalRoad;
            // Only a tile still showing the end-tile sprite gets a new random building.
            if (buildingImage.sprite == buildingImages[4])
            {
                RandomizeBuilding();
            }
        }

    }

    /// <summary>
    /// Uses hulk as set by PopulateTiles or the inspector. The Final directions set no obstacle
    /// path.
    /// </summary>
    public void ActivateObstacles(string direction)
    {
        if (direction == "Left")
        {
            hulk.SetObstaclePath(leftObstaclePath);
        }
        else if (direction == "Right")
        {
            hulk.SetObstaclePath(rightObstaclePath);
        }
        else if (direction == "Up")
        {
            hulk.SetObstaclePath(upObstaclePath);
        }
        else if (direction == "Down")
        {
            hulk.SetObstaclePath(downObstaclePath);
        }
    }
}
