/*
 * Forwards collisions on one side of a LetterH to it: any contact except ignoreCollision stops
 * that side, and an IImpactable parent of the hit collider is pushed with the impact strength.
 */
using LORMEZA;
using UnityEngine;

namespace LORMEZA
{
    public class HSide : MonoBehaviour
    {
        public LetterH letterH;
        public bool rightSide;
        public GameObject ignoreCollision;
        public float impact = 10;

        private void OnCollisionEnter(Collision col)
        {
            if(col.gameObject != ignoreCollision)
            {
                letterH.StopSide(rightSide);
                var impactTarget = col.collider.gameObject.GetComponentInParent<IImpactable>();
                if (impactTarget != null)
                {
                    // Direction runs from the LetterH position to the hit collider, so targets are
                    // shoved outward.
                    var impactDir = (col.collider.transform.position - letterH.transform.position).normalized;
                    impactTarget.AddImpact(impactDir, impact, true);
                }
            }
        }
    }
}
