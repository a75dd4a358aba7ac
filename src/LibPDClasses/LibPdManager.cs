using UnityEngine;

namespace LibPDClasses {
/// <summary>
/// Starts the Pd sound: opens Pd's audio and hands its output to the sources that ChannelManager
/// places around the player.
/// </summary>
public class LibPdManager : MonoBehaviour
{
    public GameObject player;
    public int[] channels;
    public double enterRadius;
    public double exitRadius;

    private ChannelManager manager;

    void Start()
    {
        LibPDBinding.LibPD.OpenAudio(0, channels.Length, 48000);
        manager = new ChannelManager(FindObjectsOfType<LibPdSource>(), channels, player, enterRadius, exitRadius);
        manager.StartAllSources(AudioSettings.dspTime);
    }

    void Update()
    {
        manager.Update();
    }

    // Runs Pd for as many frames as the audio device asks, into one interleaved buffer.
    void OnAudioFilterRead(float[] data, int deviceChannels)
    {
        int frames = data.Length / deviceChannels;
        float[] output = new float[frames * channels.Length];
        LibPDBinding.LibPD.Process(frames / LibPDBinding.LibPD.BlockSize, new float[0], output);
        manager.WriteData(output, frames, channels.Length);
    }

    void OnDestroy()
    {
        manager.StopAllSources();
    }
}
}
