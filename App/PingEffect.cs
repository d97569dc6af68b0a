/*
 * Sweeps two images across their parent in a loop. Progress runs on unscaled time, so it keeps
 * moving at a time scale of zero. Each frame the progress is eased by EaseInOut and written into
 * both anchors' x, which puts the main image at the eased position and the follower one parent
 * width behind it. On each wrap the two images swap roles.
 */
using UnityEngine;
using UnityEngine.UI;

public class PingEffect : MonoBehaviour
{
    [SerializeField] private float pingDuration = 1f;
    [SerializeField] private EaseInOut easeInOut;

    [SerializeField] private Image pingImageA;
    [SerializeField] private Image pingImageB;

    private Image mainImage;
    private Image followerImage;

    private float pingPercentage;

    private void Awake()
    {
        this.mainImage = this.pingImageA;

        this.followerImage = this.pingImageB;

        this.pingPercentage = 0f;
    }

    private void OnEnable()
    {
        this.pingImageA.enabled = true;
        this.pingImageB.enabled = true;
    }

    private void OnDisable()
    {
        this.pingImageA.enabled = false;
        this.pingImageB.enabled = false;
    }

    public void Update()
    {
        this.pingPercentage += Time.unscaledDeltaTime / this.pingDuration;
        if (this.pingPercentage >= 1f)
        {
            // Subtracting 1 keeps the overshoot: with a 1 s duration, 0.95 plus a 0.1 s frame
            // gives 0.05 rather than 0.
            this.pingPercentage -= 1f;

            // After the swap the old follower, now near 0, leads, and the old main image, near 1,
            // jumps back to near -1.
            this.mainImage = this.mainImage == this.pingImageA ? this.pingImageB : this.pingImageA;
            this.followerImage = this.followerImage == this.pingImageA ? this.pingImageB : this.pingImageA;
        }

        var easedPercentage = this.easeInOut.GetValue(this.pingPercentage);
        MoveImage(this.mainImage.rectTransform, easedPercentage);
        // easedPercentage - 1 places the follower just left of the main image, in anchor units.
        MoveImage(this.followerImage.rectTransform, easedPercentage - 1f);
    }

    private void MoveImage(RectTransform transform, float anchorX)
    {
        var anchorMin = transform.anchorMin;
        anchorMin.x = anchorX;
        transform.anchorMin = anchorMin;

        var anchorMax = transform.anchorMax;
        anchorMax.x = anchorX;
        transform.anchorMax = anchorMax;
    }
}
