/// <summary>
/// A place on the earth: latitude and longitude in degrees, elevation in metres.
/// </summary>
public class GeoCoord {

	public double Latitude;
	public double Longitude;
	public double Elevation;

	public GeoCoord(double latitude, double longitude, double elevation) {
		Latitude = latitude;
		Longitude = longitude;
		Elevation = elevation;
	}
}
