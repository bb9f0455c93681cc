/*
 * A GameModule that overrides ExitModule to always return true.
 */
using UnityEngine;

public class WelcomeScreen : GameModule {
    public override bool ExitModule() {
        return true;
    }
}
