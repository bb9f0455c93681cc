/*
 * Enlarges the text under its game object to 1.5 times its original size while enabled, and
 * restores the original size when disabled or destroyed. Start gathers the TextMesh, TextMeshPro
 * and TextMeshProUGUI components in its children, records the sizes of one kind, applies the
 * enlargement and registers the instance in a static list. LateUpdate recomputes the size from the
 * recorded values every frame, so the magnification never compounds and overrides size changes
 * made elsewhere. DestroyInstances removes every registered component at once.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Add this to a gameobject that holds TextMesh or TextMeshPro components whose
/// text should be magnified while this component is enabled.
/// Disabling or destroying the component restores the original text size.
/// 
/// Input:
/// -- The gameobject with MagnifyText script must have TextMesh / TMP component(s)
///    on itself or on its children.
/// 
/// </summary>
public class MagnifyText : MonoBehaviour {
	
    private TextMesh[] texts;
    private TextMeshPro[] tmpTexts;
    private TextMeshProUGUI[] uguiTexts;
    /// <summary>
    /// Holds the original sizes of one component kind only, chosen in the order TextMeshPro, then
    /// UGUI, then TextMesh; its indexes match that kind's array.
    /// </summary>
    private float[] origSize;
    private bool gotTexts;
    private bool gotTMPTexts;
    private bool gotUGUITexts;
    /// <summary>
    /// Shared by all instances; Start adds to it, OnDestroy removes from it, and DestroyInstances
    /// reads it.
    /// </summary>
    private static System.Collections.Generic.List<MagnifyText> instances;

	void Start() {

        texts = GetComponentsInChildren<TextMesh>(true);
        tmpTexts = GetComponentsInChildren<TextMeshPro>(true);
        uguiTexts = GetComponentsInChildren<TextMeshProUGUI>(true);

        gotTexts = texts != null && texts.Length > 0;
        gotTMPTexts = tmpTexts != null && tmpTexts.Length > 0;
        gotUGUITexts = uguiTexts != null && uguiTexts.Length > 0;
        
        if(!gotTexts && !gotTMPTexts && !gotUGUITexts)
        {
            Debug.LogError("MagnifyText added to " + gameObject + " without TextMesh / TMP component(s)!");
            this.enabled = false;
            return;
        }

        // Sizes are recorded only for the kind that MagnifyTextSize will resize: when TextMesh and
        // TextMeshPro are both present, origSize follows tmpTexts and the TextMesh objects are
        // left unchanged.
        if (gotTexts && !gotTMPTexts && !gotUGUITexts) {
            origSize = new float[texts.Length];
        }
        else if (gotTMPTexts)
        {
            origSize = new float[tmpTexts.Length];
        }
        else
        {
            origSize = new float[uguiTexts.Length];
        }
		
        for(int i = 0; i < origSize.Length; i++)
        {
            if (gotTexts && !gotTMPTexts && !gotUGUITexts)
            {
                origSize[i] = texts[i].characterSize;
            }
            else if (gotTMPTexts)
            {
                origSize[i] = tmpTexts[i].fontSize;
            }
            else
            {
                origSize[i] = uguiTexts[i].fontSize;
            }
        }

		MagnifyTextSize();

        if(instances == null)
        {
            instances = new System.Collections.Generic.List<MagnifyText>();
        }
        instances.Add(this);
	}
	
    /// <summary>
    /// On first activation Unity calls OnEnable before Start, while all three flags are still
    /// false, so this call does nothing and Start applies the first magnification.
    /// </summary>
    private void OnEnable()
    {
        MagnifyTextSize();
    }

	private void OnDisable() {
		ResetTextSize();
	}
	
    private void OnDestroy()
    {
        ResetTextSize();
        if(instances != null)
        {
            instances.Remove(this);
        }
    }

	/// <summary>
	/// Reapplies the size every frame from origSize: a fontSize of 20 stays at 30 and never grows
	/// to 45.
	/// </summary>
	void LateUpdate () {
		MagnifyTextSize();
	}
	
	private void MagnifyTextSize() {
        if (gotTMPTexts)
        {
            for (int i = 0; i < tmpTexts.Length; i++)
            {
                float size = origSize[i] * 1.5f;
                tmpTexts[i].fontSize = size;
            }
        }
        else if(gotUGUITexts)
        {
            for (int i = 0; i < uguiTexts.Length; i++)
            {
                float size = origSize[i] * 1.5f;
                uguiTexts[i].fontSize = size;
            }
        }
        else if(gotTexts)
        {
            for(int i = 0; i < texts.Length; i++)
            {
                texts[i].characterSize = origSize[i] * 1.5f;
            }
		}
	}
	
	private void ResetTextSize() {
        if (gotTMPTexts)
        {
            for (int i = 0; i < tmpTexts.Length; i++)
            {
                float size = origSize[i];
                tmpTexts[i].fontSize = size;
            }
        }
        else if (gotUGUITexts)
        {
            for (int i = 0; i < uguiTexts.Length; i++)
            {
                float size = origSize[i];
                uguiTexts[i].fontSize = size;
            }
        }
        else if(gotTexts)
        {
            for(int i = 0; i < texts.Length; i++)
            {
                texts[i].characterSize = origSize[i];
            }
		}
	}

    static public void DestroyInstances()
    {
        if(instances == null || instances.Count <= 0)
        {
            return;
        }
        // Object.Destroy takes effect later in the frame, so the Remove in OnDestroy does not
        // change the list while this loop runs over it.
        foreach(MagnifyText m in instances)
        {
            Object.Destroy(m);
        }
        instances.Clear();
    }
}
