/*
 * Inspector-editable record pairing a prefab with chance, max, offset and child settings.
 */
using UnityEngine;

[System.Serializable]
public class MazeOption
{
    public GameObject prefab;
    public float chance;
    public int max;
    public Vector3 offset;

    public bool child = true;
}
