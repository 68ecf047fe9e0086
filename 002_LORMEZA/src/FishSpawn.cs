/*
 * Spawns waves of fish around this object's position, choosing one of five patterns at random
 * without repeating the previous one and pausing a second between waves. StartSpawning activates
 * the object, restarts the wave loop and records the start time; CatchFish stops it. Each spawned
 * fish gets a scale and size class from how long spawning has run, so later waves bring bigger
 * fish. Patterns lay fish out on the XZ plane at about five units out and rotate them around the z
 * axis to point their local right inward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FishSpawn : MonoBehaviour
{
    public Fish fishpref;
    /// <summary>
    /// Starts above any pattern index so the first draw is never shifted.
    /// </summary>
    int lastMove = 100;

    float startupTime = 0f;
    
    public void StartSpawning()
    {
        gameObject.SetActive(true);
        // Stops a loop still running from an earlier start so two wave loops never run at once.
        StopAllCoroutines();
        // Resets the clock that GetScaleByLevel measures fish size against.
        startupTime = Time.timeSinceLevelLoad;
        StartCoroutine(DoWaves());
    }

    public void CatchFish()
    {
        // Stops the wave loop and any pattern coroutine it is waiting on; fish already spawned
        // keep moving.
        StopAllCoroutines();
    }

    IEnumerator DoWaves()
    {
        while (true)
        {
            // Draws 0 to 3 and skips past the last pattern: with lastMove 2, a draw of 2 or 3
            // becomes 3 or 4, so results span 0 to 4 and never repeat the previous wave.
            int pattern = UnityEngine.Random.Range(0, 4);
            if (pattern >= lastMove) pattern++;
            switch (pattern)
            {
                case 0:
                    SpawnOppositeRows();
                    break;
                case 1:
                    SpawnHoleInRow();
                    break;
                case 2:
                    // Yielding the pattern coroutine makes the wave loop wait until all of its
                    // staggered spawns are done before the one-second pause.
                    yield return CircleSpawn();
                    break;
                case 3:
                    SpawnX();
                    break;
                case 4:
                    yield return CrossSpawn();
                    break;
            }
            lastMove = pattern;
            yield return new WaitForSeconds(1f);
        }
    }

    void SpawnOppositeRows()
    {
        bool dir = true;
        // Runs six times, for i of -2.5, -1.5 through 2.5, giving lanes from -1.25 to 1.25 on z,
        // 0.5 apart; fish alternate between the left side and the right side.
        for (float i = -2.5f; i <= 2.5f; i++)
        {
            Fish f = Instantiate(fishpref);
            f.transform.localScale = Vector3.one * GetScaleByLevel(f);
            if (dir)
            {
                f.transform.position =  transform.position + Vector3.left * 5f + Vector3.forward * 0.5f * i;
            }
            else
            {
                f.transform.position = transform.position + Vector3.right * 5f + Vector3.forward * 0.5f * i;
                // The right-side fish are turned 180 degrees so their forward direction points
                // back across to the left.
                f.transform.Rotate(Vector3.forward * 180f);
            }

            dir = !dir;
        }
    }

    void SpawnHoleInRow()
    {
        // Picks one of the six lanes to leave empty; the lane z values match those of
        // SpawnOppositeRows.
        int hole = UnityEngine.Random.Range(0, 6);
        for (int i = 0; i < 6; i++)
        {
            if (i == hole) continue;
            Fish f = Instantiate(fishpref);
            f.transform.localScale = Vector3.one * GetScaleByLevel(f);
            f.transform.position = transform.position + Vector3.left * 5f + Vector3.forward * (-1.25f + i * 0.5f);
        }
    }

    IEnumerator CircleSpawn()
    {
        float startAngle = UnityEngine.Random.Range(0f, Mathf.PI * 2);

        for (int i = 0; i < 10; i++)
        {
            Fish f = Instantiate(fishpref);
            f.transform.localScale = Vector3.one * GetScaleByLevel(f);
            // Ten fish 36 degrees apart cover the full circle from a random start, on a radius of
            // 5, one every quarter second.
            float angle = Mathf.Deg2Rad * i * 36 + startAngle;

            f.transform.position = transform.position + Vector3.right * 5f * Mathf.Sin(angle)
                + Vector3.forward * 5f * Mathf.Cos(angle);

            // Turns each fish from its position on the circle so its heading points toward the
            // center.
            f.transform.Rotate(Vector3.back * (angle * Mathf.Rad2Deg + 90f));
            yield return new WaitForSeconds(0.25f);
        }
    }

    IEnumerator CrossSpawn()
    {
        const int numArms = 8;
        int lastDir = -1;

        for (int i = 0; i < numArms; i++)
        {
            Fish f = Instantiate(fishpref);
            f.transform.localScale = Vector3.one * GetScaleByLevel(f);

            int dir;
            if (lastDir == -1)
            {
                dir = UnityEngine.Random.Range(0, 4);
            }
            else
            {
                // After the first arm, draws one of three and skips past the previous direction,
                // so consecutive arms never come from the same side.
                dir = UnityEngine.Random.Range(0, 3);
                if (dir >= lastDir)
                    dir += 1;
            }
            lastDir = dir;

            // Shifts each arm sideways by up to 1.5 units along the edge it enters from.
            float offset = UnityEngine.Random.Range(-1.5f, 1.5f);

            switch (dir)
            {
                case 0:
                    // from left
                    {
                        f.transform.position = transform.position + Vector3.left * 5f + Vector3.forward * offset;
                    }
                    break;
                case 1:
                    // from top
                    {
                        f.transform.position = transform.position + Vector3.forward * 5f + Vector3.right * offset;
                        f.transform.Rotate(Vector3.forward * 270f);
                    }
                    break;
                case 2:
                    // from right
                    {
                        f.transform.position = transform.position + Vector3.right * 5f + Vector3.forward * offset;
                        f.transform.Rotate(Vector3.forward * 180f);
                    }
                    break;
                case 3:
                    // from bottom
                    {
                        f.transform.position = transform.position + Vector3.back * 5f + Vector3.right * offset;
                        f.transform.Rotate(Vector3.forward * 90f);
                    }
                    break;
            }

            yield return new WaitForSeconds(0.15f);
        }
    }

    void SpawnX()
    {
        Fish f = Instantiate(fishpref);
        f.transform.localScale = Vector3.one * GetScaleByLevel(f);
        // Four fish start on the diagonals at distance 5 and are turned 45, 135, 225 and 315
        // degrees so each heads through the center.
        f.transform.position = transform.position + (Vector3.left + Vector3.forward).normalized * 5f;
        f.transform.Rotate(Vector3.back * 45f);
        
        f = Instantiate(fishpref);
        f.transform.localScale = Vector3.one * GetScaleByLevel(f);
        f.transform.position = transform.position + (Vector3.right + Vector3.forward).normalized * 5f;
        f.transform.Rotate(Vector3.back * 135f);

        f = Instantiate(fishpref);
        f.transform.localScale = Vector3.one * GetScaleByLevel(f);
        f.transform.position = transform.position + (Vector3.right + Vector3.back).normalized * 5f;
        f.transform.Rotate(Vector3.back * 225f);
        
        f = Instantiate(fishpref);
        f.transform.localScale = Vector3.one * GetScaleByLevel(f);
        f.transform.position = transform.position + (Vector3.left + Vector3.back).normalized * 5f;
        f.transform.Rotate(Vector3.back * 315f);
    }

    /// <summary>
    /// Besides returning the scale, sets the fish's size class; at 25 seconds after StartSpawning
    /// the thresholds give Large and 0.75, and from 40 seconds on every fish is ExtraExtraLarge at
    /// 1.25.
    /// </summary>
    float GetScaleByLevel(Fish fish)
    {
        float timeSpent = Time.timeSinceLevelLoad - startupTime;

        if (timeSpent < 10)
        {
            fish.size = FishSize.Small;
            return 0.2f;
        }
        if (timeSpent < 20)
        {
            fish.size = FishSize.Medium;
            return 0.4f;
        }
        if (timeSpent < 30)
        {
            fish.size = FishSize.Large;
            return 0.75f;
        }
        if (timeSpent < 40)
        {
            fish.size = FishSize.ExtraLarge;
            return 1f;
        }

        fish.size = FishSize.ExtraExtraLarge;
        return 1.25f;
    }
}
