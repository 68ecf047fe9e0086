// Stand-in for outside scripts the game uses in the global namespace (a mesh exploder and a cutout lip-sync tool).
using UnityEngine;

// Explode() throws a few pieces out from the object. They sit in the scene root, so they outlive the object when it
// is switched off right after, and are destroyed after 3 seconds.
public class MeshExploder : MonoBehaviour
{
    public void Explode()
    {
        for (int i = 0; i < 4; i++)
        {
            var piece = new GameObject(name + " piece");
            piece.transform.SetPositionAndRotation(transform.position, transform.rotation);
            piece.AddComponent<Rigidbody>().linearVelocity = Quaternion.Euler(0, 90 * i, 0) * new Vector3(2, 3, 0);
            Destroy(piece, 3);
        }
    }
}

// Records the last animation asked for (no animation is played).
public class LipSyncAnimatorCutout : MonoBehaviour
{
    public string clipName, mouthShapesName;
    public void PlayAnimation(string clipName, string mouthShapesName) { this.clipName = clipName; this.mouthShapesName = mouthShapesName; }
}

public class LipSyncerCutout : MonoBehaviour
{
    public AudioClip sourceAudio;
}
