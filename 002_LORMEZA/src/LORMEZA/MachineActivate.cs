/*
 * Persistent switch that pushes a rigidbody with a relative force and torque each physics step
 * while switched on, for time seconds or, with time 0, until unswitched.
 */
using UnityEngine;
using Cinemachine;
using UnityEngine.Events;

namespace LORMEZA
{
    public class MachineActivate : PersistentSwitch
    {
        public Rigidbody rb;
        
        public Vector3 linearForce;
        public Vector3 torque;

        public float time = 1;
        public bool centerOfMassAtOrigin;
        /// <summary>
        /// 0 means off, -1 means run without limit, and a positive value is the seconds still left.
        /// </summary>
        private float timeLeft;
        private void Start() {
            // This Start hides the base one, so this call keeps registration and the initial state
            // check.
            base.Start();
            if (centerOfMassAtOrigin) {
                rb.centerOfMass = Vector3.zero;
            }
        }

        public override void SetToSwitched(bool sceneLoad) {
            if (time == 0) {
                timeLeft = -1;
            } else {
                timeLeft = time;
            }
        }

        public override void SetToUnswitched(bool sceneLoad) {
            timeLeft = 0;
        }

        private void FixedUpdate() {
            if (timeLeft != 0) {
                rb.AddRelativeForce(linearForce * Time.fixedDeltaTime);
                rb.AddRelativeTorque(torque * Time.fixedDeltaTime);

                if (timeLeft > 0) {
                    timeLeft = Mathf.Clamp(timeLeft - Time.fixedDeltaTime, 0, float.MaxValue);
                }
            }
        }
    }
}
