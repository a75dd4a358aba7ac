/*
 * Handles the scene's keyboard and on-screen controls. Sensor vision lights every Node object,
 * starts its particles, turns on the camera effect and opens an hour slider that drives the shared
 * TimeCoordinator clock. Other keys toggle the Graphs object and the help panel, show the music
 * credits, switch the headlight, and, in first-person mode, change camera height and respawn the
 * player. Start looks up the scene objects by name before Update uses them. ControlDetector.isFPS
 * decides whether the first-person player or the vehicle headlight is looked up, and each is used
 * only in its own mode.
 */
using UnityEngine;
using System.Collections;
using UnityStandardAssets.Characters.FirstPerson;

using System.Collections.Generic;


public class GuiManager : MonoBehaviour {

	public bool sensMode;

	public GameObject helpPanel;
	private GameObject camera;
	private GameObject headLight;
    private GameObject player;
	private bool hourSlider;
	private bool audioPlayer;


	private bool help;
	private float hourSliderValue;
	private TimeCoordinator time;
	private float lastTODtime;

	private int nextScene;
	private int totalScenesNumber = 2;



	private bool isLightOn;
	private CameraEffect camEffect;
	private Light vehicleLight;
    private ControlDetector cd;
    private RigidbodyFirstPersonController FPS;
    private float cameraHeight = 0;
    private Transform CameraTransform;

    private int compCursor;
    private IEnumerator musicTimer;
	private string[] compArr = {"Clarinet Loops - Sam Porter and Lee Hollis", "The Bog Blues - Lee Hollis", "Crystaline Stream - Robin Vale"};
    private string hotKeysText = string.Empty;

    private bool graphsShown = false;
    private GameObject Graphs;

    void OnGUI () {

		if(hourSlider){
			// The clock is moved by the slider's change from the last reading rather than set
			// directly. Dragging from 10 to 12 passes 2 to AddTime, and re-reading the clock
			// afterwards keeps that step from being applied again.
			hourSliderValue = GUI.HorizontalSlider (new Rect (48, 25, 120, 30), hourSliderValue, 0.0F, 23.99F);
			time.AddTime(hourSliderValue - lastTODtime);
			lastTODtime = time.GetTime();	
            
			
			if (GUI.Button(new Rect(18,18, 25, 25), "?")) {
				time.AddTime(time.BostonTime() - time.GetTime());
				hourSliderValue = time.GetTime();
			}
		}

		if (audioPlayer) {
			GUI.Box (new Rect (Screen.width / 4, Screen.height - 40, Screen.width / 2, 24), compArr [compCursor]);
		} 

	}

    /// <summary>
    /// Each Node object needs children named Temp (with a Light) and SensorParticle (with a
    /// ParticleSystem); Transform.Find returns null otherwise and the .gameObject access throws.
    /// </summary>
    void controlLight(GameObject[] devices, bool state){
        
		foreach (GameObject node in devices){
			if(node.tag=="Node"){
                GameObject Datalight = node.transform.Find("Temp").gameObject;
                Light tempLight = Datalight.GetComponent<Light>();
                tempLight.enabled = state;

                GameObject SensorParticle = node.transform.Find("SensorParticle").gameObject;
                var particles = SensorParticle.GetComponent<ParticleSystem>();
                if (state)
                {
                    particles.Play();
                }
                else
                {
                    particles.Stop();
                }
                
			}
		}
	}
	
	// Use this for initialization
	void Start () {
        // GameObject.Find only finds active objects, so Graphs must be active in the scene when
        // Start runs; it is hidden right away because graphsShown begins false.
        Graphs = GameObject.Find("Graphs");
        Graphs.SetActive(graphsShown);

        time = FindObjectOfType<TimeCoordinator>();
		
		camera = GameObject.Find("Camera");

        cd = GameObject.Find("ScriptSlab").GetComponent<ControlDetector>();
        // player and CameraTransform are set only in first-person mode; the R key checks player
        // for null and the scroll code runs under the same isFPS test.
        if (cd.isFPS)
        {
            player = GameObject.Find("Player");
            FPS = player.GetComponent<RigidbodyFirstPersonController>();
            CameraTransform = camera.transform;
        }

		camEffect = GameObject.Find("Camera").GetComponent<CameraEffect>();
		camEffect.m_Enable = false;

        // The headlight is looked up only outside first-person mode, and the F key is gated on the
        // same test.
        if (!cd.isFPS)
        {
		    headLight = GameObject.Find("HeadLight");
		    vehicleLight = headLight.GetComponent<Light>();
		    vehicleLight.enabled = false;
        }

        StartCoroutine(hideHelpMenu(3));
        helpPanel.SetActive(true);
	}

    IEnumerator hideMusicPlayer(int seconds)
    {
        audioPlayer = true;
        yield return new WaitForSeconds(seconds);
        audioPlayer = false;
    }

    IEnumerator hideHelpMenu(int seconds)
    {
        yield return new WaitForSeconds(seconds);
        helpPanel.SetActive(false);
    }
	
	// Update is called once per frame
	void Update () {
        if (cd.isFPS)
        {
            // The wheel value is doubled, so 0.1 moves the camera by 0.2; a move that would bring
            // its local height to -2 or lower is skipped.
            cameraHeight = Input.GetAxis("Mouse ScrollWheel") * 2;
            if (CameraTransform.localPosition.y+cameraHeight > -2)
            {
                camera.transform.position = new Vector3(CameraTransform.position.x, CameraTransform.position.y + cameraHeight, CameraTransform.position.z);
            }

        }

        if (Input.GetKeyDown("m")) {
			// Wraps to the first credit after the last; the credit box stays for 2 seconds after
			// the last press.
			compCursor = (compCursor + 1) % compArr.Length;
			if (musicTimer != null) StopCoroutine (musicTimer);
			musicTimer = hideMusicPlayer (2);
			StartCoroutine (musicTimer);
		}

        if (Input.GetKeyDown(KeyCode.I))
        {
            Graphs.SetActive(!graphsShown);
            graphsShown = !graphsShown;
        }

        if (Input.GetKeyDown(KeyCode.Escape)){
			help = false;
			helpPanel.SetActive(help);			
		}
		if (Input.GetKeyDown(KeyCode.H)){
			help = !help;
			helpPanel.SetActive(help);			
		}

        if (Input.GetKeyDown(KeyCode.R) && player != null)
        {

            // Puts the first-person player back at a fixed spot; in vehicle mode player is null
            // and the key does nothing.
            player.transform.position = new Vector3(186.3f, 5.06f, 340.331f);
        }

    

        if (Input.GetButtonDown("HeadLight") || Input.GetKeyDown("f")) {
            if (!cd.isFPS)
            {
                isLightOn = !isLightOn;
                vehicleLight.enabled = isLightOn;
            }
		}

		if (Input.GetKeyDown(KeyCode.Tab) || Input.GetButtonDown("SensorVision")) {

			GameObject[] devices = GameObject.FindGameObjectsWithTag("Node");
			
			if(!sensMode){
				hourSlider = true;
				// The clock is not changed here; the next OnGUI applies the jump to 23 as a delta
				// from lastTODtime, which is the clock now.
				hourSliderValue = 23;
				lastTODtime = time.GetTime();
                controlLight(devices, true);
				
				camEffect.m_Enable = true;
			}
			else{
				hourSlider = false;
				// Leaving sensor vision hides the slider and moves the clock back to BostonTime.
				time.AddTime(time.BostonTime() - time.GetTime());
				hourSliderValue = time.GetTime();
                controlLight(devices, false);
				camEffect.m_Enable = false;
			}				
			sensMode = !sensMode;			
		}

	}
}
