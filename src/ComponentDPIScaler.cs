/*
 * Resizes a UI element so that its physical size stays between minSizeCM and maxSizeCm, and
 * optionally within a fraction of the screen. It finds a GraphoResolution above itself in Awake,
 * looks again in Start and throws if there is none, then registers OnCanvasScale with it. The
 * calculation also re-runs whenever the element's own rect changes. Each callback picks one of two
 * modes. The first rescales localScale from the current rect. The second, used when
 * constrainWithScale is off and a LayoutElement exists, rewrites the preferred and actual size
 * from the preferred sizes captured in Awake. The listener is removed on destroy.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ComponentDPIScaler : UIBehaviour
{
    [System.Serializable]
    public enum ConstraintDirection
    {
        Width, Height, Both
    }

    public const float INCH_TO_CM = 2.54f;

    /// <summary>
    /// Picks the dimension the centimetre limits measure. Both uses the larger side.
    /// </summary>
    public ConstraintDirection constraintDirection = ConstraintDirection.Both;

    //the rect transform
    private RectTransform rectTrans;

    public bool constrainToPhysicalSize = true;
    public float minSizeCM = 1.35f;
    public float maxSizeCm = 2.2f;

    public bool constrainToPercentage = false;
    
    [Range(0f, 1f)]
    [FormerlySerializedAs("constrainPercentage")]
    public float constrainPercentageVertical = 1;

    [Range(0f, 1f)]
    public float constrainPercentageHorizontal = 0;


    /// <summary>
    /// False resizes the rect and the LayoutElement instead of localScale. This only takes effect
    /// when a LayoutElement exists.
    /// </summary>
    public bool constrainWithScale = true;

    //Graphoresolution for resolution/scaling
    private GraphoResolution graphoRes;

    //The layout element (that contains the original preferred widht and height)
    private LayoutElement layout;

    /// <summary>
    /// Captured once in Awake. The rect mode always scales from these values, so repeated callbacks
    /// do not compound. They stay 0 without a LayoutElement.
    /// </summary>
    private float OriginalWidth;
    private float OriginalHeight;

    /// <summary>
    /// Reused by GetWorldCorners on every callback. Unity fills it as bottom-left, top-left,
    /// top-right, bottom-right.
    /// </summary>
    private Vector3[] corners = new Vector3[4];

    protected override void Awake()
    {
        base.Awake();
        rectTrans = (RectTransform)transform;
        
        graphoRes = transform.GetComponentUpwards<GraphoResolution>();

        layout = GetComponent<LayoutElement>();
        if (layout != null)
        {
            OriginalWidth = layout.preferredWidth;
            OriginalHeight = layout.preferredHeight;
        }
    }

    protected override void Start()
    {
        base.Start();

        if (graphoRes == null)
        {
            graphoRes = transform.GetComponentUpwards<GraphoResolution>();
        }

        if(graphoRes == null)
        {
            // Without a GraphoResolution the element would never receive scale callbacks, so Start
            // fails here instead.
            throw new System.InvalidOperationException("Could not find GraphoResolution component");
        }
        else
        {
            graphoRes.AddCanvasScaleListerer(OnCanvasScale, true);
        }
    }

    protected override void OnDestroy()
    { 
        base.OnDestroy();

        if(graphoRes != null)
        {
            graphoRes.RemoveCanvasScaleListener(OnCanvasScale);
        }
    }       

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        // Rect changes that arrive while no GraphoResolution has been found are ignored.
        if (graphoRes != null)
        {            
            ForceScaleUpdate();
        }
    }

    public void ForceScaleUpdate()
    {
        // Hands OnCanvasScale to graphoRes so it is run with the resolution component's canvas
        // values, without waiting for a canvas scale change.
        graphoRes.CallListener(OnCanvasScale);
    }

    private void OnCanvasScale(Canvas canvas, float scaleFactor, Vector2 screenSize, float dpi)
    {
        // The rect mode needs the captured preferred sizes, so without a LayoutElement the scale
        // mode runs even when constrainWithScale is false.
        if(!constrainWithScale && layout != null)
        {
            OnCanvasScaleRect(canvas, scaleFactor, screenSize, dpi);
        }
        else
        {
            OnCanvasScaleScale(canvas, scaleFactor, screenSize, dpi);
        }
    }

    private void OnCanvasScaleRect(Canvas canvas, float scaleFactor, Vector2 screenSize, float dpi)
    { 
        Rect r = rectTrans.rect;

        float toConstraint;

        switch (constraintDirection)
        {
            case ConstraintDirection.Width:
                toConstraint = OriginalWidth;
                break;
            case ConstraintDirection.Height:
                toConstraint = OriginalHeight;
                break;
            case ConstraintDirection.Both:
            default:
                toConstraint = Mathf.Max(OriginalWidth, OriginalHeight);
                break;
        }

        // An unset preferred size (LayoutElement uses -1) or a zero size leaves the element
        // unchanged.
        if(toConstraint <= 0)
        {
            return;
        }

        float scale = 1;
        if (constrainToPhysicalSize)
        {
            float tempSizePixels = toConstraint * scaleFactor;
            // Canvas units × scaleFactor gives pixels; ÷ dpi gives inches; × 2.54 gives cm.
            // Example: 50 units at factor 2 and 160 dpi gives 100 px, 0.625 in, about 1.59 cm.
            float tempSizeCm = tempSizePixels * INCH_TO_CM / dpi;

            if (tempSizeCm < minSizeCM)
            {
                // Scales up by min/current, so 0.9 cm against a 1.35 cm minimum gives 1.5. Above
                // the maximum, 4.4 cm against 2.2 cm gives 0.5.
                scale *= minSizeCM / tempSizeCm;
            }
            else if (tempSizeCm > maxSizeCm) {
                scale /=  tempSizeCm / maxSizeCm;
            }
        }

        layout.preferredWidth = OriginalWidth * scale;
        layout.preferredHeight = OriginalHeight * scale;

        r.width = OriginalWidth * scale;
        r.height = OriginalHeight*scale;

        if (constrainToPercentage)
        {
            float currentWidth = layout.preferredWidth;
            float currentHeight = layout.preferredHeight;

            // Screen pixels ÷ scaleFactor express the screen in canvas units, the same units as
            // the preferred sizes. Example: 1920×1080 at factor 2 gives 960×540.
            float maxWidth = screenSize.x / scaleFactor;
            float maxHeight = screenSize.y / scaleFactor;

                float extraScale = 1;

            // A horizontal percentage of exactly 0 means the vertical percentage is applied to the
            // dimension chosen by constraintDirection, or to both axes for Both. Any other value
            // limits width and height by their own percentages and keeps the smaller factor.
            if (constrainPercentageHorizontal == default(float))
            {

            float perc = constrainPercentageVertical;

            switch (constraintDirection)
            {
                case ConstraintDirection.Width:
                    extraScale = FindLimitedScale(currentWidth, maxWidth * perc);
                    break;
                case ConstraintDirection.Height:
                    extraScale = FindLimitedScale(currentHeight, maxHeight * perc);
                    break;
                case ConstraintDirection.Both:
                default:
                    extraScale = Mathf.Min(FindLimitedScale(currentWidth, maxWidth * perc), FindLimitedScale(currentHeight, maxHeight * perc));
                    break;
            }
            }
            else
            {
                extraScale = Mathf.Min(FindLimitedScale(currentWidth, maxWidth * constrainPercentageHorizontal),
                                FindLimitedScale(currentHeight, maxHeight * constrainPercentageVertical));
            }
            // extraScale only ever shrinks. For example, a height of 200 against 540 × 0.15 = 81
            // gives 0.405, and both sizes are recomputed from the originals.
            if (extraScale != 1)
            {
                layout.preferredWidth = OriginalWidth * scale*extraScale;
                layout.preferredHeight = OriginalHeight * scale * extraScale;

                r.width = OriginalWidth * scale * extraScale;
                r.height = OriginalHeight * scale * extraScale;
            }
        }


        // Applies the final size on both axes. The LayoutElement was updated above to match.
        rectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, r.width);
        rectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, r.height);

    }

    private void OnCanvasScaleScale(Canvas canvas, float scaleFactor, Vector2 screenSize, float dpi)
    {
        Rect r = rectTrans.rect;

        float toConstraint;

        switch (constraintDirection)
        {
            case ConstraintDirection.Width:
                toConstraint = r.width;
                break;
            case ConstraintDirection.Height:
                // The rect is read before localScale is applied, and localScale does not change
                // the rect, so repeated callbacks give the same scale.
                toConstraint = r.height;
                break;
            case ConstraintDirection.Both:
            default:
                toConstraint = Mathf.Max(r.width, r.height);
                break;
        }

        //Do not scale with 0 size object
        if (toConstraint <= 0)
        {
            return;
        }

        float scale = 1;

        if (constrainToPhysicalSize)
        {
            float tempSizePixels = toConstraint * scaleFactor;
            float tempSizeCm = tempSizePixels * INCH_TO_CM / dpi;

            if (tempSizeCm < minSizeCM)
            {
                scale *= minSizeCM / tempSizeCm;
            }
            else if (tempSizeCm > maxSizeCm)
            {
                scale /= (tempSizeCm / maxSizeCm);
            }
        }

        // Uniform scale on all axes keeps the aspect ratio.
        rectTrans.localScale = new Vector3(scale, scale, scale);

        if (constrainToPercentage)
        {
            rectTrans.GetWorldCorners(corners);
            // For a camera canvas the corners are projected to screen pixels. For an overlay
            // canvas the world coordinates already are pixels. Either way the sizes are compared
            // with screenSize without dividing by scaleFactor.
            if (canvas.worldCamera != null)
            {
                corners[0] = canvas.worldCamera.WorldToScreenPoint(corners[0]);
                corners[1] = canvas.worldCamera.WorldToScreenPoint(corners[1]);
                corners[2] = canvas.worldCamera.WorldToScreenPoint(corners[2]);
                corners[3] = canvas.worldCamera.WorldToScreenPoint(corners[3]);
            }


            float currentWidth = corners[2].x - corners[0].x;
            // Corner 2 minus corner 0 gives the on-screen width, and corner 1 minus corner 0 the
            // height. Both already include the scale just set.
            float currentHeight = corners[1].y - corners[0].y;          

            float extraScale = 1;
            if (constrainPercentageHorizontal == default(float))
            {
                float perc = constrainPercentageVertical;

                switch (constraintDirection)
                {
                    case ConstraintDirection.Width:
                        extraScale = FindLimitedScale(currentWidth, screenSize.x * perc);
                        break;
                    case ConstraintDirection.Height:
                        extraScale = FindLimitedScale(currentHeight, screenSize.y * perc);
                        break;
                    case ConstraintDirection.Both:
                    default:
                        extraScale = Mathf.Min(FindLimitedScale(currentWidth, screenSize.x * perc), FindLimitedScale(currentHeight, screenSize.y * perc));
                        break;
                }
            } else
            {
                extraScale = Mathf.Min(FindLimitedScale(currentWidth, screenSize.x * constrainPercentageHorizontal),
                                FindLimitedScale(currentHeight, screenSize.y * constrainPercentageVertical));
            }
            if (extraScale != 1)
            {
                // Because the measured size already contains scale, scale × extraScale lands
                // exactly on the limit. Example: scale 1.2 and a 240 px height against 1080 × 0.15
                // = 162 gives extraScale 0.675 and a final scale of 0.81.
                rectTrans.localScale = new Vector3(scale * extraScale, scale * extraScale, scale * extraScale);
            }
        }
    }

    private float FindLimitedScale(float currentSize, float maxSize)
    {
        // Returns the factor that brings currentSize down to maxSize, or 1 if it already fits, so
        // it never enlarges. A maxSize of 0, as from a percentage of 0, returns 0 for any positive
        // size.
        if(currentSize > maxSize)
        {
            return maxSize / currentSize;
        }

        return 1f;
    }
}
