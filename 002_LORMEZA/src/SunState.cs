using UnityEngine;

[System.Serializable]
public class SunState
{
    public float intensity;
    /// <summary>
    /// Euler angles.
    /// </summary>
    public Vector3 rotation;
    public float transitionTime;
}
