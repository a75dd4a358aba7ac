/*
 * Sets the scene's weather, sky and colour grading from three sources: a forecast download made
 * once, HTTP polls for current conditions and a wind sensor, and JSON messages from a WebSocket
 * stream. Start first waits for the forecast. It then caches scene objects and image-effect
 * components, opens the socket, applies the current rain and finds the control detector. OnGUI
 * draws either a forecast panel or a date and time picker. Picking a moment sets selUNIX, which
 * Update sends over the socket, and each reply is queued and then applied, one per frame, by
 * HandleWebsocketQueue. Update also toggles the panels by key and restarts the HTTP polls on a
 * fixed interval.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DigitalRuby.RainMaker;
using UnityStandardAssets.ImageEffects;
using UnityStandardAssets.Characters.FirstPerson;
using WebSocketSharp;
using LitJson;
using System;

public class AnimEnv : MonoBehaviour {

    /// <summary>
    /// Base added to the sensor-derived wave speed in getWind.
    /// </summary>
    private float waveSpeedValue = 0.2f;
    private float waveBendingValue = 0.2f;
    /// <summary>
    /// waveSize and waveBending are written unchanged to the grass speed and amount in getWind,
    /// while waveSpeed is recomputed there on each poll.
    /// </summary>
    public float waveSize;
    public float waveBending;
    public float waveSpeed;

    private float fogHeightDensity = 0.2f;

    public float RainIntensity;

    private float rainIntensity;
    private float snowHeight;
    private float blueIntensity;
    private float redIntensity;

    // ================ SENSORS & DEVICES ================== //
    int firstDayUNIX = 1447718400;
    /// <summary>
    /// Recomputed from the UTC clock on every OnGUI call.
    /// </summary>
    int curUNIX;
    /// <summary>
    /// Selected instant in seconds since the Unix epoch. While weatherControl is on, Update sends
    /// it over the socket whenever it differs from timelineVal.
    /// </summary>
    public int selUNIX;
    string yearString = string.Empty;
    string monthString = string.Empty;
    string dayString = string.Empty;
    string hourString = string.Empty;
    string minString = string.Empty;
    /// <summary>
    /// Whole days since firstDayUNIX, shared by the day slider, the date fields and the selUNIX
    /// formula.
    /// </summary>
    int dayNumber;
    /// <summary>
    /// Minutes since midnight, shared by the minute slider and the hour and minute fields.
    /// </summary>
    int minNumber;
    int daySlider;
    int minSlider;
    bool dateButton;
    bool timeButton;
    bool exitButton;
    bool goToPresent;
    int yearNum;
    int monthNum;
    int dayNum;
    int hourNum;
    int minNum;
    string futureDayString = string.Empty;
    /// <summary>
    /// Index into the forecast's day array, kept to 0–9 by the slider and by the one-character text
    /// field.
    /// </summary>
    int futureDayNumber;
    int futureDaySlider;
    bool forecastButton;
    bool presentButton;

    string windSensorUrl = "http://sensor-api.example/scalar_sensors/3255";
    string humiditySensorUrl = "http://sensor-api.example/scalar_sensors/161";
    string weatherUrl = "http://api.wunderground.com/api/YOUR_API_KEY/conditions/q/MA/Plymouth.json";
    string weatherCondUI = string.Empty;
    string forecastURL = "http://api.wunderground.com/api/YOUR_API_KEY/forecast10day/q/MA/Plymouth.json";

    private GameObject rainPrefab;
    private GameObject mainCamera;
    private GameObject terrain;
    private GameObject SnowTerrain;
    private GameObject windZone;
    private GameObject player;
    private GameObject camera;

    /// <summary>
    /// Seconds between HTTP polls. Update advances nextTime by this amount.
    /// </summary>
    private float interval = 8 * 60; // 8 minutes
    private float currentTemp;

    public bool imagePresent = true;

    // ======================== STYLING FILTERS ============================== //
    ColorCorrectionCurves mainColorCurve;
    BaseRainScript rainMaker;
    // Heavy Fog Effects //
    GlobalFog globalFog;
    // Forecast
    JsonData fullForecast;
    IEnumerator getFore;

    /// <summary>
    /// Runs as a coroutine. The forecast download is awaited first, so until it returns, the scene
    /// references, rainMaker, stream and cd are all still unset while Update and OnGUI keep
    /// running.
    /// </summary>
    IEnumerator Start() {
        getFore = GetForecast(forecastURL);
        yield return StartCoroutine(getFore);
        // timelineVal holds the instant Update last sent. Update compares it with selUNIX to
        // decide whether to send again.
        timelineVal = 1485910757;
        RenderSettings.fogColor = Color.blue;
        RenderSettings.fog = true;

        rainPrefab = GameObject.Find("RainPrefab");
        mainCamera = GameObject.Find("Camera");
        terrain = GameObject.Find("Terrain");
        SnowTerrain = GameObject.Find("SnowTerrain");
        windZone = GameObject.Find("WindZone");

        // =================== STYLE FILTER ============================== // 
        globalFog = GetComponent<GlobalFog>();
        mainColorCurve = mainCamera.GetComponent<ColorCorrectionCurves>();
        rainMaker = rainPrefab.GetComponent<BaseRainScript>();

        //========================== GET INFO FROM WEBSOCKET ========================== //
        ConnectWebSocket("ws://stream-server.example:8888");

        // ================= API CONNECT: CURRENT WEATHER IN PZ ================ //
        JsonData weatherJSON = null;
        // Waits for the request across frames, so the scene keeps running while it is answered.
        yield return StartCoroutine(getJSON("weather", weatherUrl, json => weatherJSON = json));
        // Only these three condition strings change the rain. Any other condition leaves
        // RainIntensity at its prior value, whereas the socket path sets it to zero.
        string weather = weatherJSON["current_observation"]["weather"].ToString();
        if (weather == "Rain" || weather == "Light Rain" || weather == "Heavy Rain") {
            if (weather == "Rain") {
                rainMaker.RainIntensity = 0.66f;
            }	
            else if (weather == "Heavy Rain") {
                rainMaker.RainIntensity = 1.0f;
            }
            else if (weather == "Light Rain") {
                rainMaker.RainIntensity = 0.33f;
            }	
            Debug.Log(string.Format("<color=blue>WEATHER in Plymouth, MA: </color>{0}", weather));
        }
        //========================= FPS CONTROLS ================================ //
        player = GameObject.Find("Player");
        camera = GameObject.Find("Camera");
        // FPS is only assigned when cd.isFPS is true, and UseMouse checks the same flag before it
        // touches FPS.
        cd = GameObject.Find("ScriptSlab").GetComponent<ControlDetector>();
        if (cd.isFPS) {
            FPS = player.GetComponent<RigidbodyFirstPersonController>();
        }
    }

    // FORECASTING
    private IEnumerator GetForecast(string foreURL) {
        // Parses the whole response body into fullForecast, which ForecastWeather and OnGUI later
        // index by day.
        using (WWW www = new WWW(foreURL))
        {
            yield return www;
            fullForecast = JsonMapper.ToObject(www.text);
            Debug.Log(fullForecast[0]);
        }
    }
    /// <summary>
    /// Reads one day entry and applies it to the colour curves, wind, grass, rain and snow. The
    /// temperature is the mean of the high and low, so a high of 14 and a low of 6 give 10. The
    /// SnowTerrain, rainPrefab and windZone lookups are refreshed, but terrain and mainCamera come
    /// from Start.
    /// </summary>
    private void ForecastWeather(int daysInFuture) {
        JsonData curForecast = fullForecast["forecast"]["simpleforecast"]["forecastday"][daysInFuture];
        float tempCel = (float.Parse(curForecast["high"]["celsius"].ToString()) + float.Parse(curForecast["low"]["celsius"].ToString())) / 2;
        float snowCm = float.Parse(curForecast["snow_allday"]["cm"].ToString());
        float rainMm = float.Parse(curForecast["qpf_allday"]["mm"].ToString());
        float windSpeed = float.Parse(curForecast["avewind"]["kph"].ToString());
        float windDeg = float.Parse(curForecast["avewind"]["degrees"].ToString());
        SnowTerrain = GameObject.Find("SnowTerrain");
        rainPrefab = GameObject.Find("RainPrefab");
        windZone = GameObject.Find("WindZone");

        sky = GameObject.FindObjectOfType<TOD_Sky>();
        // A forecast entry covers a whole day, so the sky is set to a fixed hour of 10.
        sky.Cycle.Hour = 10f;

        // TEMPERATURE COLOR
        mainColorCurve = mainCamera.GetComponent<ColorCorrectionCurves>();
        // At or below 10 °C, the first key of the blue curve is raised by (10 − t)/67 and red is
        // zeroed. For example, −3 °C gives 13/67 ≈ 0.19. UpdateParameters makes the effect use the
        // moved keys.
        if (tempCel <= 10) {
            float blueTemp = (10 - tempCel) / 67f;
            // Blue channel
            mainColorCurve.blueChannel.MoveKey(0, new Keyframe(0, blueTemp));
            // Red channel
            mainColorCurve.redChannel.MoveKey(0, new Keyframe(0, 0));
            mainColorCurve.UpdateParameters();
        }
        else if (tempCel > 10) {
            // Above 10 °C, red rises instead. For example, 27 °C gives 17/87 ≈ 0.195.
            float redTemp = (tempCel - 10) / 87f;
            // Blue channel
            mainColorCurve.blueChannel.MoveKey(0, new Keyframe(0, 0f));
            // Red channel
            mainColorCurve.redChannel.MoveKey(0, new Keyframe(0, redTemp));
            mainColorCurve.UpdateParameters();
        }
        // WIND STRENGTH
        windZone.GetComponent<WindZone>().windMain = (windSpeed - 2.2f)/30;
        windZone.GetComponent<WindZone>().windTurbulence = (windSpeed - 4.8f)/322;
        // WIND DIRECTION
        Vector3 angles = windZone.transform.rotation.eulerAngles;
        // Only the yaw is replaced; pitch and roll keep their current values.
        angles.y = windDeg;
        windZone.transform.rotation = Quaternion.Euler(angles);
        // Wave Pattern
        terrain.GetComponent<Terrain>().terrainData.wavingGrassAmount = (windSpeed + 50)/290;
        terrain.GetComponent<Terrain>().terrainData.wavingGrassStrength = (windSpeed - 2.2f)/30;
        // RAIN INTENSITY
        if (rainMm > 6.0f) {
            rainMaker.RainIntensity = 1.0f;
        }
        else if (rainMm > 3.0f) {
            rainMaker.RainIntensity = 0.66f;
        }
        else if (rainMm > 0.0f) {
            rainMaker.RainIntensity = 0.33f;
        }
        else {
            rainMaker.RainIntensity = 0f;
        }
        // SNOW TERRAIN
        if (snowCm != 0) {
                SnowTerrain.transform.position = new Vector3 (0f, 4f * snowCm, 0f);
        } else {
                SnowTerrain.transform.position = new Vector3 (0f, -6f, 0f);
        }
    }

    //========================= CONTROL AI =============================== //
    public bool debugMode;
    public bool forecast;
    public bool weatherControl;

    public bool justChangedDate;
    int timelineVal;
    int cameraPosition;

    TOD_Time time;
    TOD_Sky sky;

    float nextTime;

    public DateTime dateTime;
    public DateTime selDateTime;
    private ControlDetector cd;
    private RigidbodyFirstPersonController FPS;

    /// <summary>
    /// Unity's immediate-mode GUI can call this several times per frame, and a button returns true
    /// only on the event that clicks it. Both panels reuse dateButton and the same screen rows, and
    /// Update's key checks keep forecast and weatherControl from being on together.
    /// </summary>
    void OnGUI()
    {
        // CURRENT UNIX TIME
        System.DateTime epoch = new System.DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        curUNIX = (int)(System.DateTime.UtcNow - epoch).TotalSeconds;

        // FORECAST CONTROL, once the forecast has been downloaded
        if (forecast && fullForecast != null) {
            // The slider is reseeded from futureDayNumber on each call, so a value typed and set
            // through the button also moves the slider.
            futureDaySlider = futureDayNumber;
			GUI.Box(new Rect(Screen.width / 4, 64, Screen.width / 2, 25), "Weather Forecast");
			futureDaySlider = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(Screen.width / 4, 94, Screen.width / 2, 30),  futureDaySlider, 0, 9));
			if (futureDaySlider != futureDayNumber) {
				futureDayNumber = futureDaySlider;
				futureDayString = futureDayNumber.ToString();
			}
			GUI.Label(new Rect(Screen.width / 4 + 3, 124, 120, 20), "Days in the Future"); 
			futureDayString = GUI.TextField(new Rect(Screen.width / 4 + 119, 124, 50, 20), futureDayString, 1);
			dateButton = GUI.Button (new Rect(Screen.width / 4 + 180, 124, 70, 20), "Set Days");
            presentButton = GUI.Button (new Rect(Screen.width / 4 + 400, 124, 120, 20), "Back To Present");
            if (dateButton) {
                // The typed digit becomes the forecast day index that the header below also reads.
                futureDayNumber = Int32.Parse(futureDayString);
                ForecastWeather(futureDayNumber);
            }
            // Leaving the forecast turns the panel off and recomputes dayNumber and minNumber from
            // the present instant, so the time panel reopens at now. goToPresent makes Update send
            // selUNIX once. For example, 14:37 gives minNumber 877.
            if (presentButton) {
                futureDayNumber = 0;
                futureDayString = "0";
                forecast = !forecast;
                selUNIX = curUNIX - 14400;
                selDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                selDateTime = selDateTime.AddSeconds(selUNIX);
                yearString = selDateTime.ToString("yyyy");
                monthString = selDateTime.ToString("MM");
                dayString = selDateTime.ToString("dd");

                yearNum = Int32.Parse(yearString);
                monthNum = Int32.Parse(monthString);
                dayNum = Int32.Parse(dayString);

                tempDate = new System.DateTime(yearNum, monthNum, dayNum);
                // The whole-day offset from firstDayUNIX, the origin the day slider counts from.
                dayNumber = (tempDate - epoch.AddSeconds(firstDayUNIX)).Days;

                hourString = selDateTime.ToString("HH");
                minString = selDateTime.ToString("mm");
                hourNum = Int32.Parse(hourString);
                minNum = Int32.Parse(minString);
                minNumber = hourNum*60 + minNum;

                UseMouse(forecast);
                goToPresent = true;
            }
            // CURRENT DATE IN PZ
            int curForecastUnix = Int32.Parse(fullForecast["forecast"]["simpleforecast"]["forecastday"][futureDayNumber]["date"]["epoch"].ToString());
            futureTime = new DateTime (1970, 1, 1, 0, 0, 0, 0);
		    futureTime = futureTime.AddSeconds(curForecastUnix);
            futureTime = futureTime.AddHours(-9);
            forecastDateString = futureTime.ToString("yyyy/MM/dd hh:mm:sstt");
			GUI.Box(new Rect(Screen.width / 4, 20, Screen.width / 2, 25), "Date: " + forecastDateString);
        }

        if (weatherControl) {
            // The day slider runs from firstDayUNIX up to today, e.g. 30 days after firstDayUNIX
            // gives a maxDay of 30.
            int maxDay = (curUNIX - firstDayUNIX) / (24*60*60);
            dateTime = new DateTime (1970, 1, 1, 0, 0, 0, 0);
            dateTime = dateTime.AddSeconds(curUNIX);
            GUI.Box(new Rect(Screen.width / 4, 64, Screen.width / 2, 24), "Date");

            GUI.Label(new Rect(Screen.width / 4 + 5, 92, 50, 20), "Year"); 
            GUI.Label(new Rect(Screen.width / 4 + 110, 92, 50, 20), "Month"); 
            GUI.Label(new Rect(Screen.width / 4 + 228, 92, 50, 20), "Day"); 

            GUI.Box(new Rect(Screen.width / 4, 132, Screen.width / 2, 24), "Time");
            GUI.Label(new Rect(Screen.width / 4 + 5, 160, 50, 20), "Hour"); 
            GUI.Label(new Rect(Screen.width / 4 + 110, 160, 50, 20), "Minute"); 

            daySlider = dayNumber;
            // The slider runs from 0 to maxDay. Moving it turns the day count back into date
            // strings by adding daySlider days and firstDayUNIX seconds to the epoch.
            daySlider = Mathf.RoundToInt (GUI.HorizontalSlider(new Rect(Screen.width / 4, 116, Screen.width / 2, 30),  daySlider, 0, maxDay));
            if (daySlider != dayNumber) {
                dayNumber = daySlider;
                tempDate = epoch;
                tempDate = tempDate.AddDays(daySlider);
                tempDate = tempDate.AddSeconds(firstDayUNIX);
                yearString = tempDate.ToString("yyyy");
                monthString = tempDate.ToString("MM");
                dayString = tempDate.ToString("dd");
            }

            // The fields are drawn after the slider so they show strings it has just changed.
            // Input is capped at 4, 2 and 2 characters.
            yearString = GUI.TextField(new Rect(Screen.width / 4 + 40, 92, 50, 20), yearString, 4);
            monthString = GUI.TextField(new Rect(Screen.width / 4 + 155, 92, 50, 20), monthString, 2);
            dayString = GUI.TextField(new Rect(Screen.width / 4 + 258, 92, 50, 20), dayString, 2);

            minSlider = minNumber;
            // The slider stops at 1380 minutes, that is 23:00, although the typed fields can go
            // further. Moving it splits minutes into hour and minute: 1000 gives 16 and 40. The
            // strings are not zero-padded, so 5 minutes shows as "5".
            minSlider = Mathf.RoundToInt (GUI.HorizontalSlider(new Rect(Screen.width / 4, 184, Screen.width / 2, 30),  minSlider, 0, 1380));
            if (minSlider != minNumber) {
                minNumber = minSlider;
                tempHours = minNumber / 60;
                tempMinutes = minNumber - tempHours*60;
                hourString = tempHours.ToString();
                minString = tempMinutes.ToString();
            }

            hourString = GUI.TextField(new Rect(Screen.width / 4 + 40, 160, 50, 20), hourString, 2);
            minString = GUI.TextField(new Rect(Screen.width / 4 + 158, 160, 50, 20), minString, 2);

            dateButton = GUI.Button (new Rect(Screen.width / 4 + 320, 92, 70, 20), "Set Date");
            timeButton = GUI.Button (new Rect(Screen.width / 4 + 320, 160, 70, 20), "Set Time");
            exitButton = GUI.Button(new Rect(Screen.width / 2 - 50, 200, 100, 20), "Present Time");

            // Set Date parses the three fields and recomputes dayNumber, but keeps the current
            // minNumber for the time of day.
            if (dateButton) {
                imagePresent = false;
            	yearNum = Int32.Parse(yearString);
                monthNum = Int32.Parse(monthString);
                dayNum = Int32.Parse(dayString);

                tempDate = new System.DateTime(yearNum, monthNum, dayNum);
                dayNumber = (tempDate - epoch.AddSeconds(firstDayUNIX)).Days;
                justChangedDate = true;
                // The selected instant is firstDayUNIX plus whole days plus minutes. Changing
                // selUNIX makes Update send it to the socket.
                selUNIX = dayNumber * 24*60*60 + firstDayUNIX + minNumber*60;
                selDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                selDateTime = selDateTime.AddSeconds(selUNIX);
            }

            // Set Time parses the hour and minute fields but keeps the current dayNumber.
            if (timeButton) {
                imagePresent = false;
                hourNum = Int32.Parse(hourString);
                minNum = Int32.Parse(minString);

                minNumber = hourNum*60 + minNum;
                justChangedDate = true;
                // For example, dayNumber 3 and minNumber 90 give firstDayUNIX + 259200 + 5400.
                selUNIX = dayNumber * 24*60*60 + firstDayUNIX + minNumber*60;
                selDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                selDateTime = selDateTime.AddSeconds(selUNIX);
            }

			// Shows the selected instant with the last condition and temperature taken from a
			// socket message.
			GUI.Box(new Rect(Screen.width / 4, 20, Screen.width / 2, 40), selDateTime.ToString() + "\n" + weatherCondUI + ", " + currentTemp.ToString() + " °C.");

            // Present Time follows the same steps as Back To Present in the forecast panel. It
            // also sets justChangedDate and imagePresent.
            if (exitButton) {
                weatherControl = !weatherControl;
                selUNIX = curUNIX - 14400;
                selDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                selDateTime = selDateTime.AddSeconds(selUNIX);
                yearString = selDateTime.ToString("yyyy");
                monthString = selDateTime.ToString("MM");
                dayString = selDateTime.ToString("dd");

                yearNum = Int32.Parse(yearString);
                monthNum = Int32.Parse(monthString);
                dayNum = Int32.Parse(dayString);

                tempDate = new System.DateTime(yearNum, monthNum, dayNum);
                dayNumber = (tempDate - epoch.AddSeconds(firstDayUNIX)).Days;

                hourString = selDateTime.ToString("HH");
                minString = selDateTime.ToString("mm");
                hourNum = Int32.Parse(hourString);
                minNum = Int32.Parse(minString);
                minNumber = hourNum*60 + minNum;
                justChangedDate = true;
                UseMouse(weatherControl);
                goToPresent = true;
                imagePresent = true;
            }
        }
    }
    
    /// <summary>
    /// The queue is drained before the key checks, so a message applied this frame uses the
    /// selDateTime from the previous frame.
    /// </summary>
    void Update () {
        HandleWebsocketQueue(); // Check Websocket
        // Each panel toggles only while the other is closed, which keeps the two panels exclusive.
        if (Input.GetKeyUp ("t") && !forecast) {
            weatherControl = !weatherControl;
            UseMouse(weatherControl);
        }
        if (Input.GetKeyUp ("k") && !weatherControl) {
            forecast = !forecast;
            UseMouse(forecast);
        }
        // Sends only when the selection has changed since the last send.
        if (weatherControl && timelineVal != selUNIX) {
            timelineVal = selUNIX;
            stream.Send(selUNIX.ToString());
        }
        // Sends once even though weatherControl is already off, because the exit buttons clear
        // that flag in the same GUI pass.
        if (goToPresent) {
            timelineVal = selUNIX;
            stream.Send(selUNIX.ToString());
            goToPresent = false;
        }
        // nextTime starts at 0, so the first poll runs on the first frame. Adding interval to
        // nextTime, rather than to Time.time, keeps a fixed cadence.
        if (Time.time >= nextTime)
        {
			nextTime += interval;
			StartCoroutine(getWeather());
			StartCoroutine(getWind());
		}

    }

    /// <summary>
    /// state is true while a panel is open. The first-person controller is then disabled and the
    /// cursor shown; false reverses both.
    /// </summary>
    void UseMouse(bool state) {
        // cd is found at the end of Start, which may still be waiting for its downloads.
        if (cd != null && cd.isFPS) {
            FPS.enabled = !state;
        }
        Cursor.visible = state;
    }
    //=================== WEB API CONTROLLERS ========================== //
    // get Local Weather
    IEnumerator getWeather() {
        // Uses the same condition-to-rain mapping as Start and, like it, leaves the rain alone for
        // other conditions.
        JsonData weatherJSON = null;
        yield return StartCoroutine(getJSON("weather", weatherUrl, json => weatherJSON = json));
        string weather = weatherJSON["current_observation"]["weather"].ToString();
        if (weather == "Rain" || weather == "Light Rain" || weather == "Heavy Rain") {
            if (weather == "Rain") {
                rainMaker.RainIntensity = 0.66f;
            }	
            else if (weather == "Heavy Rain") {
                rainMaker.RainIntensity = 1.0f;
            }
            else if (weather == "Light Rain") {
                rainMaker.RainIntensity = 0.33f;
            }	
            Debug.Log(string.Format("<color=blue>WEATHER in Plymouth, MA: </color>{0}", weather));
        }
    }
    // get Local Wind
    IEnumerator getWind() {
        JsonData windJSON = null;
        yield return StartCoroutine(getJSON("acurite-DD7A", windSensorUrl, json => windJSON = json));
        // The sensor reading sets the wave speed as value/100 plus the base: 30 gives 0.5. The
        // zero check only applies when the reading is −20.
        float windValue = float.Parse(windJSON["value"].ToString());
        Debug.Log(windValue);
        waveSpeed = windValue/100 + waveSpeedValue;
        if (waveSpeed == 0f) {
            waveSpeed = waveSpeedValue;
        }
        GameObject terrain = GameObject.Find("Terrain");
        terrain.GetComponent<Terrain>().terrainData.wavingGrassSpeed = waveSize;
        terrain.GetComponent<Terrain>().terrainData.wavingGrassAmount = waveBending;
        terrain.GetComponent<Terrain>().terrainData.wavingGrassStrength = waveSpeed;
    }

    // create function from getting JSON from API
    IEnumerator getJSON(string s, string url, Action<JsonData> received) {
        Debug.Log(string.Format("<color=green>GET: </color> {0} data", s));
        // Yields until the HTTP response arrives, so the frames go on meanwhile.
        using (WWW www = new WWW(url)) {
            yield return www;
            Debug.Log(string.Format("<color=green>RECEIVED: </color> {0} data", s));
            JsonData json = JsonMapper.ToObject(www.text);
            received(json);
        }
    }
    //=================== WebSockets =========================== //
    public WebSocket stream;
    /// <summary>
    /// WebSocketSharp can raise OnMessage off Unity's main thread, so messages pass through a
    /// synchronized queue and Unity objects are touched only from Update.
    /// </summary>
    Queue websocketQueue = Queue.Synchronized(new Queue());

    /// <summary>
    /// Connects at most once: a second call logs a warning and keeps the existing socket.
    /// </summary>
    void ConnectWebSocket(string streamURL) {
        if (stream != null) {
            Debug.LogWarning("Tried to connect to already-connected Websocket!");
            return;
        }
        stream = new WebSocket(streamURL);
        stream.OnMessage += OnWebSocketMessage;
        stream.OnError += OnWebSocketError;
        Debug.Log(string.Format("Connecting to websockets server: {0}", streamURL));
        stream.Connect(); 
    }

    /// <summary>
    /// Only enqueues the raw text; all parsing and scene changes wait for HandleWebsocketQueue.
    /// </summary>
    void OnWebSocketMessage(object sender, MessageEventArgs e) {
        try {
            websocketQueue.Enqueue(e.Data);
        }
        catch (Exception err) {
            Debug.LogWarning(string.Concat("Exception handling websocket data: ", err));
        }
    }

    /// <summary>
    /// Removes at most one message per frame under the queue's lock and returns at once when the
    /// queue is empty.
    /// </summary>
    void HandleWebsocketQueue() {
        object jsonString = null;
        lock(websocketQueue.SyncRoot) {
		    if (websocketQueue.Count > 0) {
                Debug.Log("Say hello");
                jsonString = websocketQueue.Dequeue();
                Debug.Log(jsonString);

            }
            else {
                return;
            }
        }

        // Parsing happens outside the lock, so the socket thread is not blocked while the scene is
        // updated.
        JsonData js = JsonMapper.ToObject((string)jsonString);
        time = FindObjectOfType<TOD_Time>();
        sky = GameObject.FindObjectOfType<TOD_Sky>();

        // The sky hour comes from the selected instant, not from the message.
        float hour = (float)selDateTime.TimeOfDay.TotalHours;
        sky.Cycle.Hour = hour;
        Debug.Log(hour);
        // Expects an array whose first element holds a weather object with conds, temp, visi,
        // winspeed, windir and snow. The catch clauses below log and drop a message with a missing
        // key or index, after fog has already been turned off.
        try {
            RenderSettings.fog = false;
            GameObject rainPrefab = GameObject.Find("RainPrefab");
            BaseRainScript rainMaker = rainPrefab.GetComponent<BaseRainScript>();
            string cond = (string)js[0]["weather"]["conds"];
            float tempCel = float.Parse(js[0]["weather"]["temp"].ToString());
            float vis = float.Parse(js[0]["weather"]["visi"].ToString());
            float windSpeed = float.Parse(js[0]["weather"]["winspeed"].ToString());
            float windDeg = float.Parse(js[0]["weather"]["windir"].ToString());
            float snow = float.Parse(js[0]["weather"]["snow"].ToString());
            weatherCondUI = cond;
            currentTemp = tempCel;

            if (debugMode) {
                Debug.Log("t: " + selUNIX + "\ntm: " + tempCel + "\nv: " + vis
                    + "\nw: " + windSpeed + "\nc: " + cond);
            }

            // WIND STRENGTH
            if (windSpeed >= 40.0f) {
                windSpeed = 40.0f;
            }
            if (windSpeed < 0f) {
                windSpeed = 10f;
            }
            windZone.GetComponent<WindZone>().windMain = (windSpeed - 2.2f)/30;
            windZone.GetComponent<WindZone>().windTurbulence = (windSpeed - 4.8f)/322;
            // WIND DIRECTION
            Vector3 angles = windZone.transform.rotation.eulerAngles;
            angles.y = windDeg;
            windZone.transform.rotation = Quaternion.Euler(angles);            
            // Force wind
            terrain.GetComponent<Terrain>().terrainData.wavingGrassAmount = (windSpeed + 50)/290;
            terrain.GetComponent<Terrain>().terrainData.wavingGrassStrength = (windSpeed - 2.2f)/30;

            // VIS
            if (vis <= 1) {
                vis = 1;
            }
            globalFog.heightDensity = (11.8f - vis)/9;

			// TEMPERATURE COLOR
			if (tempCel <= 10) {
				float blueTemp = (10 - tempCel) / 67f;
				// Blue channel
				mainColorCurve.blueChannel.MoveKey(0, new Keyframe(0, blueTemp));
				// Red channel
				mainColorCurve.redChannel.MoveKey(0, new Keyframe(0, 0));
				mainColorCurve.UpdateParameters();
			}
			else if (tempCel > 10) {
				float redTemp = (tempCel - 10) / 87f;
				// Blue channel
				mainColorCurve.blueChannel.MoveKey(0, new Keyframe(0, 0f));
				// Red channel
				mainColorCurve.redChannel.MoveKey(0, new Keyframe(0, redTemp));
				mainColorCurve.UpdateParameters();
			}

            // RAIN INTENSITY
            if (cond == "Rain" || cond == "Light Rain" || cond == "Heavy Rain") {
			    if (cond == "Rain") {
				    rainMaker.RainIntensity = 0.66f;
			    }	
			    else if (cond == "Heavy Rain") {
				    rainMaker.RainIntensity = 1.0f;
			    }
			    else if (cond == "Light Rain") {
				    rainMaker.RainIntensity = 0.33f;
			    }	
		    }
		    else {
			    rainMaker.RainIntensity = 0f;
		    }

            // SNOW INTENSITY
            if (snow != 0) {
                Debug.Log(snow);
                SnowTerrain.transform.position = new Vector3 (0f, 4f * snow, 0f);
            }
            else {
                SnowTerrain.transform.position = new Vector3 (0f, -6f, 0f);
            }
        }
        catch (KeyNotFoundException) {
            Debug.LogWarning(string.Concat("Got unknown websocket message: ", js));
        }
        catch (ArgumentOutOfRangeException) {
            Debug.LogWarning("Wrong Index");
        }
    }

    void OnWebSocketError(object sender, ErrorEventArgs e) {
        Debug.LogWarning("Websockets stream error: " + e.Message);
    }

    /// <summary>
    /// Detaches the error handler before closing, then closes the socket when the component is
    /// destroyed.
    /// </summary>
    void OnDestroy() {
        if (stream != null) {
            Debug.Log("Closing websockets connection");
            stream.OnError -= OnWebSocketError;
            stream.Close();
        }
    }

	/// <summary>
	/// Scratch values used only inside OnGUI's date and time conversions.
	/// </summary>
	private System.DateTime tempDate;
	private int tempHours;
	private int tempMinutes;
    private string forecastDateString = string.Empty;
    private DateTime futureTime;
}
