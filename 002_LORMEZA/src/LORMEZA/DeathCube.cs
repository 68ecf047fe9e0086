/*
 * Moves a cube across a one-unit grid by rolling it tile to tile in random free directions, and
 * sends it charging in a straight line at any Chara seen along one of the four axes. Update scans
 * for a target every frame and records its axis in trapDir. The DoRolls coroutine started in Start
 * polls that field between rolls and during pauses, and runs ActivateTrap to completion when it is
 * set. ActivateTrap then clears trapDir so scanning resumes. Direction codes 0 to 3 mean +z, +x,
 * -z and -x in every method that takes or returns one.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Collections;

namespace LORMEZA
{
    public class DeathCube : MonoBehaviour, IImpactable
    {
        /// <summary>
        /// Rigidbody that AddImpact pushes; rolls and charges move the transform directly instead.
        /// </summary>
        public Rigidbody rb;

        
        /// <summary>
        /// Seconds per roll; with moveAmount 1 a roll covers one unit in 0.15 s, roughly 6.7 units
        /// per second.
        /// </summary>
        float timeForEachMove = 0.15f;
        float moveAmount = 1f;

        /// <summary>
        /// Distance from the cube's centre to its base; together with radius times root two it sets
        /// the height of the hop during a roll.
        /// </summary>
        float radius=0.3f;
        /// <summary>
        /// Pause after each roll. DoRolls waits it twice, once polling for a trap each frame and
        /// once unconditionally, so a quiet cycle idles for about one second.
        /// </summary>
        float waitTime=0.5f;


        IEnumerator action;

        void Start()
        {
            action = DoRolls();
            StartCoroutine(action);
        }

        void Update()
        {
            // Scans only while no charge is pending, so a running ActivateTrap keeps its direction
            // until it resets trapDir itself.
            GetTrapDir();
        }

        /// <summary>
        /// Maps a direction code to a unit step on the XZ plane; any other code yields zero, which
        /// leaves the cube in place.
        /// </summary>
        Vector3 DirToVector(int dir)
        {
            if (dir == 0)
            {
                return new Vector3(0, 0, 1);
            }
            else if (dir == 1)
            {
                return new Vector3(1, 0, 0);
            }
            else if (dir == 2)
            {
                return new Vector3(0, 0, -1);
            }
            else if (dir == 3)
            {
                return new Vector3(-1, 0, 0);
            }
            else return Vector3.zero;
        }


        /// <summary>
        /// Euler rotation that tips the cube over the edge it rolls toward, matched to DirToVector
        /// by code: forward is +90 about X and right is -90 about Z.
        /// </summary>
        Vector3 DirToRotVec(int dir)
        {
            if (dir == 0)
            {
                return new Vector3(90f, 0, 0);
            }
            else if (dir == 1)
            {
                return new Vector3(0, 0, -90f);
            }
            else if (dir == 2)
            {
                return new Vector3(-90f, 0, 0);
            }
            else if (dir == 3)
            {
                return new Vector3(0, 0, 90f);
            }
            else return Vector3.zero;
        }

        /// <summary>
        /// Endless loop: fire a pending charge, roll once to a random free neighbour, fire again if
        /// a target appeared, then pause. Yielding ActivateTrap's enumerator runs the whole charge
        /// before the loop continues, so a charge can start between rolls but never in the middle
        /// of one.
        /// </summary>
        IEnumerator DoRolls()
        {
            while (true)
            {
                if (trapDir >= 0)
                {
                    yield return ActivateTrap(trapDir);
                }
                List<int> availableDirs = GetAvailableDirs();
                float timer = 0.0f;
                if (availableDirs.Count > 0)
                {
                    // Random.Range with int bounds excludes the maximum, so each free direction is
                    // equally likely.
                    int dir = availableDirs[UnityEngine.Random.Range(0, availableDirs.Count)];
                    Vector3 destVec = DirToVector(dir);
                    Vector3 rotVec = DirToRotVec(dir);
                    Vector3 startPos = transform.position;
                    Vector3 endPos = startPos + destVec * moveAmount;
                    Quaternion startRot = transform.rotation;
                    // Multiplying on the left turns about a world axis, so the roll looks right
                    // whatever the cube's current orientation.
                    Quaternion endRot = Quaternion.Euler(rotVec) * startRot;

                    //This hitbox will make sure that he faller doesn't get stuck in any walls when leaving this tile and bouncing across
                    GameObject tempHitBox = new GameObject();
                    tempHitBox.transform.position = endPos;
                    BoxCollider collider = tempHitBox.AddComponent<BoxCollider>();
                    collider.size = Vector3.one * 0.9f;

                    // Half the diagonal of a face: with radius 0.3 this is about 0.424, so the
                    // centre rises at most 0.124 above the straight path.
                    float bigRad = radius * Mathf.Sqrt(2);
                    while (timer < timeForEachMove)
                    {
                        yield return null;
                        timer += Time.deltaTime;
                        // Can pass 1 on the last frame; Vector3.Lerp and Quaternion.Lerp clamp it,
                        // and the snap after the loop removes any leftover height.
                        float fraction = timer / timeForEachMove;

                        transform.position = Vector3.Lerp(startPos, endPos, fraction);
                        transform.rotation = Quaternion.Lerp(startRot, endRot, fraction);

                        //change y so it rolls in a circle instead of a straight line (we solved the problem of clipping this way)//////////////
                        float yChange = (bigRad - radius) * Mathf.Cos((fraction * Mathf.PI) - (Mathf.PI / 2f));//Subtract PI/2 b/c we want a cos wave from -pi/2 to 2pi+pi/2 (starts at zero and goes y up and down rel this object)
                        // At fraction 0.5 the cosine term is 1 and the cube sits 0.124 higher; at
                        // 0 and 1 the term is 0, so the hop starts and ends on the floor.
                        transform.position += Vector3.up * yChange;
                    }
                    Destroy(tempHitBox);
                    // Snap to the exact cell so drift from frame times cannot build up over many
                    // rolls.
                    transform.position = endPos;
                }

                if (trapDir >= 0)
                {
                    yield return ActivateTrap(trapDir);
                }

                timer = 0.0f;
                while (timer < waitTime)
                {
                    yield return null;
                    timer += Time.deltaTime;
                    if (trapDir >= 0)
                    {
                        yield return ActivateTrap(trapDir);
                    }
                }
                yield return new WaitForSeconds(waitTime);
            }
        }

        /// <summary>
        /// Returns the codes, in order 0 to 3, of neighbour cells that have no collider inside a
        /// 0.9-unit box centred one unit away. An empty list makes DoRolls skip the roll and only
        /// wait.
        /// </summary>
        List<int> GetAvailableDirs()
        {
            List<int> dirs = new List<int>();
            float checkRadius = 0.45f;

            if (!Physics.CheckBox(transform.position + Vector3.forward, Vector3.one * checkRadius))
            {
                dirs.Add(0);
            }

            if (!Physics.CheckBox(transform.position + Vector3.right, Vector3.one * checkRadius))
            {
                dirs.Add(1);
            }

            if (!Physics.CheckBox(transform.position + Vector3.back, Vector3.one * checkRadius))
            {
                dirs.Add(2);
            }

            if (!Physics.CheckBox(transform.position + Vector3.left, Vector3.one * checkRadius))
            {
                dirs.Add(3);
            }

            return dirs;
        }

        /// <summary>
        /// Charge speed in units per second used by ActivateTrap.
        /// </summary>
        private float trapSpeed = 8f;
        /// <summary>
        /// Sweeps a 0.9-unit box outward along each axis in the order forward, right, back, left,
        /// starting 1.5 units from the centre. BoxCast reports only the nearest hit, so a wall in
        /// front of a Chara hides it. The first axis whose nearest hit carries a Chara wins.
        /// </summary>
        void GetTrapDir()
        {
            if (trapDir == -1)
            {
                RaycastHit hit;
                float checkRadius = 0.45f;

                if (Physics.BoxCast(transform.position + Vector3.forward*1.5f, Vector3.one * checkRadius, Vector3.forward, out hit))
                {
                    if (hit.transform.GetComponent<Chara>())
                    {
                        trapDir = 0;
                        return;
                    }
                }

                if (Physics.BoxCast(transform.position + Vector3.right * 1.5f, Vector3.one * checkRadius, Vector3.right, out hit))
                {
                    if (hit.transform.GetComponent<Chara>())
                    {
                        trapDir = 1;
                        return;
                    }
                }

                if (Physics.BoxCast(transform.position + Vector3.back * 1.5f, Vector3.one * checkRadius, Vector3.back, out hit))
                {
                    if (hit.transform.GetComponent<Chara>())
                    {
                        trapDir = 2;
                        return;
                    }
                }

                if (Physics.BoxCast(transform.position + Vector3.left * 1.5f, Vector3.one * checkRadius, Vector3.left, out hit))
                {
                    if (hit.transform.GetComponent<Chara>())
                    {
                        trapDir = 3;
                        return;
                    }
                }

                // No Chara was found on any axis; trapDir stays -1 and the scan repeats next
                // frame.
                trapDir = -1;
            }
        }

        /// <summary>
        /// Seconds ActivateTrap holds after the hit before a new target can be picked.
        /// </summary>
        private float deadTime = 0.5f;
        /// <summary>
        /// Pending charge direction, or -1 for none; GetTrapDir writes it from Update and
        /// ActivateTrap clears it when done.
        /// </summary>
        private int trapDir = -1;
        /// <summary>
        /// Slides the cube along the charge axis every frame until a thin probe box just past its
        /// leading side overlaps anything. It then deals Pierce damage to every IDamageable among
        /// the overlapped colliders, waits deadTime and clears trapDir.
        /// </summary>
        IEnumerator ActivateTrap(int dir)
        {
            Vector3 vec = DirToVector(dir);

            // Thin along the travel axis and wide across it: for code 1, vec is (1,0,0) and
            // extents are (0.1,0.49,0.45), so the probe spans 0.55 to 0.75 units ahead.
            Vector3 boxCastExtents = new Vector3(vec.x == 0? 0.45f: 0.1f, 0.49f, vec.z == 0 ? 0.45f : 0.1f);

            //this calulation places the box a little inboard of the venter of the cube
            Collider[] cols = Physics.OverlapBox(transform.position + vec * 0.65f, boxCastExtents);
            // While nothing overlaps, the charge keeps going; at 8 units per second a 0.02 s frame
            // advances 0.16 units.
            while (cols.Length == 0)
            {
                transform.Translate(vec * trapSpeed * Time.deltaTime, Space.World);
                yield return null;
                cols = Physics.OverlapBox(transform.position + vec * 0.65f, boxCastExtents);
            }
            foreach (Collider col in cols)
            {
                IDamageable damageable = col.GetComponent<IDamageable>();
                if (damageable != null)
                {
                    // No attacker is passed, and the collider's trigger flag lets receivers tell
                    // trigger hits from solid ones.
                    damageable.TakeHit(null, DamageType.Pierce, col.isTrigger);
                }
            }

            yield return new WaitForSeconds(deadTime);

            trapDir = -1;
        }

        /// <summary>
        /// Normalises dir, flips any downward Y component upward and applies a velocity change of
        /// twice force. For dir (0,-1,1) and force 3 the result is about (0,4.24,4.24). A zero dir
        /// stays zero and adds nothing.
        /// </summary>
        public void AddImpact(Vector3 dir, float force, bool damage = true)
        {
            dir.Normalize();
            if (dir.y < 0) dir.y = -dir.y; // reflect down forces on the Y axis
            rb.AddForce(dir.normalized * force * 2f, ForceMode.VelocityChange);
        }
    }
}
