/*
 * Does nothing: its Update method has an empty body.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Analysis;

public class StreamCheat : MonoBehaviour
{
    void Update()
    {
    }
}
