/*
 * Sets the clock hands from local system time once a second, rotating them about local Z; e.g.
 * 3:30 gives the minute hand -180 degrees and the hour hand -105.
 */
using System;
using UnityEngine;

public class ClockTower : MonoBehaviour
{
    public Transform minuteHand;
    public Transform hourHand;

    private void Awake() {
        InvokeRepeating("UpdatePos", 0, 1);
    }

    private void UpdatePos() {
        var now = DateTime.Now;

        float minutes = now.Minute + (float)now.Second / 60;
        float hours = now.Hour + minutes / 60;

        minuteHand.transform.localRotation = Quaternion.Euler(0, 0, -360 * (minutes / 60));
        hourHand.transform.localRotation = Quaternion.Euler(0, 0, -360 * ((hours % 12) / 12));   
    }
}
