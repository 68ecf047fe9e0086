/*
 * Runs a spike's fall, landing and dissolve. While it is airborne, a decal shadow grows as it
 * nears groundHeight; on landing it snaps to that height and disables its hit box. After
 * lingerTime it swaps its renderers to a dissolve material and destroys itself. AddImpact lets
 * other code push it with an instant velocity change.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using LORMEZA;

public class FallingSpike : MonoBehaviour, IImpactable {

    public Rigidbody rb;
    public DecalProjector decal;

    public float groundHeight = 1;
    public float fallSpeed = 10;
    public float maxShadowDiameter = 2;
    public float shadowStartDist = 2;
    public float lingerTime = 3;
    public float loadTime = 2;

    public float dissolveTime = 1;

    public Collider hitBox;

    public GameObject lightSource;
    public Renderer[] rend;

    public Material dissolveMat;
    public Texture2D offTexture;

    private bool onGround;
    private float timer;

    private bool dissolving;

    public void AddImpact(Vector3 dir, float force, bool damage = true) {
        rb.AddForce(dir * force, ForceMode.VelocityChange);
    }

    private void Update() {
        if (!onGround) {
            // Height above groundHeight minus shadowStartDist; this reaches -shadowStartDist
            // exactly when the spike is at groundHeight.
            float distFromGround = (transform.position.y - groundHeight) - shadowStartDist;
            // E.g. a decal depth of 4, a diameter of 2 and a dist of 2 give a shadow 1 wide, which
            // widens as dist drops.
            float shadowScale = (1 - (distFromGround / decal.size.z)) * maxShadowDiameter;
            decal.size = new Vector3(shadowScale, shadowScale, decal.size.z);

            if (distFromGround <= -shadowStartDist) {
                transform.position = new Vector3(transform.position.x, groundHeight, transform.position.z);
                onGround = true;

                if (hitBox != null) {
                    hitBox.enabled = false;
                }
            }
        }
        else {
            timer += Time.deltaTime;

            // The dissolving flag keeps the coroutine from starting again on later frames.
            if (timer >= lingerTime && !dissolving) {
                dissolving = true;
                StartCoroutine(Dissolve());
            }
        }
    }

    private IEnumerator Dissolve() {
        lightSource.SetActive(false);

        foreach (Renderer r in rend) {
            Texture tex = r.material.mainTexture;
            r.material = dissolveMat;

            // Each renderer keeps its own texture and burns from 1.2 down to -0.1 over
            // dissolveTime before the object is destroyed.
            r.material.SetFloat("_BurnThreshold", 1.2f);
            r.material.mainTexture = tex;
            r.material.DOFloat(-0.1f, "_BurnThreshold", dissolveTime);
        }

        yield return new WaitForSeconds(dissolveTime);
        Destroy(gameObject);
    }
}
