/*
 * Tracks the cars inside a waypoint's trigger so HasMovingCar can report whether any of them moves
 * faster than 0.1 units per second. RoadConnection links the waypoint to a destination and to the
 * stoplight light that governs that link.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace LORMEZA
{
    public class RoadWaypoint : MonoBehaviour
    {
        public List<Car> cars = new List<Car>();
        public RoadConnection[] connections;
        [System.NonSerialized] public bool leftTurn;
        void Awake()
        {
            // Unity's Object-to-bool conversion makes leftTurn true when this object has a
            // Collider.
            leftTurn = GetComponent<Collider>();
        }

        void OnTriggerEnter(Collider other)
        {
            // The car is found from the root of the entering collider. A car with several
            // colliders is listed once per collider, and each exit removes one entry.
            var car = other.transform.root.GetComponent<Car>();
            if(car != null)
            {
                cars.Add(car);
            }
        }

        void OnTriggerExit(Collider other)
        {
            var car = other.transform.root.GetComponent<Car>();
            if(car != null)
            {
                if(cars.Contains(car))
                    cars.Remove(car);
            }
        }

        public bool HasMovingCar()
        {
            return cars.Any(x => x.rb.linearVelocity.magnitude > 0.1f);
        }
    }

    [System.Serializable]
    public struct RoadConnection
    {
        public RoadWaypoint destination;
        public Stoplight stoplight;
        public bool secondLight;

        public Stoplight.StoplightColor color{ get{
            if(!secondLight)
                return stoplight.light1Color;
            else
                return stoplight.light2Color;
        }}
    }
}
