using UnityEngine;

// Convert a latitude/longitude to Unity game world simulation coordinates (X and Z)
// uses georef object in scene to perform the conversion.
public class LatLongLocator : MonoBehaviour {

	public double Latitude;
	public double Longitude;
    public double Elevation;

	// Use this for initialization
	void Start () {

		// Exactly one GeoRef must exist; with none or several the object is left where it is.
		var georef = FindObjectsOfType<GeoRef>();

		if (georef.Length == 0) {
			Debug.LogError ("No GeoRef found. Add an object with the GeoRef component to set the coordinate system");
			return;
		}

		if (georef.Length > 1) {
			Debug.LogError ("Multiple objects with GeoRef component found. There can be only one");
			return;
		}

        // The position is set as local, so it only matches the GeoRef's frame when both share a
        // parent.
        if (georef[0].transform.parent != transform.parent) {
            Debug.LogWarningFormat("{0} and {1} are not siblings. Location may not be set correctly", georef[0].name, name);
        }

        transform.localPosition = georef[0].GetGamePosition(new GeoCoord(Latitude, Longitude, Elevation));
        Debug.LogFormat("{0} Located to position {1}", name, transform.localPosition);

    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
