/*
 * Forwards a UI click to the current trial game's item behaviour as a BaseEvent whose sender is
 * this game object.
 */
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame.quizgame
{
    public class QuizItemClickListener : MonoBehaviour
    {
        public void OnClick()
        {
            var baseTrialGame = GameModule.FindModule<BaseTrialGame>();
            BaseEvent baseEvent = new BaseEvent();
            baseEvent.sender = gameObject;
            baseTrialGame.itemBehaviour.ItemClicked(baseEvent);
        }
    }
}
