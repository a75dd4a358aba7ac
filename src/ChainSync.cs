using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Fetches the sensor nodes from the sensor API and places each through the scene's GeoRef;
/// doneParsing tells IndividualGraph that nodePositions is complete.
/// </summary>
public class ChainSync : MonoBehaviour {

	public string devicesUrl = "http://sensor-api.example/devices";
	public Dictionary<string, Vector3> nodePositions = new Dictionary<string, Vector3>();
	public bool doneParsing;

	IEnumerator Start() {
		GeoRef georef = FindObjectOfType<GeoRef>();
		using (WWW www = new WWW(devicesUrl)) {
			yield return www;
			JsonData devices = JsonMapper.ToObject(www.text);
			for (int i = 0; i < devices.Count; i++) {
				JsonData node = devices[i];
				GeoCoord place = new GeoCoord(double.Parse(node["latitude"].ToString()), double.Parse(node["longitude"].ToString()), double.Parse(node["elevation"].ToString()));
				nodePositions[(string)node["name"]] = georef.GetGamePosition(place);
			}
		}
		doneParsing = true;
	}
}
