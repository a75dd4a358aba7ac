using System.Collections;
using UnityEngine;

public class GraphController : MonoBehaviour
{

    IEnumerator changeGraphs;
    public int whichSensor; //0 = temp, 1 = humi, 2 = illr, 3 = pres
    int endTime;
    int timeDiff = 5;

    string URL = string.Empty;
    /// <summary>
    /// Graphite render query: a 500x400 image with each series smoothed over 8 points, labelled by
    /// path node 2 (the id after "renvodex"), sorted by name, on a fixed y range over the last 5
    /// days.
    /// </summary>
    string tempStartURL = "http://wetland-lab.example/graphite/render?width=500&height=400&lineMode=connected&connectedLimit=20&hideLegend=false&lineWidth=2&yMin=-20&yMax=40&target=sortByName(aliasByNode(movingAverage(sensors.renvodex.{0x8274,0x8257,0x826D,0x827E,0x82AE,0x829C,0x823E,0x82BC,0x8242,0x82C7,0x82AF,0x825D,0x8291,0x82A4}.temperature,8),2))&title=Temperature&from=-5days&until=now";
    string humiStartURL = "http://wetland-lab.example/graphite/render?width=500&height=400&lineMode=connected&connectedLimit=20&hideLegend=false&lineWidth=2&yMin=0&yMax=120&target=sortByName(aliasByNode(movingAverage(sensors.renvodex.{0x8274,0x8257,0x826D,0x827E,0x82AE,0x829C,0x823E,0x82BC,0x8242,0x82C7,0x82AF,0x825D,0x8291,0x82A4}.humidity,8),2))&title=Relative%20Humidity&from=-5days&until=now";
    string presStartURL = "http://wetland-lab.example/graphite/render?width=500&height=400&lineMode=connected&connectedLimit=20&hideLegend=false&lineWidth=2&yMin=990&yMax=1040&target=sortByName(aliasByNode(movingAverage(sensors.renvodex.{0x8274,0x8257,0x826D,0x827E,0x82AE,0x829C,0x823E,0x82BC,0x8242,0x82C7,0x82AF,0x825D,0x8291,0x82A4}.pressure,8),2))&title=Atmospheric%20Pressure&from=-5days&until=now";
    string illiStartURL = "http://wetland-lab.example/graphite/render?width=500&height=400&lineMode=connected&connectedLimit=20&hideLegend=false&lineWidth=2&yMin=0.1&yMax=64000&target=sortByName(aliasByNode(movingAverage(sensors.renvodex.{0x8274,0x8257,0x826D,0x827E,0x82AE,0x829C,0x823E,0x82BC,0x8242,0x82C7,0x82AF,0x825D,0x8291,0x82A4}.light_als,8),2))&title=Visible%20Light&from=-5days&until=now";

	/// <summary>
	/// Always shows the temperature graph first, whatever whichSensor was set to, and selects it.
	/// </summary>
	IEnumerator Start()
    {
        URL = tempStartURL;
        whichSensor = 0;
        using (WWW www = new WWW(URL))
        {
            yield return www;
            Renderer renderer = GetComponent<Renderer>();
            // Renderer.material gives this renderer its own material instance, so other objects
            // sharing the material keep their texture. A graph that is no longer selected is dropped.
            if (www.url == URL) renderer.material.mainTexture = www.texture;
        }
        yield return 0;

    }

    /// <summary>
    /// Reads the URL field when started, so the field must be set before StartCoroutine, which runs
    /// up to the first yield at once.
    /// </summary>
    IEnumerator changeSensor()
    {
        using (WWW www = new WWW(URL))
        {
            yield return www;
            Renderer renderer = GetComponent<Renderer>();
            if (www.url == URL) renderer.material.mainTexture = www.texture;
        }
        yield return 0;

    }

    void Update()
    {
        // Keys 1, 2, 3 and 5 select sensors 0 to 3 (index 2 uses illiStartURL). The whichSensor
        // check skips a download when that graph is already selected.
        if (Input.GetKeyDown(KeyCode.Alpha1))
            if (whichSensor != 0)
            {
                URL = tempStartURL;
                whichSensor = 0;
                changeGraphs = changeSensor();
                StartCoroutine(changeGraphs);
            }
        if (Input.GetKeyDown(KeyCode.Alpha2))
            if (whichSensor != 1)
            {
                URL = humiStartURL;
                whichSensor = 1;
                changeGraphs = changeSensor();
                StartCoroutine(changeGraphs);
            }
        if (Input.GetKeyDown(KeyCode.Alpha3))
            if (whichSensor != 2)
            {
                URL = illiStartURL;
                whichSensor = 2;
                changeGraphs = changeSensor();
                StartCoroutine(changeGraphs);
            }
        if (Input.GetKeyDown(KeyCode.Alpha5))
            if (whichSensor != 3)
            {
                URL = presStartURL;
                whichSensor = 3;
                changeGraphs = changeSensor();
                StartCoroutine(changeGraphs);
            }

    }
}
