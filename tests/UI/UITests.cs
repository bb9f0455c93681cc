/*
 * Tests two UI behaviours: text lookup and message dialogs. The first test expects the intro key
 * to give an empty string and the EULA key to give text, and expects a null sheet to give the same
 * text as leaving the sheet out. The second test opens an OK dialog, presses its button twice and
 * checks the listener ran once and the GUI closed. It then opens a login error dialog and checks
 * the forgot-password flag its second button sets.
 */
using System;
using QuateVia.ValtaNix.Localization;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class UITests
    {
        [Fact]
        public void MissingTextIsEmptySoOptionalTextsAreSkipped()
        {
            // The login screen shows its intro and EULA only when their texts exist (LoginScreen.cs:30, :89).
            Assert.Equal(string.Empty, Language.Get("newuser_intro", TK.SHEET_SERVERS));
            Assert.False(string.IsNullOrEmpty(Language.Get("newuser_eula", TK.SHEET_SERVERS)));
            // No sheet means the default sheet (LevelSummary.cs:41).
            Assert.False(string.IsNullOrEmpty(Language.Get("level_passed", null)));
            Assert.Equal(Language.Get("level_passed"), Language.Get("level_passed", null));
        }

        [Fact]
        public void MessageDialogCallsItsListenerOnceWhenAnswered()
        {
            PlayerLoop.Reset();
            int calls = 0;
            EventArgs answer = null;
            // The answer variable is shared, so the second dialog's listener overwrites it with
            // its own arguments.
            GUIHandler.ShowMessageDialog(null, "Viesti", DialogType.OK, (sender, args) => { calls++; answer = args; });
            Assert.True(GUIHandler.IsEnabled);

            Button ok = UnityEngine.Object.FindObjectOfType<BaseDialog>().GetComponentInChildren<Button>();
            ok.Press();
            // The second press checks that an answered dialog ignores further presses, so calls
            // stays 1.
            ok.Press();
            Assert.Equal(1, calls);
            Assert.False(GUIHandler.IsEnabled);
            PlayerLoop.RunFrame();

            // The login error dialog tells whether the forgotten password button was chosen (UserLogin.cs:73).
            GUIHandler.ShowMessageDialog(null, "Väärä salasana", DialogType.LoginError, (sender, args) => answer = args);
            // Index 1 picks the dialog's second button, which the assertion below expects to set
            // ForgotPassPressed.
            UnityEngine.Object.FindObjectOfType<BaseDialog>().GetComponentsInChildren<Button>()[1].Press();
            Assert.True(((LoginErrorDialogArgs)answer).ForgotPassPressed);
        }
    }
}
