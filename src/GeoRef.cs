using System;
using UnityEngine;

/// <summary>
/// Ties the scene to the earth: this object's own place stands at its latitude, longitude and
/// elevation, and game x, y and z run east, up and north in metres from it.
/// </summary>
public class GeoRef : MonoBehaviour {

	public double Latitude;
	public double Longitude;
	public double Elevation;

	private const double EarthRadius = 6378137;

	public Vector3 GetGamePosition(GeoCoord coord) {
		double east = (coord.Longitude - Longitude) * Math.PI / 180 * EarthRadius * Math.Cos(Latitude * Math.PI / 180);
		double north = (coord.Latitude - Latitude) * Math.PI / 180 * EarthRadius;
		double up = coord.Elevation - Elevation;
		return transform.localPosition + new Vector3((float)east, (float)up, (float)north);
	}
}
