/*
 * Reports a click on this image answer by sending an event, with this object as sender, to the
 * running trial game's item behaviour.
 */
using QuateVia.game;
using QuateVia.ingame.flashlight;

namespace QuateVia.ingame.imagetrial
{
    public class ImageTrialObject : UITrialObject
    {
        public void Answered()
        {
            BaseEvent clickEvent = new BaseEvent();
            clickEvent.sender = this.gameObject;
            GameModule.FindModule<BaseTrialGame>().itemBehaviour.ItemClicked(clickEvent);
        }
    }
}
