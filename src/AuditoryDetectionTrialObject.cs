/*
 * Trial object for one of the two answer buttons. It tints the button with activeColor when
 * activated and grey when deactivated. Its PlayInstruction coroutine lightens the button, shows an
 * audio icon, queues either the item's own sounds or a given clip, and waits for the sound
 * engine's finished callback before restoring the look. ResetTrialObject also returns any
 * GUIFadeOut to full opacity.
 */
using System.Collections;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;

public class AuditoryDetectionTrialObject : TrialObject
{
    public Color activeColor = Color.green;

    private bool playingInstruction;
    [SerializeField]
    private Image audioIcon;
    [SerializeField]
    private Button button;
    private ItemFadeOut fader;

    public bool IsPlayingInstruction
    {
        get { return playingInstruction; }
    }

    public bool IsFading
    {
        // True only while the object is active and an ItemFadeOut exists and is enabled.
        get { return gameObject.activeSelf && fader != null && fader.enabled; }
    }

    public IEnumerator PlayInstruction(QuateVia.sound.BaseSoundEngine soundEngine, AudioClip instruction = null)
    {
        Color originalColor = button.targetGraphic.color;
        // Lightens each RGB channel by 0.2, clamped to 1, and keeps alpha: a red of 0.9 becomes
        // 1.0.
        button.targetGraphic.color = new Color(Mathf.Clamp(button.targetGraphic.color.r + 0.2f, 0f, 1f), Mathf.Clamp(button.targetGraphic.color.g + 0.2f, 0f, 1f), Mathf.Clamp(button.targetGraphic.color.b + 0.2f, 0f, 1f), button.targetGraphic.color.a);
        audioIcon.enabled = true;

        playingInstruction = true;
        // The only place playingInstruction is cleared, so the loop below waits until the engine
        // invokes this callback.
        SoundListener instructionFinishedHandler = sound =>
        {
            playingInstruction = false;
        };
        if (instruction == null)
        {
            soundEngine.LoadAndQueueSounds(Item.ItemSounds, instructionFinishedHandler);
        }
        else
        {
            soundEngine.QueueSound(instruction, instructionFinishedHandler, null, 0f, 2);
        }
        while (playingInstruction)
        {
            yield return null;
        }
        audioIcon.enabled = false;
        button.targetGraphic.color = originalColor;
    }

    protected override void Awake()
    {
        // fader stays null when no ItemFadeOut is attached, and IsFading then reports false.
        fader = GetComponent<ItemFadeOut>();
        audioIcon.enabled = false;
    }

    public override void ResetTrialObject()
    {
        base.ResetTrialObject();
        GUIFadeOut fo = GetComponent<GUIFadeOut>();
        if (fo != null)
        {
            // Disables the fade and restores full opacity so a reused object starts fully visible.
            fo.enabled = false;
            fo.Alpha = 1.0f;
        }
    }

    protected override void Activate()
    {
        base.Activate();
        button.targetGraphic.color = activeColor;
    }

    protected override void Deactivate()
    {
        button.targetGraphic.color = Color.grey;
        base.Deactivate();
    }
}
