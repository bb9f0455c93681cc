/*
 * An automated driver for the player creation forms. Awake takes the form from the
 * GameController-tagged object when none is assigned. For the research form it also takes that
 * form's input field from additionalInfoObject. On enable, the robot fills in a timestamped robot
 * name and shares it through PlayerSelectorRobot.selectPlayerName. It excludes the player from
 * analysis, writes "robot" into the data field, and waits for the create button to become
 * interactable. It then clicks the button, waits, and activates the menu or classroom scene.
 */
using System.Collections;

using QuateVia.game;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public class NewPlayerFormRobot : Robot
    {
        [SerializeField]
        private BasePlayerCreationForm module;

        [SerializeField]
        private InputField additionalDataField;

        public override void Awake()
        {
            base.Awake();

            if (module == null)
            {
                GameObject gameController = GameObject.FindGameObjectWithTag("GameController");
                if (gameController != null)
                {
                    module = gameController.GetComponent<BasePlayerCreationForm>();

                    // The data field is looked up only when none is assigned and the form is the
                    // research variant.
                    if (additionalDataField == null && module is NewPlayerFormResearch)
                    {
                        GameObject additionalDataObject = ((NewPlayerFormResearch)module).additionalInfoObject;
                        if (additionalDataObject != null)
                        {
                            additionalDataField = additionalDataObject.GetComponentInChildren<InputField>();
                        }
                    }
                }
            }
        }

        private void OnEnable()
        {
            StartCoroutine(RunRobot());
        }

        /// <summary>
        /// The format is robot_YYYYMMDD_HHMMSS with zero padding, so names sort by time, to the
        /// second.
        /// </summary>
        private static string GetRobotName()
        {
            System.DateTime time = System.DateTime.Now;

            return string.Format(
                "robot_{0}{1}{2}_{3}{4}{5}",
                time.Year.ToString("D4"),
                time.Month.ToString("D2"), time.Day.ToString("D2"),
                time.Hour.ToString("D2"), time.Minute.ToString("D2"), time.Second.ToString("D2")
            );
        }

        private IEnumerator RunRobot()
        {
            string robotName = GetRobotName();

            module.playerNameField.text = robotName;
            PlayerSelectorRobot.selectPlayerName = robotName;
            module.excludeFromAnalysisToggle.isOn = true;

            if (additionalDataField != null)
            {
                additionalDataField.text = "robot";
            }

            // Allows one second for the create button to enable. After that a fresh RunRobot
            // starts, with a new name and refilled fields, and this run ends.
            float timeoutTime = Time.time + 1.0f;
            while (!module.createButton.interactable)
            {
                if (Time.time > timeoutTime)
                {
                    StartCoroutine(RunRobot());
                    yield break;
                }
                yield return null;
            }

            PointerEventData pointer = new PointerEventData(EventSystem.current);
            // Sends a pointer click through the event system so the button's listeners run as for
            // a user click.
            ExecuteEvents.Execute(module.createButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);

            // Reads the runtime parameter "uiAnimDelay", defaulting to 1 second. A negative value
            // becomes 0.1 seconds.
            float ui = Robot.GetRuntimeParam("uiAnimDelay", 1f); ;
            if (ui < 0f)
                ui = 0.1f;
            yield return new WaitForSeconds(ui);

            // Classroom PCs return to the classroom scene, all others to the menu.
            SceneName targetScene = SceneName.Menu;
            if (GameSettings.Instance.IsClassroomPC)
            {
                targetScene = SceneName.ClassroomPC;
            }

            Ekapeli.EkapeliInstance.ActivateModule(targetScene);
        }
    }
}
