/*
 * Runs two opposing traffic lights in an endless async cycle. Light 2 goes green, yellow, then
 * red, both lights stay red briefly, then light 1 does the same, and the loop repeats. Each phase
 * toggles the lamp objects, skipping unassigned ones, and updates the matching color field.
 */
using UnityEngine;

namespace LORMEZA {
	public class Stoplight : MonoBehaviour {
		public enum StoplightColor {
			Red,
			Yellow,
			Green
		}

		public GameObject red1;
		public GameObject yellow1;
		public GameObject green1;
		public GameObject red2;
		public GameObject yellow2;
		public GameObject green2;

		/// <summary>
		/// Defaults to Red, the enum's first value, which matches red1 being lit at start.
		/// </summary>
		[System.NonSerialized]
		public StoplightColor light1Color;
		[System.NonSerialized]
		public StoplightColor light2Color = StoplightColor.Green;

		[Header("Timing")]
		public float greenTime = 5;
		public float yellowTime = 3;
		public float allRedTime = 1;

		public async Awaitable Start() {
			if (red1 != null)
				red1.SetActive(true);
			if (yellow1 != null)
				yellow1.SetActive(false);
			if (green1 != null)
				green1.SetActive(false);
			if (red2 != null)
				red2.SetActive(false);
			if (yellow2 != null)
				yellow2.SetActive(false);
			if (green2 != null)
				green2.SetActive(true);

			await TrafficControl();
		}

		/// <summary>
		/// One full cycle lasts 2 × (greenTime + yellowTime + allRedTime), which is 18 seconds with
		/// the default timings.
		/// </summary>
		async Awaitable TrafficControl() {
			await Awaitable.WaitForSecondsAsync(greenTime);

			if (green2 != null)
				green2.SetActive(false);
			if (yellow2 != null)
				yellow2.SetActive(true);
			light2Color = StoplightColor.Yellow;

			await Awaitable.WaitForSecondsAsync(yellowTime);

			if (yellow2 != null)
				yellow2.SetActive(false);
			if (red2 != null)
				red2.SetActive(true);
			light2Color = StoplightColor.Red;

			// Both lights show red for this interval before light 1 turns green.
			await Awaitable.WaitForSecondsAsync(allRedTime);

			if (red1 != null)
				red1.SetActive(false);
			if (green1 != null)
				green1.SetActive(true);
			light1Color = StoplightColor.Green;

			await Awaitable.WaitForSecondsAsync(greenTime);

			if (green1 != null)
				green1.SetActive(false);
			if (yellow1 != null)
				yellow1.SetActive(true);
			light1Color = StoplightColor.Yellow;

			await Awaitable.WaitForSecondsAsync(yellowTime);

			if (yellow1 != null)
				yellow1.SetActive(false);
			if (red1 != null)
				red1.SetActive(true);
			light1Color = StoplightColor.Red;

			await Awaitable.WaitForSecondsAsync(allRedTime);

			if (red2 != null)
				red2.SetActive(false);
			if (green2 != null)
				green2.SetActive(true);
			light2Color = StoplightColor.Green;

			// Unity's overloaded null check ends the recursion once the component has been
			// destroyed.
			if (this != null)
				await TrafficControl();
		}
	}
}
