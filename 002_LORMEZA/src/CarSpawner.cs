/*
 * Spawns cars forever at random spawn points and random intervals while fewer than maxCars are
 * alive, and exposes a static instance so that cars can remove themselves.
 */
using LORMEZA;
using System.Collections.Generic;
using UnityEngine;

public class CarSpawner : MonoBehaviour
{
    public Car carPrefab;
    public float minSpawnWait = 3;
    public float maxSpawnWait = 6;
    public int maxCars = 10;
    public RoadWaypoint[] spawnPoints;

    private List<Car> outstandingCars = new List<Car>();

    public static CarSpawner instance;

    public async Awaitable Start() {
        // instance is set before the loop starts, so spawned cars can call RemoveCar.
        instance = this;
        await SpawnCars();
    }

    private async Awaitable SpawnCars() {
        while (true) {
            if (outstandingCars.Count < maxCars) {
                int index = Random.Range(0, spawnPoints.Length);
                RoadWaypoint spawnPoint = spawnPoints[index];

                Car c = Instantiate(carPrefab, spawnPoint.transform.position, Quaternion.identity);
                // Each spawn point needs at least one connection; the car faces and targets the
                // first connection's destination.
                c.transform.LookAt(spawnPoint.connections[0].destination.transform.position);
                c.nextWaypoint = spawnPoint.connections[0].destination;

                outstandingCars.Add(c);
            }

            await Awaitable.WaitForSecondsAsync(Random.Range(minSpawnWait, maxSpawnWait));
        }
    }

    public void RemoveCar(Car car) {
        outstandingCars.Remove(car);
        Destroy(car.gameObject);
    }
}
