using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IndividualGraph : MonoBehaviour {

    /// <summary>
    /// Every request is startURL1 + width + startURL2 + height + startURL3 + node list + endURL1 +
    /// sensor name + endURL2 + endURL3; startURL3 ends with an opening brace that endURL1 closes,
    /// so the node list sits inside braces.
    /// </summary>
    private string startURL1 = "https://sensor-graphs.example/graphite/render?width=";
    private static string probeWidth = "4";
    private string startURL2 = "&height=";
    private static string probeHeight = "4";
    private string tempStartURL3 = "&lineMode=connected&connectedLimit=20&hideLegend=false&lineWidth=2&yMin=-20&yMax=65&target=sortByName(aliasByNode(movingAverage(sensors.renvodex.{";
    /// <summary>
    /// The humidity pieces wrap the target in an extra offset call, so humiEndURL2 carries its -12
    /// argument and an extra closing parenthesis; a start piece must always be swapped together
    /// with its matching end piece or the expression is unbalanced.
    /// </summary>
    private string humiStartURL3 = "&lineMode=connected&connectedLimit=20&hideLegend=false&lineWidth=2&yMin=0&yMax=120&target=sortByName(aliasByNode(movingAverage(offset(sensors.renvodex.{";
    private string illiStartURL3 = "&lineMode=connected&connectedLimit=20&hideLegend=false&lineWidth=2&yMin=0.1&yMax=64000&logBase=2&target=sortByName(aliasByNode(movingAverage(sensors.renvodex.{";
    private string presStartURL3 = "&lineMode=connected&connectedLimit=20&hideLegend=false&lineWidth=2&yMin=990&yMax=1040&target=sortByName(aliasByNode(movingAverage(sensors.renvodex.{";
    /// <summary>
    /// Current sensor's pieces, copied from one of the pairs above by Start and by the number keys.
    /// </summary>
    private string startURL3 = string.Empty;
    private string endURL1 = "}.";
    /// <summary>
    /// Never assigned in this class, so it stays 0; with timeDiff 5, endURL3 reads
    /// "-5days&amp;until=-0days".
    /// </summary>
    private int endTime;
    private int timeDiff = 5;
    private string tempEndURL2 = ",8),2))&title=Temperature&from=";
    private string humiEndURL2 = ",-12),8),2))&title=Relative%20Humidity&from=";
    private string illiEndURL2 = ",8),2))&title=Illuminance&from=";
    private string presEndURL2 = ",8),2))&title=Atmospheric%20Pressure&from=";
    private string endURL2 = string.Empty;
    private string endURL3;
    public string temperatureSensor = "sht_temperature";
    public string humiditySensor = "sht_humidity";
    public string illuminanceSensor = "illuminance";
    public string pressureSensor = "bmp_pressure";
    /// <summary>
    /// Maps each node key to its graph quad; filled only by createSensorGraphs, and read by the
    /// billboard loop, the O key and changeSensor.
    /// </summary>
    private Dictionary<string, GameObject> graphList = new Dictionary<string, GameObject>();
    /// <summary>
    /// Filled in Start in the order temperature, humidity, illuminance, pressure, so whichSensor 0
    /// to 3 indexes it and must agree with the URL pieces the number keys choose.
    /// </summary>
    private List<string> sensorList = new List<string>();
    private ChainSync chainSync;
    private static string realWidth = "500";
    private static string realHeight = "400";
    /// <summary>
    /// Lets Update start createSensorGraphs only once after parsing finishes.
    /// </summary>
    private bool thisDoneParsed = false;
    /// <summary>
    /// Comma-joined keys of the nodes that passed the probe; placed inside the braces of the
    /// combined graph's URL.
    /// </summary>
    private string workingSensorString = string.Empty;
    public int whichSensor = 0;
    private bool up = false;
    private bool oStatus, iStatus, pStatus = false;
    private string potentialSensor;
    public Dictionary<string, Vector3> workingSensorPositions = new Dictionary<string, Vector3>();
    public Transform target;
    private IEnumerator makeGraphs;
    private IEnumerator changeGraphs;

    // Use this for initialization
    IEnumerator Start() {
        // Temperature is the default, matching whichSensor's starting value of 0.
        startURL3 = tempStartURL3;
        endURL2 = tempEndURL2;
        endURL3 = "-" + (endTime + timeDiff).ToString() + "days&until=-" + endTime.ToString() + "days";
        // Needs an object named ScriptSlab with a ChainSync component; Update reads chainSync
        // every frame, so this must succeed.
        chainSync = GameObject.Find("ScriptSlab").GetComponent<ChainSync>();
        sensorList.Add(temperatureSensor);
        sensorList.Add(humiditySensor);
        sensorList.Add(illuminanceSensor);
        sensorList.Add(pressureSensor);
        yield return 0;
    }

    private IEnumerator createSensorGraphs() {
		// Probes each node with a 4x4 render and keeps it only if the red channel at pixel (2, 4)
		// is under 0.205; each request is awaited before the next one starts.
		foreach (KeyValuePair<string, Vector3> entry in chainSync.nodePositions) {

			Debug.Log(startURL1 + probeWidth + startURL2 + probeHeight + startURL3 + entry.Key + endURL1 + sensorList[whichSensor] + endURL2 + endURL3);
			using (var www = new WWW (startURL1 + probeWidth + startURL2 + probeHeight + startURL3 + entry.Key + endURL1 + sensorList[whichSensor] + endURL2 + endURL3)) {
                yield return www;

                if (www.texture.GetPixel(2, 4).r < 0.205) {
                    workingSensorPositions.Add(entry.Key, entry.Value);
                    workingSensorString += entry.Key + ",";
                }
			}
		}

		// Drops the trailing comma, so "a,b," becomes "a,b"; if no node passed, the string stays
		// empty and the combined URL has empty braces.
		if (workingSensorString.Length > 0) {
			workingSensorString = workingSensorString.Remove (workingSensorString.Length - 1);
		}
		using (var www = new WWW (startURL1 + realWidth + startURL2 + realHeight + startURL3 + workingSensorString + endURL1 + sensorList [whichSensor] + endURL2 + endURL3)) {
            yield return www;

            var renderer = GetComponent<Renderer>();
            renderer.material.mainTexture = www.texture;
        }

		// Fetches one full-size graph per kept node, one at a time; keys come from a dictionary,
		// so graphList.Add never sees a repeat.
		foreach (KeyValuePair<string, Vector3> entry in workingSensorPositions) {
			
			using (var www = new WWW (startURL1 + realWidth + startURL2 + realHeight + startURL3 + entry.Key + endURL1 + sensorList [whichSensor] + endURL2 + endURL3)) {
                yield return www;

                var quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
                quad.name = entry.Key;
                quad.transform.position = entry.Value;
                // Moves the quad down from the node position, and up with the others if they are
                // raised, and widens it, making it wider than tall to suit the 500x400 render.
                quad.transform.Translate(0, up ? 15.8f - 6.4f : -6.4f, 0);
                quad.transform.localScale += new Vector3(.5f, -.05f, 0f);
                quad.GetComponent<Renderer>().material.mainTexture = www.texture;

                graphList.Add(entry.Key, quad);
            }
        }

		
		yield return 0;
	}

	/// <summary>
	/// Refetches the combined graph and each existing quad with the current URL pieces; it reuses
	/// the node list from the first pass rather than probing again, as it stood when this began,
	/// since the first pass may still be adding quads.
	/// </summary>
	private IEnumerator changeSensor() {

		using (var www = new WWW (startURL1 + realWidth + startURL2 + realHeight + startURL3 + workingSensorString + endURL1 + sensorList [whichSensor] + endURL2 + endURL3)) {
            yield return www;

            var renderer = GetComponent<Renderer>();
            renderer.material.mainTexture = www.texture;
        }

		// Enumerating graphList directly would throw if createSensorGraphs added a quad between
		// yields.
		foreach (KeyValuePair<string, GameObject> entry in new List<KeyValuePair<string, GameObject>>(graphList)) {

            Debug.Log(startURL1 + realWidth + startURL2 + realHeight + startURL3 + entry.Key + endURL1 + sensorList[whichSensor] + endURL2 + endURL3);
            using (var www = new WWW (startURL1 + realWidth + startURL2 + realHeight + startURL3 + entry.Key + endURL1 + sensorList[whichSensor] + endURL2 + endURL3)) {
                yield return www;

                entry.Value.GetComponent<Renderer>().material.mainTexture = www.texture;
            }
		}

		yield return 0;
	}

	// Update is called once per frame
	void Update () {

		// Keys 1, 2, 3 and 5 pick temperature, humidity, illuminance and pressure; pressing the
		// sensor already chosen does nothing, and each change swaps both URL pieces before
		// refetching.
		if (Input.GetKeyDown (KeyCode.Alpha1)) {
			if (whichSensor != 0) {
				startURL3 = tempStartURL3;
				endURL2 = tempEndURL2;
				whichSensor = 0;
				// Stops the refresh still under way, so its late images do not replace these.
				if (changeGraphs != null) StopCoroutine (changeGraphs);
				changeGraphs = changeSensor ();
				StartCoroutine (changeGraphs);
			}
		} else if (Input.GetKeyDown (KeyCode.Alpha2)) {
			if (whichSensor != 1) {
				startURL3 = humiStartURL3;
				endURL2 = humiEndURL2;
				whichSensor = 1;
				if (changeGraphs != null) StopCoroutine (changeGraphs);
				changeGraphs = changeSensor ();
				StartCoroutine (changeGraphs);
			}
		} else if (Input.GetKeyDown (KeyCode.Alpha3)) {
			if (whichSensor != 2) {
				startURL3 = illiStartURL3;
				endURL2 = illiEndURL2;
				whichSensor = 2;
				if (changeGraphs != null) StopCoroutine (changeGraphs);
				changeGraphs = changeSensor ();
				StartCoroutine (changeGraphs);
			}
		} else if (Input.GetKeyDown (KeyCode.Alpha5)) {
			if (whichSensor != 3) {
				startURL3 = presStartURL3;
				endURL2 = presEndURL2;
				whichSensor = 3;
				if (changeGraphs != null) StopCoroutine (changeGraphs);
				changeGraphs = changeSensor ();
				StartCoroutine (changeGraphs);
			}
		}

		// Starts the first pass once ChainSync has node positions; until then graphList is empty
		// and the loops below do nothing.
		if (chainSync.doneParsing && !thisDoneParsed) {
            makeGraphs = createSensorGraphs();
            StartCoroutine (makeGraphs);
			thisDoneParsed = true;
		}

		// Turns each quad about the vertical only: y is zeroed so quads stay upright. The
		// direction is negated because a Unity quad shows its face along -Z, so pointing +Z away
		// from target faces it.
		foreach (KeyValuePair<string, GameObject> graph in graphList) {
			Vector3 targetDirection = target.position - graph.Value.transform.position;
			targetDirection.y = 0f;
			graph.Value.transform.rotation = Quaternion.LookRotation (-targetDirection);
		}

		// Widens the window by a day and refetches; only endURL3 changes, because every URL ends
		// with it. For example, timeDiff 5 becomes 6 and endURL3 becomes "-6days&until=-0days".
		if (Input.GetKeyDown (KeyCode.I)) {
			if (!iStatus && timeDiff < 50) {
				timeDiff++;
				endURL3 = "-" + (endTime + timeDiff).ToString () + "days&until=-" + endTime.ToString () + "days";
				if (changeGraphs != null) StopCoroutine (changeGraphs);
				changeGraphs = changeSensor ();
				StartCoroutine (changeGraphs);
			}
			iStatus = true;
		} else iStatus = false;
		// Toggles up and shifts every existing quad by 15.8 units; quads created later read up to
		// start at the same height.
		if (Input.GetKeyDown (KeyCode.O)) {
			if (!oStatus) {
				up = !up;
				if (up) {
					foreach (KeyValuePair<string, GameObject> graph in graphList) {
						graph.Value.transform.Translate (0, 15.8f, 0);
					}
				} else {
					foreach (KeyValuePair<string, GameObject> graph in graphList) {
						graph.Value.transform.Translate (0, -15.8f, 0);
					}
				}
			}
			oStatus = true;
		} else oStatus = false;
		if (Input.GetKeyDown (KeyCode.P)) {
			if (!pStatus && timeDiff > 1) {
				timeDiff--;
				endURL3 = "-" + (endTime + timeDiff).ToString () + "days&until=-" + endTime.ToString () + "days";
				if (changeGraphs != null) StopCoroutine (changeGraphs);
				changeGraphs = changeSensor ();
				StartCoroutine (changeGraphs);
			}
			pStatus = true;
		} else pStatus = false;
	}
}
