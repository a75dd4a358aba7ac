using UnityEngine;

/// <summary>
/// Tells the scripts how the scene is driven: true when walking with the first-person
/// controller, false when driving the vehicle.
/// </summary>
public class ControlDetector : MonoBehaviour {

	public bool isFPS;
}
