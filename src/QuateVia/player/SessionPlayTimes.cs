/*
 * Accumulates three millisecond timers for the current session and derives, from the level timer,
 * how many full session lengths (game.GameSettings.SessionLevelTimeSeconds) have been played.
 * UnRestricted and RestrictExtraActivies together gate extra activities between finished sessions,
 * while ResetTimes zeroes all timers and raises ResetEvent.
 */
using UnityEngine;
using QuateVia.ValtaNix;

namespace QuateVia.player
{
    /// <summary>
    /// Two sessions
    /// 1: Levels session
    /// 2: Everything else
    /// </summary>
    public class SessionPlayTimes
    {
        /// <summary>
        /// Starts at 1, so extra activities open once the first full session is finished;
        /// RestrictExtraActivies moves the target on to the next one.
        /// </summary>
        private int _finishedSessionIndex = 1;
        
        public long sessionLevelPlayTimeMS { get; private set; }
        public float sessionLevelPlayTimeSeconds { get { return TimeUnits.MSToSec(sessionLevelPlayTimeMS); } }
        public long sessionTotalPlayTimeMS { get; private set; }
        public float sessionTotalPlayTimeSeconds { get { return TimeUnits.MSToSec(sessionTotalPlayTimeMS); } }
        public long extraActivityTimeMS { get; private set; }
        public float extraActivityTimeSeconds { get { return TimeUnits.MSToSec(extraActivityTimeMS); } }

        private event DefaultDelegate _resetEvent;

        public event DefaultDelegate ResetEvent
        {
            add { _resetEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(_resetEvent, value); }
            remove { _resetEvent -= value; }
        }
        
        public SessionPlayTimes()
        {
            
        }

        protected void InvokeSceneEnded()
        {
            if (_resetEvent != null)
            {
                _resetEvent();
            }
        }
        
        public void IncreaseSessionLevelPlayTime(long timeMS)
        {
            sessionLevelPlayTimeMS += timeMS;
        }

        public bool UnRestricted
        {
            // After RestrictExtraActivies the index is above TimesFinished, so this stays false
            // until another full session of level time is added.
            get { return _finishedSessionIndex == TimesFinished; }
        }

        public int TimesFinished
        {
            // Whole sessions played, rounded down: if the session length is 600 s, 1500 s of level
            // time gives 2.
            get { return (int)(sessionLevelPlayTimeSeconds / game.GameSettings.SessionLevelTimeSeconds); }
        }

        public float LatestSessionPlayTimePercentage
        {
            // Fraction of the current unfinished session: in the same example (1500 % 600) / 600 =
            // 0.5.
            get { return ((sessionLevelPlayTimeSeconds % game.GameSettings.SessionLevelTimeSeconds) / game.GameSettings.SessionLevelTimeSeconds).Clamp(0f, 1f); }
        }

        public void IncreaseSessionPlayTime(long timeMS)
        {
            sessionTotalPlayTimeMS += timeMS;
        }
        
        public void IncreaseExtraActivityTime(long timeMS)
        {
            extraActivityTimeMS += timeMS;
        }

        public void ResetTimes()
        {
            sessionLevelPlayTimeMS = 0;
            sessionTotalPlayTimeMS = 0;
            extraActivityTimeMS = 0;
            if (_resetEvent != null)
            {
                _resetEvent();
            }
        }

        public void RestrictExtraActivies()
        {
            extraActivityTimeMS = 0;
            _finishedSessionIndex++;
        }
    }
}
