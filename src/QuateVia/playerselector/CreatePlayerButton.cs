/*
 * Forwards a click to a BasePlayerCreationForm's CreatePlayer. When no form is assigned, Awake
 * takes the first form found, inactive ones included, under the object that GameModule.FindModule
 * returns.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public class CreatePlayerButton : MonoBehaviour
    {
        public BasePlayerCreationForm module;

        void Awake()
        {
            if (module == null)
            {
                var forms = GameModule.FindModule().GetComponentsInChildren<BasePlayerCreationForm>(true);
                if (forms != null && forms.Length > 0)
                    module = forms[0];
            }
        }

        public void OnClick()
        {
            module.CreatePlayer();
        }
    }
}
