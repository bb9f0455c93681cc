/*
 * Answer slot whose collider is on only while a block is attached. When interaction is allowed,
 * clicking it asks the writing game to free that block.
 */
using UnityEngine;
using QuateVia.ingame;
using QuateVia.game;

public class Slot : MonoBehaviour
{
    private Collider2D _collider;
    private WordFormingItem attachedBlock;
    private BaseWritingGame gameModule;
    public WordFormingItem AttachedBlock
    {
        get { return attachedBlock; }
        // Toggling enabled runs OnEnable or OnDisable, which switches the collider.
        set { attachedBlock = value; this.enabled = attachedBlock != null; }
    }

    void OnEnable()
    {
        if (_collider != null)
            _collider.enabled = true;
    }

    void OnDisable()
    {
        if (_collider != null)
            _collider.enabled = false;
    }

    void Start()
    {
        gameModule = GameModule.FindModule<BaseWritingGame>();
        gameObject.AddEventListener<MouseClickedEvent>(SlotClicked);
        _collider = GetComponent<Collider2D>();
        // OnEnable may run before the collider is cached, so the current state is applied here.
        _collider.enabled = this.enabled;

    }

    void SlotClicked(MouseEvent e)
    {
        if (gameModule.AllowInteraction)
        {
            gameModule.FreeSlot(AttachedBlock);
        }
    }
}
