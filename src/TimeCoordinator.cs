using System;
using UnityEngine;

/// <summary>
/// The scene's clock: the hour of day of the scene's TOD_Sky.
/// </summary>
public class TimeCoordinator : MonoBehaviour {

	public float GetTime() {
		return FindObjectOfType<TOD_Sky>().Cycle.Hour;
	}

	// Moves the sky's hour by hours, wrapped into 0..24.
	public void AddTime(float hours) {
		TOD_Sky sky = FindObjectOfType<TOD_Sky>();
		sky.Cycle.Hour = ((sky.Cycle.Hour + hours) % 24 + 24) % 24;
	}

	// The hour of day now in Boston, taken as UTC less 4 hours, as AnimEnv does.
	public float BostonTime() {
		return (float)DateTime.UtcNow.AddHours(-4).TimeOfDay.TotalHours;
	}
}
