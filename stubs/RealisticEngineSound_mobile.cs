// Stand-in for the engine-sound asset (RealisticEngineSound_mobile): holds the settings the game
// gives it; nothing is played.
using UnityEngine;

public class RealisticEngineSound_mobile : MonoBehaviour
{
    public float engineCurrentRPM;
    public float maxRPMLimit = 7000;
    public float masterVolume = 1;
    public float spatialBlend;
    public AudioClip IgnitionClip;
}
