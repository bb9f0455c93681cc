/*
 * Requests a password-reset email for the typed address. Awake attaches EmailValidator to the
 * field's InputFieldValidator. Update keeps the button enabled only while the address is valid and
 * no auth request is in progress. RetrievePasswordFromServer queues the request, and
 * ServerAnswered reports the outcome.
 */
using QuateVia;
using QuateVia.connection;
using QuateVia.ingame;
using QuateVia.ui;
using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.login
{
    public class ForgotPassword : MonoBehaviour
    {
        [Header("Forgotten password")] public InputField forgotPassInput;
        public Button forgotPassButton;

        private InputFieldValidator forgotPassValidator;

        void Awake()
        {
            // Validate email.
            forgotPassValidator = forgotPassInput.GetComponent<InputFieldValidator>();
            forgotPassValidator.textValidator = EmailValidator.ValidateEmail;
        }

        public void RetrievePasswordFromServer()
        {
            Debug.Log("Retrieve pass");

            
            // The progress dialog opened here is stepped back from in ServerAnswered.
            MenuManager.Instance.ShowProgressDialog(null, true, false);
            // Put the network call in a queue so that it doesn't
            // try to process multiple requests in parallel.
            AuthServer.Instance.QueueNetworkCall(()=>
            {
                // The address is read when the queued call runs, not when the button is pressed.
                AuthServer.Instance.RequestNewPasswordToEmail(forgotPassInput.text,ServerAnswered);
            }, 10d);
            
        }

        public void Update()
        {
            forgotPassButton.interactable = forgotPassValidator.isValid && !AuthServer.InstanceProcessing;
        }

        public void ServerAnswered(AuthServer.RequestPasswordResult result)
        {
            MenuManager.Instance.BackToPreviousMenu();
            // On success, confirming the dialog returns the login module to the user login screen
            // on the next frame; any other result shows a warning.
            if (result == AuthServer.RequestPasswordResult.succeeded)
            {
                GUIHandler.ShowMessageDialog(null,
                    Language.Get("loginscreen_retrievePassSucceeded", ValtaNix.Localization.TK.SHEET_SERVERS),
                    DialogType.Okay,
                    (obj, args) => { EventScheduler.Instance.ScheduleNextFrame(() => { GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.LoginUser); }); });
            }
            else
            {
                GUIHandler.ShowMessageDialog(null,
                    Language.Get("loginscreen_retrievePassFailed", ValtaNix.Localization.TK.SHEET_SERVERS),
                    DialogType.Warning);
            }
            Debug.Log("Server answered " + result);
        }

    }
}
