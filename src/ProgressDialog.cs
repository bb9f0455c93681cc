/*
 * Shows a centred progress window with a spinning icon and one labelled bar per named task, kept
 * in a static list that other code fills through SetParams and Hide. Update advances the icon
 * angle, drops entries flagged as hidden and recomputes the layout when the static updateSize flag
 * is set. OnGUI draws from that layout, and pressing Escape disables the window and calls every
 * cancel listener. All access to the shared list goes through a lock on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProgressDialog : BaseDialog
{
    /// <summary>
    /// Static so the static SetParams can request a layout pass, which the next Update performs.
    /// </summary>
    private static bool updateSize;

    public const string DEFAULT_NAME = "default";
    public int iconTextureSize = 64;

    public Texture2D iconTexture;
    public Texture2D progressBGTexture;
    public Texture2D progressFillTexture;
    private volatile static List<ProgressParams> progressItems = new List<ProgressParams>();

    private Vector2 pos = new Vector2(0.0f, 0.0f);
    public float angle;
    private Vector2 iconSize;
    private float barHeight = 20f;
    private float margin = 2f;

    private Rect textureRect;
    private Vector2 rotatingIconPivot;

    private float barWidth;

    private void OnEnable()
    {
        UpdateSettings();
    }

    /// <summary>
    /// Scales the icon to fit an iconTextureSize square while keeping its aspect ratio: a 128x64
    /// texture with size 64 gives factors 0.5 and 1, so the smaller, 0.5, yields 64x32.
    /// </summary>
    private void UpdateSettings()
    {
        pos = new Vector2(Screen.width / 2, Screen.height / 2);

        if (iconTexture != null)
        {
            iconSize = new Vector2(iconTexture.width, iconTexture.height);
            var widthFactor = iconTextureSize / iconSize.x;
            var heightFactor = iconTextureSize / iconSize.y;
            var scale = Mathf.Min(widthFactor, heightFactor);
            iconSize = new Vector2(iconSize.x * scale, iconSize.y * scale);
        }
        updateSize = true;
    }

    private void Update() {
        angle += Time.deltaTime * 360f * 0.5f % 360f;
        lock (progressItems) {
            // Walks backwards because HideBar removes entries, which keeps the remaining indices
            // valid.
            for (int i = progressItems.Count - 1; i >=0 ; i--)
            {
                ProgressParams progressParams = progressItems[i];
                if (progressParams.hide) {
                    HideBar(progressParams);
                }
            }
        }

        if (updateSize) {
            UpdateSize();
        }
    }

    internal void Init(int windowID, string title, GUIHandler.GUIListener cancelListener) {
        this.windowID = windowID;
        this.title = title;
        this.listener = cancelListener;
    }

    void OnGUI() {
        if (GUIHandler.ESCPressed()) {
            Disabled = true;
            KeyboardReader.Instance.Flush();
            Input.ResetInputAxes();
            //inform cancel listeners if there is any
            lock (progressItems) {
                for (int i = 0; i < progressItems.Count; i++) {
                    if (progressItems[i].cancelListener != null) {
                        progressItems[i].cancelListener(this, null);
                    }
                }
            }
            if (listener != null) {
                listener(null, null);
            }
        }
        GUI.skin = skin;
        GUI.Box(windowRect, title);
        if (iconTexture != null) {
            // The matrix is saved and restored so only the icon is rotated, not the bars drawn
            // afterwards.
            var matrix = GUI.matrix;
            GUIUtility.RotateAroundPivot(angle, rotatingIconPivot);
            GUI.DrawTexture(textureRect, iconTexture);
            GUI.matrix = matrix;
        }
        if (progressItems.Count <= 0)
        {
            return;
        }
        // Bars start two margins below the icon's bottom edge.
        var yPos = rotatingIconPivot.y + textureRect.height * 0.5f + 2*margin;
        lock (progressItems) {
            for (int i = 0; i < progressItems.Count; i++) {
                ProgressParams progressParams = progressItems[i];
                if (progressParams.progressText != null) {
                    GUI.Label(new Rect(pos.x - barWidth * 0.5f, yPos, barWidth, barHeight), progressParams.progressText);
                    yPos += barHeight + 2 * margin;
                }

                float ratio = progressParams.currentStep / progressParams.maxSteps;
                GUI.DrawTexture(new Rect(pos.x - barWidth * 0.5f, yPos, barWidth, barHeight), progressBGTexture);
                GUI.DrawTexture(new Rect(pos.x - barWidth * 0.5f + margin, yPos + margin, (barWidth - 2 * margin) * ratio, barHeight - 2 * margin), progressFillTexture);

                string displayString;
                if (progressParams.showPercentage) {
                    // Rounds to the nearest whole percent and pads to width 3: a ratio of 0.456
                    // gives 45.6 + 0.5 = 46.1, shown as " 46%".
                    displayString = String.Format("{0,3}%", (int) (ratio * 100 + 0.5f));
                } else {
                    displayString = String.Format("{0,3} / {1,-3}", (int) progressParams.currentStep, (int) progressParams.maxSteps);
                }

                GUI.Label(new Rect(pos.x - barWidth * 0.5f, yPos, barWidth, barHeight), displayString);

                yPos += barHeight + 4 * margin;
            } 
        }
    }

    #region work_with_params

    /// <summary>
    /// An entry whose name is already listed is replaced in place, even if it is marked hidden, and
    /// Update then removes it; a new name is added only when not hidden, and the layout is flagged
    /// for recomputation.
    /// </summary>
    internal static void SetParams(ProgressParams progressParams)
    {
        lock (progressItems) {
            for (int i = 0; i < progressItems.Count; i++) {
                ProgressParams params2 = progressItems[i];
                if (params2.name == progressParams.name) {
                    progressItems[i] = progressParams;
                    return;
                }
            }
            if (!progressParams.hide) {
                progressItems.Add(progressParams);
                ProgressDialog.updateSize = true;
            }
        }
    }

    /// <summary>
    /// Removing the last entry disables the dialog; otherwise the window is resized on the next
    /// Update.
    /// </summary>
    private void HideBar(ProgressParams progressParams) {
        lock (progressItems) {
            progressItems.Remove(progressParams);
            if (progressItems.Count <= 0)
            {
                Disabled = true;
            }
            else {
                updateSize = true;
            }
        }
    }

    public void  HideAll() {
        lock (progressItems) {
            progressItems.Clear();
        }
        Disabled = true;
    }

    #endregion

    /// <summary>
    /// The window is a third of the screen wide, integer-divided, and bars take 80% of that: a
    /// 1200-pixel screen gives 400 and 320. Height sums the title area, icon, margins and two bar
    /// heights plus margins per entry, and the window, icon and pivot are all placed around the
    /// screen centre stored in pos.
    /// </summary>
    private void UpdateSize() {
        updateSize = false;
        float normalMaxWidth = Screen.width / 3;
        barWidth = normalMaxWidth*0.8f;
        barHeight = Mathf.Max(20, skin.label.fontSize + 8);
        var nameHeight = skin.box.fontSize + skin.box.border.vertical + skin.box.padding.vertical + 2*margin;
        float height;
        lock (progressItems) {
            height = nameHeight + iconSize.y + 6 * margin + progressItems.Count * (barHeight * 2 + 6*margin) + barHeight * 0.5f;
        }

        windowRect = new Rect(pos.x - normalMaxWidth * 0.5f,
            pos.y - height*0.5f,
            normalMaxWidth,
            height);

        textureRect = new Rect(pos.x - iconSize.x * 0.5f,
            pos.y - height*0.5f + nameHeight,
            iconSize.x,
            iconSize.y);

        rotatingIconPivot = new Vector2(textureRect.xMin + textureRect.width*0.5f,
            textureRect.yMin + textureRect.height*0.5f);

    }

    /// <summary>
    /// Sets hide on the first entry with that name and returns true, or false when no name matches;
    /// removal itself is left to Update.
    /// </summary>
    internal static bool Hide(string name)
    {
        lock (progressItems) {
            for (int i = 0; i < progressItems.Count; i++) {
                ProgressParams progressParams = progressItems[i];
                if (progressParams.name == name) {
                    progressParams.hide = true;
                    return true;
                }
            }
        }
        return false;
    }
}
