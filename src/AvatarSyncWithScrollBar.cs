/*
 * Keeps a 3D avatar's x position in step with a horizontally scrolling UI list. Start records
 * where the world-space target begins and how far the avatar sits from it. Init runs once the
 * list's content exists and works out how far the target must travel across the full scroll range,
 * using camera viewport widths at two depths. UpdatePosition moves the target by that range times
 * the scroll's normalized position and refreshes the arrow buttons. Update then feeds the target's
 * x plus the stored offset to the avatar every frame. UpdatePosition does nothing until Init has
 * run and the content is wider than its viewport.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarSyncWithScrollBar : MonoBehaviour
{
    public AvatarAnimationAdjuster avatar;
    public Transform targetTransform;
    public ScrollRect scrollRect;
    public Vector3 initialTargetPos;

    // Start is called before the first frame update
    void Start()
    {
        avatar.targetPosition = avatar.positionTransform.position;
        initialTargetPos = targetTransform.position;
        // The avatar's x offset from the target is fixed here, so later movement of the target
        // carries the avatar by the same amount.
        targetDeltaX = avatar.positionTransform.position.x - initialTargetPos.x;

        scrollPanelWidth = ((RectTransform)scrollRect.transform).rect.width;
    }

    public void AutoScrollToPos(int dir)
    {
        // The sign of dir picks the direction, and each unit adds twice the viewport width of
        // velocity. Before Init, this uses the width measured in Start.
        scrollRect.velocity += new Vector2(dir * scrollPanelWidth * 2f, 0);
    }

    private bool initialized = false;
    public RectTransform itemsPanel;
    public bool canScroll { get; private set; }
    private float scrollSize;
    private float targetDeltaX;
    public ShopButtonScroll scrollButtons;
    public Camera perspectiveCamera;
    private float screenWorldWidthAtPlayer;
    private float scrollPanelWidth;
    private float contentWidth;

    void Update()
    {
        // Runs every frame whether or not the list can scroll, so the avatar still follows if the
        // target is moved elsewhere.
        avatar.SetTargetX(targetTransform.position.x + targetDeltaX); // Avatar x pos synced
    }

    public void UpdatePosition()
    {
        if (initialized && canScroll)
        {
            // A normalized position of 0 leaves the target at its start, and 1 moves it right by
            // the full scrollSize. For example, 0.5 with scrollSize 15 moves it 7.5 units.
            targetTransform.position = initialTargetPos + (Vector3.right * scrollSize) * scrollRect.horizontalNormalizedPosition; // Layout x pos synced
            scrollButtons.UpdateButtons();
        }
    }

    [ContextMenu("ReInit")]
    internal void Init()
    {
        Vector3[] itemPanelCorners = new Vector3[4];
        ((RectTransform)itemsPanel.transform).GetWorldCorners(itemPanelCorners);
        // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so corners 2 and
        // 0 span the panel's world width.
        float itemPanelWidth = itemPanelCorners[2].x - itemPanelCorners[0].x;
        Vector3 avatarPos = avatar.transform.position;
        // This difference is used as the viewport depth passed to ViewportToWorldPoint, so both
        // edge points lie in the plane of the avatar.
        float distance = avatarPos.z - perspectiveCamera.transform.position.z;
        // Samples the left and right screen edges a third of the way up the viewport.
        Vector3 p0Bot = perspectiveCamera.ViewportToWorldPoint(new Vector3(0, 0.33f, distance));
        Vector3 p1Bot = perspectiveCamera.ViewportToWorldPoint(new Vector3(1, 0.33f, distance));
        screenWorldWidthAtPlayer = p1Bot.x - p0Bot.x;
        // The same edges are sampled again 1.5 units deeper to get a second, wider width.
        distance += 1.5f;
        p0Bot = perspectiveCamera.ViewportToWorldPoint(new Vector3(0, 0.33f, distance));
        p1Bot = perspectiveCamera.ViewportToWorldPoint(new Vector3(1, 0.33f, distance));
        float screenWorldWidthAt15MetresAway = p1Bot.x - p0Bot.x;
        // Perspective width grows in proportion to depth, so the ratio is above 1. For example,
        // widths 8 at depth 10 and 9.2 at depth 11.5 give 1.15.
        float ratio = screenWorldWidthAt15MetresAway / screenWorldWidthAtPlayer;
        // This is the scaled panel width minus what is already visible. For example, panel width
        // 20 times 1.15 is 23, and 23 − 8 gives 15 units of travel.
        scrollSize = (itemPanelWidth * ratio) - screenWorldWidthAtPlayer;
        contentWidth = scrollRect.content.rect.width;
        scrollPanelWidth = ((RectTransform)scrollRect.transform).rect.width;
        // If the content fits inside the viewport, canScroll stays false, which hides both arrows
        // and stops UpdatePosition from moving the target.
        canScroll = contentWidth > scrollPanelWidth;
        initialized = true;
        scrollButtons.UpdateButtons();
    }
}
