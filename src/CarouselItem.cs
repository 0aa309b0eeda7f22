/*
 * Per-item carousel data: main and small sprites, tween start and end values, and label text.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarouselItem : MonoBehaviour {

    public Sprite mainImage;
    public Sprite smallerImage;

    public Vector2 startingPos;
    public Vector2 endPos;
    public Vector2 startingSize;
    public Vector2 endSize;

    public Text avengerText;

}
