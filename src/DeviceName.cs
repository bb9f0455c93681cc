/*
 * Prefills the name field with the system device name when it is empty on enable, then hides the
 * whole object if settings turn off device names at login.
 */
using QuateVia.game;
using UnityEngine;
using UnityEngine.UI;

public class DeviceName : MonoBehaviour
{
    public static string DefaultDeviceName
    {
        get { return SystemInfo.deviceName; }
    }

    public InputField nameInput;

    void OnEnable()
    {
        if (string.IsNullOrEmpty(nameInput.text))
        {
            nameInput.text = DefaultDeviceName;
        }
        if (!GameSettings.showDeviceNameInLogin)
        {
            gameObject.SetActive(false);
        }
    }
}
