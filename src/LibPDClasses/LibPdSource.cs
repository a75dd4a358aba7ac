using UnityEngine;

namespace LibPDClasses {
/// <summary>
/// An audio source that plays what ChannelManager hands it from Pd: the kept samples go out on
/// every channel of the source.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class LibPdSource : MonoBehaviour
{
    private float[] samples = new float[0];

    public void StartPlaying(double time)
    {
        GetComponent<AudioSource>().PlayScheduled(time);
    }

    public void StopPlaying()
    {
        GetComponent<AudioSource>().Stop();
    }

    public void Seek(int sample)
    {
        GetComponent<AudioSource>().timeSamples = sample;
    }

    public void WriteData(float[] data)
    {
        samples = data;
    }

    public string getName()
    {
        return name;
    }

    void OnAudioFilterRead(float[] data, int channels)
    {
        for (int i = 0; i < samples.Length && i * channels < data.Length; i++)
            for (int c = 0; c < channels; c++)
                data[i * channels + c] = samples[i];
    }
}
}
