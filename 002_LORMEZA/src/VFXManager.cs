/*
 * A scene-wide singleton that spawns short-lived pierce and poof effects; the last Awake sets the
 * static instance.
 */
using UnityEngine;

public class VFXManager : MonoBehaviour
{
    public GameObject piercePrefab;
    public GameObject poofPrefab;

    public static VFXManager instance;
    private void Awake()
    {
        instance = this;
    }

    public void PierceAt(Vector3 pos, Vector3 norm)
    {
        var inst = Instantiate(piercePrefab, pos, Quaternion.identity);
        // Aims the effect's forward axis along the normal; pierce effects are destroyed after 0.3
        // s and poofs after 2 s.
        inst.transform.LookAt(pos + norm);
        Destroy(inst, .3f);
    }

    public void MonsterPoofAt(Vector3 pos)
    {
        var inst = Instantiate(poofPrefab, pos, Quaternion.identity);
        Destroy(inst, 2f);
    }
}
