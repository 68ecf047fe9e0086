/*
 * Drives one car along a graph of road waypoints with its Rigidbody. Each physics step it either
 * holds still at a waypoint while waiting on a chosen connection, or it turns toward the next
 * waypoint, brakes if a forward raycast hits something and otherwise moves at a fixed speed. On
 * reaching a waypoint it picks a random outgoing connection and then advances, stops for a red
 * light or an occupied destination, or asks CarSpawner to remove it when there are no connections.
 */
using UnityEngine;
using LORMEZA;

public class Car : MonoBehaviour
{
    public float speed = 5f;
    public Rigidbody rb;

    public float distanceThreshold = 0.1f;
    public float turnSpeed = 90f;
    public RoadWaypoint nextWaypoint;

    public float raycastStopDistance = 1.5f;
    public float raycastResumeDistance = 2.2f;
    public float raycastStartDistance = 2f;

    private bool inTraffic;

    /// <summary>
    /// Index into nextWaypoint.connections that the car is waiting on; -1 means it is driving.
    /// </summary>
    private int stoppedConnection = -1;
    private float yield = 1;

    [Header("Color Randomization")]
    public Material[] materialOptions;
    public MeshRenderer bodyRenderer;

    private void Awake() {
        bodyRenderer.material = materialOptions[Random.Range(0, materialOptions.Length)];
    }

    private void FixedUpdate() {
        if (stoppedConnection >= 0) {
            rb.AddForce(-rb.linearVelocity, ForceMode.VelocityChange);

            RoadConnection destination = nextWaypoint.connections[stoppedConnection];

            if ((destination.color == Stoplight.StoplightColor.Green ||
                (destination.color == Stoplight.StoplightColor.Yellow && destination.destination.leftTurn)) &&
                !destination.destination.HasMovingCar()) {
                
                // yield is 1 for left-turn destinations and 0 otherwise, so a left turn waits one
                // extra second of clear conditions, e.g. 50 steps at a 0.02 s fixed step.
                if (yield > 0) {
                    yield -= Time.fixedDeltaTime;
                    return;
                }

                nextWaypoint = destination.destination;
                stoppedConnection = -1;
            }
            
            return;
        }
        
        Vector3 direction = (nextWaypoint.transform.position - transform.position).normalized;
        
        direction.y = 0;
        direction.Normalize();

        Quaternion targetRotation = Quaternion.LookRotation(direction);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, turnSpeed * Time.fixedDeltaTime);

        // The ray starts one unit ahead and half a unit up. Once the car is blocked, the longer
        // resume distance applies, so it stays stopped until the gap clears that range and does
        // not flicker between stopping and going at the edge.
        if (Physics.Raycast(transform.position + transform.forward + (Vector3.up * 0.5f), transform.forward, inTraffic ? raycastResumeDistance : raycastStopDistance)) {
            rb.AddForce(-rb.linearVelocity, ForceMode.VelocityChange);
            inTraffic = true;
        }
        else {
            inTraffic = false;
            // Subtracting the current velocity makes the VelocityChange set the velocity to
            // exactly forward times speed.
            Vector3 targetVelocity = transform.forward * speed - rb.linearVelocity;
            rb.AddForce(targetVelocity, ForceMode.VelocityChange);
        }

        if (Vector3.Distance(transform.position, nextWaypoint.transform.position) < distanceThreshold) {
            if (nextWaypoint.connections.Length > 0) {
                int index = Random.Range(0, nextWaypoint.connections.Length);

                RoadConnection road = nextWaypoint.connections[index];
                // A yellow light into a left-turn waypoint is taken at once, before any stoplight
                // or occupancy check.
                if (road.destination.leftTurn && road.color == Stoplight.StoplightColor.Yellow) {
                    nextWaypoint = road.destination;

                    return;
                }

                if (road.stoplight != null) {
                    if (road.color == Stoplight.StoplightColor.Red || road.destination.HasMovingCar()) {
                        yield = road.destination.leftTurn ? 1 : 0;

                        stoppedConnection = index;
                        return;
                    }
                }

                nextWaypoint = road.destination;
            }
            else {
                CarSpawner.instance.RemoveCar(this);
            }
        }
    }
}
