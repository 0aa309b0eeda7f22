/*
 * Drives two five-item UI carousels that turn until named items sit in the centre slot. List order
 * is slot order, the matching Trans arrays give each slot's position, size and scale, and index 2
 * is the centre. SetCarousel stores target names and raises setCarousels. Update then starts
 * carouselMove once, which keeps moving the front item to the back of each list and runs
 * carouselRotate to tween every item to its new slot. When both centres match, the move clears
 * setCarousels and carouselMoving.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CarouselController : MonoBehaviour
{
    /// <summary>
    /// Five slot templates per side, and item i is placed at slot i, so both arrays and both lists
    /// need at least five entries.
    /// </summary>
    public RectTransform[] leftCarouselTrans;
    public RectTransform[] rightCarouselTrans;
    /// <summary>
    /// carouselMove rotates these lists. The item at index 2 gets mainImage, the top sibling index
    /// and visible text.
    /// </summary>
    public List<CarouselItem> leftCarousel;
    public List<CarouselItem> rightCarousel;

    /// <summary>
    /// Set once the centre item on that side has the target name. SetCarousel clears them.
    /// </summary>
    private bool leftFound;
    private bool rightFound;

    /// <summary>
    /// Raised by SetCarousel and cleared by carouselMove when it finishes. While it is set, Update
    /// refreshes which item texts are visible.
    /// </summary>
    private bool setCarousels;
    /// <summary>
    /// Guards Update so that only one carouselMove runs at a time.
    /// </summary>
    private bool carouselMoving;
    private string leftDisplay;
    private string rightDisplay;

    private int leftOffset;
    private int rightOffset;

    /// <summary>
    /// Elapsed time of the current rotate tween. lerpTime is the tween length in seconds.
    /// </summary>
    private float lerpTimer;
    private float lerpTime = 1f;

    void Start()
    {
        QuickShuffle();
    }

    /// <summary>
    /// Snaps every item straight to its slot's position, scale and size without animation, then
    /// applies the same layering and sprites as LerpShuffle.
    /// </summary>
    void QuickShuffle()
    {
        for (int i = 0; i < 5; i++)
        {
            leftCarousel[i].GetComponent<RectTransform>().anchoredPosition = leftCarouselTrans[i].anchoredPosition;
            leftCarousel[i].GetComponent<RectTransform>().localScale = leftCarouselTrans[i].localScale;
            leftCarousel[i].GetComponent<RectTransform>().sizeDelta = leftCarouselTrans[i].sizeDelta; 

            rightCarousel[i].GetComponent<RectTransform>().anchoredPosition = rightCarouselTrans[i].anchoredPosition;
            rightCarousel[i].GetComponent<RectTransform>().localScale = rightCarouselTrans[i].localScale;
            rightCarousel[i].GetComponent<RectTransform>().sizeDelta = rightCarouselTrans[i].sizeDelta;

            // Slots 0, 1, 3, 4 and 2 get sibling indexes 0 to 4 in that order. The outer slots
            // draw first, their neighbours draw over them, and centre slot 2 draws last so it is
            // on top. Only the centre uses mainImage.
            if (i == 0)
            {
                leftCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(0);
                rightCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(0);
                leftCarousel[i].GetComponent<Image>().sprite = leftCarousel[i].GetComponent<CarouselItem>().smallerImage;
                rightCarousel[i].GetComponent<Image>().sprite = rightCarousel[i].GetComponent<CarouselItem>().smallerImage;
            }
            else if (i == 1)
            {
                leftCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(1);
                rightCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(1);
                leftCarousel[i].GetComponent<Image>().sprite = leftCarousel[i].GetComponent<CarouselItem>().smallerImage;
                rightCarousel[i].GetComponent<Image>().sprite = rightCarousel[i].GetComponent<CarouselItem>().smallerImage;
            }
            else if (i == 2)
            {
                leftCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(4);
                rightCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(4);
                leftCarousel[i].GetComponent<Image>().sprite = leftCarousel[i].GetComponent<CarouselItem>().mainImage;
                rightCarousel[i].GetComponent<Image>().sprite = rightCarousel[i].GetComponent<CarouselItem>().mainImage;
            }
            else if (i == 3)
            {
                leftCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(2);
                rightCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(2);
                leftCarousel[i].GetComponent<Image>().sprite = leftCarousel[i].GetComponent<CarouselItem>().smallerImage;
                rightCarousel[i].GetComponent<Image>().sprite = rightCarousel[i].GetComponent<CarouselItem>().smallerImage;
            }
            else if (i == 4)
            {
                leftCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(3);
                rightCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(3);
                leftCarousel[i].GetComponent<Image>().sprite = leftCarousel[i].GetComponent<CarouselItem>().smallerImage;
                rightCarousel[i].GetComponent<Image>().sprite = rightCarousel[i].GetComponent<CarouselItem>().smallerImage;
            }
        }
    }

    /// <summary>
    /// Prepares a tween instead of snapping: it records each item's current position and size as
    /// the start and its slot's values as the end, for carouselRotate to interpolate. Layering and
    /// sprites switch at once, before any motion. localScale is not tweened.
    /// </summary>
    void LerpShuffle()
    {
        for (int i = 0; i < 5; i++)
        {
            leftCarousel[i].startingPos = leftCarousel[i].GetComponent<RectTransform>().anchoredPosition;
            leftCarousel[i].endPos = leftCarouselTrans[i].anchoredPosition;
            leftCarousel[i].startingSize = leftCarousel[i].GetComponent<RectTransform>().sizeDelta;
            leftCarousel[i].endSize = leftCarouselTrans[i].sizeDelta;

            rightCarousel[i].startingPos = rightCarousel[i].GetComponent<RectTransform>().anchoredPosition;
            rightCarousel[i].endPos = rightCarouselTrans[i].anchoredPosition;
            rightCarousel[i].startingSize = rightCarousel[i].GetComponent<RectTransform>().sizeDelta;
            rightCarousel[i].endSize = rightCarouselTrans[i].sizeDelta;

            if (i == 0)
            {
                leftCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(0);
                rightCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(0);
                leftCarousel[i].GetComponent<Image>().sprite = leftCarousel[i].GetComponent<CarouselItem>().smallerImage;
                rightCarousel[i].GetComponent<Image>().sprite = rightCarousel[i].GetComponent<CarouselItem>().smallerImage;
            }
            else if (i == 1)
            {
                leftCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(1);
                rightCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(1);
                leftCarousel[i].GetComponent<Image>().sprite = leftCarousel[i].GetComponent<CarouselItem>().smallerImage;
                rightCarousel[i].GetComponent<Image>().sprite = rightCarousel[i].GetComponent<CarouselItem>().smallerImage;
            }
            else if (i == 2)
            {
                leftCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(4);
                rightCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(4);
                leftCarousel[i].GetComponent<Image>().sprite = leftCarousel[i].GetComponent<CarouselItem>().mainImage;
                rightCarousel[i].GetComponent<Image>().sprite = rightCarousel[i].GetComponent<CarouselItem>().mainImage;
            }
            else if (i == 3)
            {
                leftCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(2);
                rightCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(2);
                leftCarousel[i].GetComponent<Image>().sprite = leftCarousel[i].GetComponent<CarouselItem>().smallerImage;
                rightCarousel[i].GetComponent<Image>().sprite = rightCarousel[i].GetComponent<CarouselItem>().smallerImage;
            }
            else if (i == 4)
            {
                leftCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(3);
                rightCarousel[i].GetComponent<RectTransform>().SetSiblingIndex(3);
                leftCarousel[i].GetComponent<Image>().sprite = leftCarousel[i].GetComponent<CarouselItem>().smallerImage;
                rightCarousel[i].GetComponent<Image>().sprite = rightCarousel[i].GetComponent<CarouselItem>().smallerImage;
            }
        }
    }

    public void SetCarousel(string leftName, string rightName)
    {
        // Resetting the found flags means that a call made during a running move makes the active
        // carouselMove keep turning toward the new names.
        leftDisplay = leftName;
        rightDisplay = rightName;
        setCarousels = true;
        leftFound = false;
        rightFound = false;
    }

    public void HideCarousel()
    {
        foreach (CarouselItem item in leftCarousel)
        {
            item.gameObject.SetActive(false);
        }

        foreach(CarouselItem item in rightCarousel)
        {
            item.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Tweens all ten items from their LerpShuffle start values to their slots over lerpTime
    /// seconds, one step per frame. On the last frame lerpTimer / lerpTime can exceed 1, and
    /// Vector2.Lerp clamps that, so every item ends exactly on its slot.
    /// </summary>
    public IEnumerator carouselRotate()
    {
        LerpShuffle();

        while (lerpTimer < lerpTime)
        {
            lerpTimer += Time.deltaTime;

            for (int i = 0; i < 5; i++)
            {
                leftCarousel[i].GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(leftCarousel[i].startingPos, leftCarousel[i].endPos, lerpTimer / lerpTime);
                leftCarousel[i].GetComponent<RectTransform>().sizeDelta = Vector2.Lerp(leftCarousel[i].startingSize, leftCarousel[i].endSize, lerpTimer / lerpTime);

                rightCarousel[i].GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(rightCarousel[i].startingPos, rightCarousel[i].endPos, lerpTimer / lerpTime);
                rightCarousel[i].GetComponent<RectTransform>().sizeDelta = Vector2.Lerp(rightCarousel[i].startingSize, rightCarousel[i].endSize, lerpTimer / lerpTime);
            }
            yield return new WaitForEndOfFrame();
        }
        yield return null;
    }

    /// <summary>
    /// Each pass checks one side at a time. If that side's centre (index 2) isn't yet the target,
    /// the pass moves the front item of that list to the back, which shifts every item one slot
    /// toward index 0. The pass then waits for a full rotate tween. Example: a target at index 4
    /// takes two shifting passes (4→3→2), then a third pass that finds the match and replays the
    /// tween with no shift. If a target name matches no item, that side keeps cycling.
    /// </summary>
    public IEnumerator carouselMove()
    {
        while (!leftFound || !rightFound)
        {
            if (!leftFound)
            {
                // Compares the centre item's GameObject name with the target name.
                if (leftCarousel[2].name != leftDisplay)
                {
                    CarouselItem temp = leftCarousel[0];
                    leftCarousel.RemoveAt(0);
                    leftCarousel.Add(temp);
                }
                else
                {
                    leftFound = true;
                }
            }

            if (!rightFound)
            {
                if (rightCarousel[2].name != rightDisplay)
                {
                    CarouselItem temp = rightCarousel[0];
                    rightCarousel.RemoveAt(0);
                    rightCarousel.Add(temp);
                }
                else
                {
                    rightFound = true;
                }
            }

            // Zeroed so that the next carouselRotate runs its full lerpTime. Without this, its
            // loop would end at once.
            lerpTimer = 0f;
            yield return StartCoroutine(carouselRotate());
        }
        // Clearing both flags lets the next SetCarousel start a fresh move.
        setCarousels = false;
        carouselMoving = false;
    }

    public void Update()
    {
        if (setCarousels)
        {
            // Started once per move: carouselMove picks up new targets while it runs and clears
            // carouselMoving when it ends.
            if (!carouselMoving)
            {
                carouselMoving = true;
                StartCoroutine("carouselMove");
            }

            // While a move is pending, only the centre item's text is shown on each side, every
            // frame. The loop indexes rightCarousel by leftCarousel.Count, so both lists must be
            // the same length.
            for (int i = 0; i < leftCarousel.Count; i++)
            {
                if (i == 2)
                {
                    leftCarousel[i].avengerText.enabled = true;
                    rightCarousel[i].avengerText.enabled = true;
                }
                else
                {
                    leftCarousel[i].avengerText.enabled = false;
                    rightCarousel[i].avengerText.enabled = false;
                }
            }
        } 
    }
}
