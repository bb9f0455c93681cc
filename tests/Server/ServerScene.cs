using System.Linq;
using QuateVia.connection;
using QuateVia.user;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>What the server tests' scenes hold: the game's root object, input fields as the login forms have them, dialogs.</summary>
    static class ServerScene
    {
        public static void StartGame()
        {
            // Resets the frame loop into the launch screen scene, so each test starts the game
            // from there rather than from the scene a previous test left.
            PlayerLoop.Reset(SceneName.LaunchScreen.ToString());
            new GameObject("Game").AddComponent<Ekapeli>();
            // One frame lets the game component's start-up run before the caller goes on.
            PlayerLoop.RunFrame();
        }

        // Queues a server call on the client and runs frames until its callback has handed on the answer.
        public static T Call<T>(GraphoServerConnection client, System.Action<System.Action<T>> call)
        {
            // A separate flag rather than a check on answer, since default(T) can itself be a real
            // answer, such as a zero status or a null user.
            bool answered = false;
            T answer = default(T);
            client.QueueNetworkCall(() => call(value => { answer = value; answered = true; }));
            // Fails the test when the callback never comes within RunUntil's limit, instead of
            // returning a default answer.
            Assert.True(LocalServers.RunUntil(() => answered));
            return answer;
        }

        // Registers an account on the stand-in and logs it in, as the login forms do; the user is then the current one.
        public static User LogInNewUser(string email, string password, bool stayLoggedIn)
        {
            Assert.Equal(AuthServer.RegisterUserResult.succeeded, Call<AuthServer.RegisterUserResult>(AuthServer.Instance,
                done => AuthServer.Instance.RegisterUser(email, password, result => done(result))));
            return LogIn(email, password, stayLoggedIn, GraphoStatusCode.OK);
        }

        public static User LogIn(string email, string password, bool stayLoggedIn, GraphoStatusCode expected)
        {
            var answer = Call<(GraphoStatusCode result, User user)>(AuthServer.Instance, done => AuthServer.Instance.LoginWithPassword(
                email, password, "Luokan kone", stayLoggedIn, (result, user, secondsToWait) => done((result, user))));
            Assert.Equal(expected, answer.result);
            return answer.user;
        }

        // An input field with its validator, which the scene wires to re-validate on each change.
        public static InputField Field(GameObject parent, string name)
        {
            GameObject fieldObject = new GameObject(name, typeof(RectTransform));
            fieldObject.transform.SetParent(parent.transform, false);
            InputField field = fieldObject.AddComponent<InputField>();
            field.image = fieldObject.AddComponent<Image>();
            InputFieldValidator validator = fieldObject.AddComponent<InputFieldValidator>();
            validator.inputField = field;
            field.onValueChanged.AddListener(text => validator.Validate());
            return field;
        }

        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child.AddComponent<T>();
        }

        // The message of the newest dialog, or null.
        public static string Dialog()
        {
            // With no dialog open this gives null rather than throwing.
            BaseDialog dialog = Object.FindObjectsOfType<BaseDialog>().LastOrDefault();
            return dialog != null ? dialog.transform.Find("Message").GetComponent<Text>().text : null;
        }

        public static void AnswerDialog()
        {
            // Throws when no dialog is open, so a missing dialog fails the test; the frame after
            // the press lets the dialog react.
            Object.FindObjectsOfType<BaseDialog>().Last().GetComponentInChildren<Button>().Press();
            PlayerLoop.RunFrame();
        }
    }
}
