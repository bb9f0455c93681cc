/*
 * Previous or next stream button: on each enable it finds the current stream's position in the
 * global stream list and takes the neighbouring name, hiding itself when the current name is not
 * listed or there is no neighbour that way. The next button also shows a tutorial arrow while the
 * player has not tried any level of that stream. Clicking opens the neighbour's level view with
 * the stream from GetStream, without a copy.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Analysis;

namespace QuateVia.levelselector.stars
{
    /**
     * Previous / next stream selector button
     */
    public class StreamChangeButton : MonoBehaviour
    {
        public bool previous;
        public TextMeshProUGUI buttonText;
        string streamName;
        public GameObject tutorialArrow;

        private void OnEnable()
        {
            Init();
        }

        public void Init()
        {
            IList<string> allStreams = GameLevels.Instance.GetStreamNamesList();
            int currentStream = allStreams.IndexOf(StarsLevelSelector.currentStreamName);
            // Not found, including a null name, hides the button.
            if (currentStream < 0)
            {
                gameObject.SetActive(false);
                return;
            }
            if (previous)
            {
                if (currentStream <= 0)
                    gameObject.SetActive(false);
                else
                    streamName = allStreams[currentStream - 1];
            }
            else
            {
                if (currentStream >= allStreams.Count - 1)
                    gameObject.SetActive(false);
                else
                {
                    streamName = allStreams[currentStream + 1];

                    bool tryAnyLeveFromStream = false;

                    GameLevelStream stream = GameLevels.Instance.GetStream(streamName);
                    for (int i = 0; i < stream.streamLevels.Count; ++i)
                    {
                        // Any level of the next stream with at least one try hides the arrow.
                        if (PlayerHandler.CurrentPlayer.playedLevels.GetTimesTried(stream.streamLevels[i].FullName) > 0)
                        {
                            tryAnyLeveFromStream = true;
                            break;
                        }
                    }

                    tutorialArrow.SetActive(!tryAnyLeveFromStream);
                }
            }

            buttonText.text = streamName;
        }

        public void OnClick()
        {
            GameModule.FindModule<StarsLevelSelector>().ShowStreamLevels(GameLevels.Instance.GetStream(streamName));
        }
    }
}
