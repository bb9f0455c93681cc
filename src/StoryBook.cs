/*
 * Component with a private OnClick handler that throws NotImplementedException when it is invoked.
 */
using System;
using UnityEngine;

public class StoryBook : MonoBehaviour
{
    private void OnClick()
    {
        throw new NotImplementedException("Story book not implemented");
    }
}
