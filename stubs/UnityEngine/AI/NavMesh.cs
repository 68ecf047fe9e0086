// Stand-in for UnityEngine.AI (navigation): no navmesh; an agent walks straight toward its destination at its speed.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, stoppingDistance;
        [NonSerialized] public bool isStopped;
        [NonSerialized] bool hasPath;
        [NonSerialized] Vector3 target, vel;

        public Vector3 velocity => vel;
        public Vector3 destination { get => hasPath ? target : transform.position; set => SetDestination(value); }
        public bool SetDestination(Vector3 target) { this.target = target; return hasPath = true; }

        // Agents move at the start of each frame (Unity's AI update comes before Update), facing their motion.
        static readonly List<NavMeshAgent> all = new List<NavMeshAgent>();
        static NavMeshAgent()
        {
            Engine.frameStart += Walk;
            Engine.onReset += all.Clear;
        }
        public NavMeshAgent() => all.Add(this);
        static void Walk()
        {
            all.RemoveAll(a => a.destroyed);
            float dt = Time.deltaTime;
            foreach (var a in all.ToArray())
            {
                if (!a || !a.gameObject || !a.isActiveAndEnabled) continue;
                a.vel = Vector3.zero;
                if (!a.hasPath || a.isStopped || dt <= 0) continue;
                var t = a.transform;
                var to = a.target - t.position;
                // The agent moves at full speed at once and turns instantly to face its motion,
                // whereas Unity's agent speeds up by its acceleration and turns at its
                // angularSpeed.
                float step = Math.Min(a.speed * dt, to.magnitude - a.stoppingDistance);
                if (step <= 0) continue;
                var move = to.normalized * step;
                t.position += move;
                a.vel = move / dt;
                if (new Vector3(move.x, 0, move.z).sqrMagnitude > 1e-8f) t.rotation = Quaternion.LookRotation(new Vector3(move.x, 0, move.z));
            }
        }
    }
}
