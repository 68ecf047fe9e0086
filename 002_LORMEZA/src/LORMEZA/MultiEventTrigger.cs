/*
 * Counts Register and Fulfill calls; when the fulfilled count reaches the registered count it
 * optionally sets switchVariable to true and invokes onFulfilled.
 */
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA
{
    public class MultiEventTrigger : MonoBehaviour
    {
        public string switchVariable = "";
        public UnityEvent onFulfilled;

        private int registerCount;
        private int fulfilledCount;

        public void Register() {
            registerCount++;
        }

        public void Fulfill() {
            fulfilledCount++;
            if (fulfilledCount == registerCount) {
                if (switchVariable != "") {
                    GameManager.instance.SetBool(switchVariable, true);
                }
                onFulfilled.Invoke();
            }
        }

        public void Unfulfill() {
            // Only decrements strictly between zero and the registered count, so once completion
            // has fired it cannot be undone.
            if (fulfilledCount < registerCount && fulfilledCount > 0) {
                fulfilledCount--;
            }
        }
    }
}
