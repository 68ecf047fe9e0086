/*
 * Runs a turret cycle forever from one coroutine. It lowers the pivot to reloadPos, loads spikes
 * through an opening stopper, raises back to shootPos, aims five times at random points in a box,
 * then returns both rotations to identity. Each phase is a timed lerp that yields once per frame,
 * so a phase runs only after the previous one finishes. LoadSpikes cycles the spikes list like a
 * conveyor, moving the front spike to the back slot each step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StalactiteGun : MonoBehaviour
{
    public Transform gun;
    public Transform horizontalPivot;
    public Transform stopper;

    public Vector3 stopperClosed;
    public Vector3 stopperOpen;

    public Vector3 minShotPos;
    public Vector3 maxShotPos;
    public Vector3 reloadPos;
    public Vector3 shootPos;

    public Transform spikePrefab;
    public List<Transform> spikes;

    public float raiseTime = 0.5f;
    public float aimTime = 0.5f;
    public float shootTime = 0.1f;
    public float reloadTime = 0.3f;
    public float stopperTime = 0.2f;

    public int loadCount = 6;

    private void Start() {
        StartCoroutine(DoShots());
    }

    private IEnumerator DoShots() {
        while (true) {
            float timer = 0;

            #region Set up gun for loading
            while (timer < raiseTime) {
                float t = timer / raiseTime;

                horizontalPivot.transform.localPosition = Vector3.Lerp(shootPos, reloadPos, t);

                yield return null;
                timer += Time.deltaTime;
            }
            #endregion

            #region Load spikes
            yield return LoadSpikes();
            #endregion

            #region Bring spikes back into aiming
            timer = 0;

            while (timer < raiseTime) {
                float t = timer / raiseTime;

                horizontalPivot.transform.localPosition = Vector3.Lerp(reloadPos, shootPos, t);

                yield return null;
                timer += Time.deltaTime;
            }
            #endregion

            #region Aim and shoot spikes
            // Five aims per round; each starts from the rotation the previous one left, so the
            // motion is continuous.
            for (int i = 0; i < 5; i++) {
                // The bounds are compared against world positions below, so minShotPos and
                // maxShotPos act as world-space points.
                Vector3 targetPos = new Vector3(Random.Range(minShotPos.x, maxShotPos.x),
                                                Random.Range(minShotPos.y, maxShotPos.y),
                                                Random.Range(minShotPos.z, maxShotPos.z));

                // Atan2 of the height difference over the reversed x difference gives the gun's
                // rotation about local Y; the next Atan2 uses the z difference for the pivot's
                // rotation about local Z. E.g. a target 1 unit up and 1 unit lower in x gives 45
                // degrees.
                float rotAmount = Mathf.Rad2Deg * Mathf.Atan2(targetPos.y - gun.transform.position.y, gun.transform.position.x - targetPos.x);

                Quaternion startGunRot = gun.transform.localRotation;
                Quaternion destGunRot = Quaternion.Euler(0, rotAmount, 0);

                rotAmount = Mathf.Rad2Deg * Mathf.Atan2(targetPos.z - gun.transform.position.z, gun.transform.position.x - targetPos.x);

                Quaternion startPivotRot = horizontalPivot.transform.localRotation;
                Quaternion destPivotRot = Quaternion.Euler(0, 0, rotAmount);

                timer = 0;

                while (timer < aimTime) {
                    float t = timer / aimTime;

                    gun.transform.localRotation = Quaternion.Lerp(startGunRot, destGunRot, t);
                    horizontalPivot.transform.localRotation = Quaternion.Lerp(startPivotRot, destPivotRot, t);

                    yield return null;
                    timer += Time.deltaTime;
                }

                // shootTime is a pause after each aim.
                yield return new WaitForSeconds(shootTime);
            }
            #endregion

            #region Return spikes to rest
            Quaternion t_startGunRot = gun.transform.localRotation;
            Quaternion t_startPivotRot = horizontalPivot.transform.localRotation;

            timer = 0;

            while (timer < aimTime) {
                float t = timer / aimTime;

                gun.transform.localRotation = Quaternion.Lerp(t_startGunRot, Quaternion.identity, t);
                horizontalPivot.transform.localRotation = Quaternion.Lerp(t_startPivotRot, Quaternion.identity, t);

                yield return null;
                timer += Time.deltaTime;
            }
            #endregion
        }
    }

    private IEnumerator LoadSpikes() {
        // The stopper angles are Euler values applied as world rotations.
        Quaternion closed = Quaternion.Euler(stopperClosed);
        Quaternion open = Quaternion.Euler(stopperOpen);

        float timer = 0;

        while (timer < stopperTime) {
            float t = timer / stopperTime;

            stopper.rotation = Quaternion.Lerp(closed, open, t);

            yield return null;
            timer += Time.deltaTime;
        }

        // The timed loop never reaches t = 1, so the stopper is snapped fully open here.
        stopper.rotation = open;

        for (int i = 0; i < loadCount; i++) {
            // Slot positions are snapshotted on each step, and the slots stay fixed while the
            // spikes move between them.
            Vector3[] startPositions = spikes.Select(s => s.transform.position).ToArray();

            // E.g. with spikes A, B and C at P0, P1 and P2, A jumps to P2 and shows, B slides to
            // P0, C slides to P1, and the list becomes B, C, A. spikes must not be empty.
            spikes[0].position = spikes[spikes.Count - 1].position;
            spikes[0].gameObject.SetActive(true);

            timer = 0;

            while (timer < reloadTime) {
                float t = timer / reloadTime;

                for (int j = 1; j < spikes.Count; j++) {
                    spikes[j].transform.position = Vector3.Lerp(startPositions[j], startPositions[j - 1], t);
                }

                yield return null;
                timer += Time.deltaTime;
            }

            for (int j = 1; j < spikes.Count; j++) {
                spikes[j].transform.position = startPositions[j - 1];
            }

            spikes.Add(spikes[0]);
            spikes.RemoveAt(0);
        }

        // Hides the spike now in the front slot.
        spikes[0].gameObject.SetActive(false);

        timer = 0;

        while (timer < stopperTime) {
            float t = timer / stopperTime;

            stopper.rotation = Quaternion.Lerp(open, closed, t);

            yield return null;
            timer += Time.deltaTime;
        }

        stopper.rotation = closed;
    }
}
