// Plays the host's part: builds the wetland scene with the names, components and public values the scripts look up.
using DigitalRuby.RainMaker;
using LibPDClasses;
using UnityEngine;
using UnityEngine.AI;
using UnityStandardAssets.Characters.FirstPerson;
using UnityStandardAssets.Characters.ThirdPerson;
using UnityStandardAssets.ImageEffects;

public static class WetlandScene
{
    static GameObject Make(string name, float x = 0, float y = 0, float z = 0, Transform parent = null)
    {
        // The parent is set before the position, so x, y and z are relative to the parent, or
        // world coordinates when there is none.
        var made = new GameObject(name);
        made.transform.parent = parent;
        made.transform.localPosition = new Vector3(x, y, z);
        return made;
    }

    static void Node(string name, double latitude, double longitude, double elevation)
    {
        var node = Make(name);
        // Each node is tagged "Node" and given a disabled light and a particle system on its
        // children.
        node.tag = "Node";
        var locator = node.AddComponent<LatLongLocator>();
        locator.Latitude = latitude;
        locator.Longitude = longitude;
        locator.Elevation = elevation;
        Make("Temp", 0, 2, 0, node.transform).AddComponent<Light>().enabled = false;
        Make("SensorParticle", 0, 1, 0, node.transform).AddComponent<ParticleSystem>();
    }

    // An animal: the script's RequireComponent brings its NavMeshAgent and ThirdPersonCharacter.
    static GameObject Animal(string name, float x, float z)
    {
        var animal = Make(name, x, 0, z);
        animal.AddComponent<Animator>();
        animal.AddComponent<AudioSource>();
        return animal;
    }

    // Walking (the first-person player) unless vehicle; then the camera rides the vehicle, whose headlight the GUI switches.
    public static void Build(bool vehicle)
    {
        // The sky components share one object; TimeCoordinator finds TOD_Sky through
        // FindObjectOfType, so it would work on any object.
        var sky = Make("Sky");
        sky.AddComponent<TOD_Sky>();
        sky.AddComponent<TOD_Time>();
        sky.AddComponent<TimeCoordinator>();
        // GeoRef sits at the origin with elevation 0, so game positions measure east, up and north
        // from 41.905, -70.568. For example, 41.9068, -70.5655 at 3 m comes out near (207, 3,
        // 200).
        var georef = Make("GeoRef").AddComponent<GeoRef>();
        georef.Latitude = 41.905;
        georef.Longitude = -70.568;
        var terrain = Make("Terrain").AddComponent<Terrain>();
        terrain.terrainData.detailPrototypes = new[] { new DetailPrototype() };
        Make("SnowTerrain", 0, -6, 0);
        Make("RainPrefab").AddComponent<BaseRainScript>();
        Make("WindZone").AddComponent<WindZone>();
        Make("HelpPanel");

        // The vehicle sits at the origin; the walking player starts 2 above it with the
        // first-person controller.
        var rider = vehicle ? Make("Vehicle") : Make("Player", 0, 2, 0);
        if (vehicle) Make("HeadLight", 0, 1, 2, rider.transform).AddComponent<Light>();
        else rider.AddComponent<RigidbodyFirstPersonController>();

        // As a child of the rider, the camera follows it at eye height 1.6 and is tagged as the
        // main camera.
        var camera = Make("Camera", 0, 1.6f, 0, rider.transform);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var weather = camera.AddComponent<AnimEnv>();
        weather.waveSize = 0.2f;
        weather.waveBending = 0.2f;
        camera.AddComponent<ColorCorrectionCurves>();
        camera.AddComponent<GlobalFog>();
        camera.AddComponent<CameraEffect>();
        var sound = camera.AddComponent<LibPdManager>();
        sound.player = rider;
        // Two channels make LibPdManager open Pd's audio with two outputs.
        sound.channels = new[] { 1, 2 };
        sound.enterRadius = 20;
        // Both radii go to ChannelManager, along with the sound sources LibPdManager finds when it
        // starts.
        sound.exitRadius = 25;

        var slab = Make("ScriptSlab");
        // The flag is the opposite of vehicle, matching whichever rider was built above.
        slab.AddComponent<ControlDetector>().isFPS = !vehicle;
        slab.AddComponent<ChainSync>();
        // Find succeeds only because HelpPanel was made earlier in Build.
        slab.AddComponent<GuiManager>().helpPanel = GameObject.Find("HelpPanel");

        Node("0x8274", 41.9068, -70.5655, 3.0);
        Node("0x8257", 41.9031, -70.5702, 2.0);
        Node("0x826D", 41.9075, -70.5711, 4.5);

        var graphs = Make("Graphs", 0, 10, 30);
        graphs.AddComponent<GraphController>();
        graphs.AddComponent<Renderer>();
        var nodeGraphs = Make("NodeGraphs", 0, 10, 60);
        nodeGraphs.AddComponent<IndividualGraph>().target = camera.transform;
        nodeGraphs.AddComponent<Renderer>();
        var screen = Make("CamScreen", 10, 10, 30);
        screen.AddComponent<ImageController>();
        screen.AddComponent<Renderer>();

        // Deer and fawn share one waypoint array and one step clip array; the heron is given only
        // the first waypoint.
        var waypoints = new[] { Make("WP1", 30, 0, 38), Make("WP2", 45, 0, 30), Make("WP3", 35, 0, 20) };
        var steps = new[] { new AudioClip { name = "steps" } };
        var deer = Animal("Deer", 40, 45).AddComponent<AlphaScript>();
        deer.waypoints = waypoints;
        deer.AnimalSteps = steps;
        var fawn = Animal("Fawn", 30, 30).AddComponent<AlphaFawn>();
        fawn.waypoints = waypoints;
        fawn.AnimalSteps = steps;
        var heron = Make("Heron", 20, 0, 40);
        heron.AddComponent<BasicaAI>().waypoint = waypoints[0];
        // The heron gets its NavMeshAgent added by hand, since it is not built through Animal.
        heron.AddComponent<NavMeshAgent>();

        // These sources exist before the first frame, so LibPdManager's Start finds both when it
        // gathers every LibPdSource.
        Make("Brook", 190, 5, 345).AddComponent<LibPdSource>();
        Make("Frogs", -300, 0, -300).AddComponent<LibPdSource>();
    }
}
