/*
 * Shows camera images on this object's renderer and sizes and tints the terrain grass to match
 * them. Two WebSocket connections supply the images: the live socket pushes the newest image path,
 * and the past socket answers a Unix time with an image reply. Start runs an endless loop, once
 * per frame, with three states: show the past image chosen through AnimEnv, then request the 16:00
 * image for the grass, otherwise show live images while AnimEnv.imagePresent is set. Image turns a
 * time or a socket reply into a URL and time, and ChangeImage and ChangeGrass download from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WebSocketSharp;

public class ImageController : MonoBehaviour {

	private static DateTime epoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	private string liveURL = "wss://wetland-lab.example/cam/ws";
	private string pastURL = "ws://archive-lab.example:8888";
	private static string startURL = "http://wetland-lab.example/cam/images/cell3/";

	private WebSocket liveSocket;
	private bool newMessage = false;
	private string liveReply;

	private WebSocket pastSocket;
	private string pastReply;

	private Image currentImage;
	private Image pastImage;
	private Image testImage;
	private Image grassImage;

	private bool pastMode = false;
	private bool grassChangeMode = false;

	private IEnumerator imageSwitch;
	private IEnumerator getImage;
	private IEnumerator grassChange;
	private Terrain GameTerrain;

	private List<string> currentImageInfo;

	private Dictionary<string, double> redValues = new Dictionary<string, double>();
	private Dictionary<string, double> greenValues = new Dictionary<string, double>();
	private Dictionary<string, double> blueValues = new Dictionary<string, double>();
	private long timeStep = 600L;

	/// <summary>
	/// Whole seconds since the epoch, truncated; DateTime subtraction ignores Kind, so a local time
	/// is counted as if it were UTC.
	/// </summary>
	public static long DTToUnix(DateTime time){
		return (time - epoch).Ticks / TimeSpan.TicksPerSecond;
	}

	/// <summary>
	/// Returns a UTC DateTime, so the Day, Month and Hour read from it are UTC values.
	/// </summary>
	public static System.DateTime UnixToDT( long time){
		return epoch.AddSeconds (time);
	}

	//Image Class
	public class Image{
		public long timeUnix;
		private DateTime timeDT;
		private string url;
		private int day;
		private int month;
		private int year;
		public long timeStep;

		public Image(long unix){
			timeUnix = unix;
			timeDT = UnixToDT (timeUnix);
			
			string tempDay = timeDT.Day.ToString ().TrimStart (new char[] { '0' });
			string tempMonth = timeDT.Month.ToString ().TrimStart (new char[] { '0' });
			string tempYear = timeDT.Year.ToString ();
			
			// The URL is startURL followed by year/month/day/<unix>.jpg, with unpadded numbers.
			url = ImageController.startURL + tempYear + "/" + tempMonth + "/" + tempDay + "/" + timeUnix + ".jpg";			
		}

		public Image(DateTime dt){
			timeDT = dt;
			timeUnix = DTToUnix (timeDT);

			string tempDay = timeDT.Day.ToString ().TrimStart (new char[] { '0' });
			string tempMonth = timeDT.Month.ToString ().TrimStart (new char[] { '0' });
			string tempYear = timeDT.Year.ToString ();

			url = ImageController.startURL + tempYear + "/" + tempMonth + "/" + tempDay + "/" + timeUnix + ".jpg";

		}

		public Image(string socketResponse){
			int urlStart = socketResponse.IndexOf ("wetland-lab.example");
			int urlEnd = socketResponse.IndexOf ("jpg") + 3;
			url = "http://";
			url += socketResponse.Substring (urlStart, urlEnd - urlStart);

			int backSlash = url.LastIndexOf ("/");
			int period = url.LastIndexOf (".");
			timeUnix = Convert.ToInt64(url.Substring (backSlash + 1, period - backSlash - 1));

			timeDT = UnixToDT (timeUnix);
		}

		public long GetUnix(){
			return timeUnix;
		}

		public DateTime GetDateTime(){
			return timeDT;
		}

		public string GetURL(){
			return url;
		}

	}

	/// <summary>
	/// Waits for the download of pic's URL, then puts the texture on this renderer's own material
	/// instance.
	/// </summary>
	public IEnumerator ChangeImage(Image pic){

		using (WWW www = new WWW (pic.GetURL())) {
			yield return www;
			Renderer renderer = GetComponent<Renderer>();
			renderer.material.mainTexture = www.texture;
		}
		yield return 0;

	}

		
	public IEnumerator ChangeGrass(Image curImage){

		Debug.Log (curImage.GetUnix ());

		//Image Upper and Lower Bounds
		float maxHeight = 5.0f;
		float minHeight = 1.0f;
		float maxHeightMonth = 6.0f;
		int iter = 40;
		int realIt = 0;

		//RGB values for grass width, starting values 
		float red = 0.0f;
		float green = 0.0f;
		float blue = 0.0f;

		int month = curImage.GetDateTime().Month;


		using (WWW www = new WWW (curImage.GetURL())) {
			yield return www;

			int width = www.texture.width;
			int height = www.texture.height;

			// Integer Random.Range excludes its upper bound, so x runs 1..width-1 and y from
			// height/4 to height-1. GetPixel counts rows from the bottom, so the lowest quarter of
			// the image is never sampled. Only pixels with blue under 0.3 are added.
			for (int i = 0; i < iter; i++) {
				int tempX = UnityEngine.Random.Range (1, width);
				int tempY = UnityEngine.Random.Range (height / 4, height);

				Color tempColor = www.texture.GetPixel (tempX, tempY);

				if (tempColor.b < 0.3) {
					red += tempColor.r;
					green += tempColor.g;
					blue += tempColor.b;
					realIt++;
				}


			}
		}
		// Averages the counted samples at quarter weight. If no pixel had blue under 0.3, the
		// image adds nothing to the seasonal color.
		red /= (Math.Max(realIt, 1) * 4);
		green /= (Math.Max(realIt, 1) * 4);
		blue /= (Math.Max(realIt, 1) * 4);

		// Height peaks at month 6 and drops by 4/6 per month away from it: month 6 gives 5, month
		// 1 gives about 1.67, and month 12 gives 1.
		float diffFromMax = Math.Abs (month - maxHeightMonth);
		float grassHeight = maxHeight - ((diffFromMax)*((maxHeight - minHeight)/6));
		// detailPrototypes returns a copy, so the new height for prototype 0 takes effect only
		// when the array is assigned back.
		DetailPrototype[] detCopy = GameTerrain.terrainData.detailPrototypes;
		detCopy [0].maxHeight = grassHeight;
		GameTerrain.terrainData.detailPrototypes = detCopy;

		float colorScale = .6f;

		// Month 12 becomes 0 so December falls in the same first band as January and February.
		if (month == 12) {
			month = 0;
		} 

		//This section of code defines a base color based off of the season then add a varying shade based off of the picture
		if (month < 3) {

			// Worked case for month 0: colorScale becomes 0.108, adding red 0.108*1.2 = 0.1296,
			// green 0.108*2.25 = 0.243 and blue 0.108*3.5 = 0.378 to the sampled average.
			colorScale = colorScale * (.18f);

			//These are used to transition between each color based off of month
			red += colorScale * ((1f * month) + (.4f * (3 - month)));
			green += colorScale * ((0f * month) + (.75f * (3 - month)));
			blue += colorScale * 3.50f;

		} else if (month >= 3 && month < 6) { 

			colorScale = colorScale *(.11f);

			red += colorScale * ((0f * (month - 3)) + (1f * (6 - month)));
			green += colorScale * ((1f * (month - 3)) + (0f * (6 - month)));
			blue += colorScale * (.5f * (month - 3) + 1.00f * (6 - month));

		} else if (month >= 6 && month < 9) {

			colorScale = colorScale * (.10f);

			red += colorScale * ((1f * (month - 6)) + (0f * (9 - month)));
			green += colorScale * ((.8f * (month - 6)) + (1f * (9 - month)));
			blue += colorScale * ((.25f * (month - 6)) + (.5f * (9 - month)));

		} else {

			colorScale = colorScale * (.14f);

			red += colorScale * ((.4f * (month - 9)) + (1f * (12 - month)));
			green += colorScale * ((.75f * (month - 9)) + (.8f * (12 - month)));
			blue += colorScale * ((1f * (month - 9)) + (.25f * (12 - month)));

		}

		if (red > 1f) {
			red = 1f;
		}
		if (green > 1f) {
			green = 1f;
		}
		if (blue > 1f) {
			blue = 1f;
		}

		Color grass = new Color (red, green, blue, 1f);
		GameTerrain.terrainData.wavingGrassTint = grass;


		yield return 0;
	}

	/// <summary>
	/// websocket-sharp raises OnMessage on its own thread, so handlers only store the text, and the
	/// live one sets newMessage; the Start loop reads them on Unity's thread.
	/// </summary>
	private void ConnectLiveSocket(string streamURL)
	{
		liveSocket = new WebSocket(streamURL);

		liveSocket.OnMessage += LiveSocketMessage;

		liveSocket.Connect();
	}

	private void ConnectPastSocket(string streamURL)
	{
		pastSocket = new WebSocket(streamURL);

		pastSocket.OnMessage += PastSocketMessage;

		pastSocket.Connect();
	}

	private void LiveSocketMessage(object sender, WebSocketSharp.MessageEventArgs e)
	{
		try{
			// Keeps only replies with "/cell3/" at index 6 or later; an exception is logged rather
			// than thrown out of the socket's thread.
			if (e.Data.IndexOf("/cell3/") > 5)
			{
				liveReply = e.Data;
				newMessage = true;
				Debug.Log("Got message");
			}
		} catch (Exception exc)
		{
			Debug.LogWarning("Exception handling websocket data: " + exc);
		}
	}

	private void PastSocketMessage(object sender, WebSocketSharp.MessageEventArgs e)
	{
		
		try{
			if (e.Data.IndexOf("/cell3/") > 5)
			{
				pastReply = e.Data;
				Debug.Log("Got message");
			}
		}catch (Exception exc)
		{
			Debug.LogWarning("Exception handling websocket data: " + exc);
		}
	}

	// Use this for initialization
	IEnumerator Start () {

		//Set the immediate game variables
		Camera mainCamera = Camera.main;
		// Seeds Unity's random generator from the tick count so the pixel samples in ChangeGrass
		// differ between runs.
		UnityEngine.Random.seed = System.Environment.TickCount;
		GameTerrain = GameObject.Find("Terrain").GetComponent<Terrain>();

		ConnectLiveSocket (liveURL);
		ConnectPastSocket (pastURL);

		//Set initial controlls
		bool pastMode = false;
		bool notPresent = true;

		while (true) {

			// A date change in AnimEnv sends its selUNIX to the past socket once, then clears
			// justChangedDate; notPresent is reset so a later return to live images updates the
			// grass again.
			if (mainCamera.gameObject.GetComponent<AnimEnv> ().weatherControl) {
				if (mainCamera.gameObject.GetComponent<AnimEnv> ().justChangedDate) {
					pastSocket.Send (mainCamera.gameObject.GetComponent<AnimEnv> ().selUNIX.ToString ());
					mainCamera.gameObject.GetComponent<AnimEnv> ().justChangedDate = false;
					pastMode = true;
					notPresent = true;
				}
			} 

			if (pastMode == true) {
		            
				// An empty, null or "[]" reply leaves the state unchanged, and the reply is
				// checked again next frame.
				if (pastReply != string.Empty && pastReply != null && pastReply != "[]") {

					pastImage = new Image (pastReply);

					imageSwitch = ChangeImage (pastImage);
					StartCoroutine (imageSwitch);

					DateTime tempTime = pastImage.GetDateTime ();
					DateTime tempGrassTime= new DateTime (tempTime.Year, tempTime.Month, tempTime.Day, 16, 0, 0);


					//If the picture is taken before the GMT value of 16 the picture will be taken
					//the night before which is why it is subtracted off
					if (tempTime.Hour < 16) {
						tempGrassTime = tempGrassTime.AddDays (-1);
					}

					// Clearing the reply before the request stops the next frame from reading it
					// again, and keeps a fast answer from being cleared.
					pastReply = string.Empty;
					pastSocket.Send (DTToUnix (tempGrassTime).ToString ());
					grassChangeMode = true;
					pastMode = false;
				}

			} else if (grassChangeMode == true) {

				// This second past reply is the grass image; after ChangeGrass starts, the loop
				// falls back to live images.
				if (pastReply != string.Empty && pastReply != null && pastReply != "[]") {
					Image tempImage = new Image (pastReply);
					grassChange = ChangeGrass (tempImage);
					StartCoroutine (grassChange);

					pastReply= string.Empty;
					grassChangeMode = false;
				}
			} else if (newMessage == true) {
				// Live images are shown only when AnimEnv is not controlling the weather and
				// imagePresent is set; until then newMessage stays true, and only the latest
				// liveReply is shown.
				if (mainCamera.gameObject.GetComponent<AnimEnv> ().weatherControl == false) {
					if (mainCamera.gameObject.GetComponent<AnimEnv> ().imagePresent == true) {

						newMessage = false;
						currentImage = new Image (liveReply);

						imageSwitch = ChangeImage (currentImage);
						StartCoroutine (imageSwitch);

						if (notPresent == true) {
							notPresent = false;
							DateTime tempTime = currentImage.GetDateTime ();
							DateTime tempGrassTime= new DateTime (tempTime.Year, tempTime.Month, tempTime.Day, 16, 0, 0);
							if (tempTime.Hour < 16) {
								tempGrassTime = tempGrassTime.AddDays (-1);
							}
							pastSocket.Send (DTToUnix (tempGrassTime).ToString ());
							grassChangeMode = true;
						}
					}
				}

			}

			yield return 0;

		}

	}

	void OnApplicationQuit(){
		liveSocket.Close ();
		pastSocket.Close ();
	}

}
