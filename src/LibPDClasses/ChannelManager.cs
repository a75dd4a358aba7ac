/*
 * Assigns LibPdSource objects to a fixed set of Pd output channels by the player's distance, and
 * splits Pd's interleaved output among them. Update sends start and stop messages to Pd on
 * rcv_manager as the player moves. A channel becomes free again only when Pd answers "stopped" on
 * snd_manager, which receiveList handles. Map and RevMap hold the two directions of one
 * source-channel pairing. WriteData copies each mapped source's channel and gives unmapped sources
 * silence.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace LibPDClasses{
public class ChannelManager
{
    private LibPdSource[] Sources;
    private GameObject Player;
    private int[] Channels;
    private double EnterRadius, ExitRadius;

    /// <summary>
    /// Map and RevMap are added to and removed from together, in startSource and receiveList.
    /// </summary>
    private Dictionary<LibPdSource,int> Map;
    private Dictionary<int, LibPdSource> RevMap;
    private Vector3 oldPos = new Vector3 ();

    private string PD_RECEIVER = "rcv_manager";
    private string PD_SENDER = "snd_manager";

	public ChannelManager (LibPdSource[] sources, int[] channels, GameObject player, double enterRadius, double exitRadius)
	{
        Sources = sources;
        Player = player;
        Channels = channels;
        EnterRadius = enterRadius;
        ExitRadius = exitRadius;
        Map = new Dictionary<LibPdSource, int>();
        RevMap = new Dictionary<int, LibPdSource>();

        LibPDBinding.LibPD.Subscribe(PD_SENDER);
        // Pd's replies arrive through LibPD's List event and are filtered in receiveList;
        // StopAllSources detaches this handler.
        LibPDBinding.LibPD.List += receiveList;
	}

    public void Update()
    {
        Vector3 curPos = Player.transform.position;
        // Returns early while the player stands still, so a source dropped for lack of a free
        // channel is retried only after the player moves.
        if (curPos == oldPos) { 
        	return; 
        }

        oldPos = curPos; 
        for (int sourceNum = 0; sourceNum < Sources.Length; sourceNum++)
        {
            LibPdSource s = Sources[sourceNum];
            Vector3 sPos = s.gameObject.transform.position;

            // Compares squared distances, which avoids a square root. A source stays mapped after
            // stopSource until Pd confirms, so moving further out before the reply arrives sends
            // stop again.
            if ((sPos - curPos).sqrMagnitude > Math.Pow(ExitRadius, 2) && isActive(s)) {
                stopSource(s);
            }
            if ((sPos - curPos).sqrMagnitude < Math.Pow(EnterRadius, 2) && !isActive(s)) {
                startSource(s);
            }
        }
    }

    /// <summary>
    /// Starts all the sources
    /// </summary>
    public void StartAllSources(double time)
    {
        foreach (LibPdSource s in Sources)
        {
            s.StartPlaying(time);
        }
    }
    /// <summary>
    /// Disables and resets all the sources, and stops listening for Pd's replies
    /// </summary>
    public void StopAllSources()
    {
        foreach (LibPdSource s in Sources)
        {
            s.StopPlaying();
            s.Seek(0);
        }
        LibPDBinding.LibPD.List -= receiveList;
    }

    /// <summary>
    /// Filters the PD output to place each output on the correct audio source
    /// </summary>
    public void WriteData(float[] data, int bufferLength, int numChannels)
    {
        float[] zeroData = new float[bufferLength];
        Array.Clear(zeroData, 0, zeroData.Length);

        foreach (LibPdSource s in Sources)
        {
			if (!Map.ContainsKey (s)) { 
				s.WriteData (zeroData); 
			} else {
				int channel;
				Map.TryGetValue (s, out channel);

				float[] SourceData = new float[bufferLength];
				for(int i = 0; i < SourceData.Length; i++){
					// Data is interleaved by frame and channel numbers start at 1; with 4
					// channels, channel 2 reads indexes 1, 5, 9 and so on.
					SourceData [i] = data [(channel - 1) + i * numChannels];
				}
				s.WriteData (SourceData);
			}
        }
    }

    public void SetTrack(string trackName) {
        Debug.Log("Playing Track: " + trackName);
        // Sent with channel 0, unlike the start and stop messages, which carry a mapped channel.
        LibPDBinding.LibPD.SendList(PD_RECEIVER, new object[] { 0, "settrack", trackName });
    }

    private bool isActive(LibPdSource s)
    {
        return Map.ContainsKey(s);
    }

    private void stopSource(LibPdSource s)
    {
        int chanNum;
        Map.TryGetValue(s, out chanNum);
        // Only asks Pd to stop; the mapping stays until receiveList gets the "stopped" reply.
        LibPDBinding.LibPD.SendList(PD_RECEIVER, new object[] { chanNum, "stop", s.getName() });
    }

    private void startSource(LibPdSource s)
    {
        int chanNum = -1;

        // Takes the first channel, in Channels order, that RevMap does not hold; -1 means none is
        // free.
        for (int i = 0; i < Channels.Length; i++)
        {
            if (!RevMap.ContainsKey(Channels[i]))
            {
                chanNum = Channels[i];
                break;
            }
        }

        if (chanNum == -1)
        {
            Debug.LogWarning("Dropped source: " + s.gameObject.name);
            return;
        }

        Map.Add(s, chanNum);
        RevMap.Add(chanNum, s);

        LibPDBinding.LibPD.SendList(PD_RECEIVER, new object[] { chanNum, "start", s.getName() });
    }

    private void receiveList(string nameOfSend, object[] args)
    {
        if (string.Compare(nameOfSend, PD_SENDER) != 0) { 
        	return; 
        }

        // Pd sends numbers as floats, so the boxed value is unboxed as float before it is
        // converted to int.
        int channel = (int)((float)args[0]);
        string type = (string)args[1];

        if (string.Compare(type, "stopped") == 0)
        {
            LibPdSource s;
            RevMap.TryGetValue(channel, out s);
            // A reply for a channel with no source is logged and ignored, so a repeated "stopped"
            // reply does no harm.
            if (s == null)
            {
                Debug.LogWarning("Attmped to unmap already free channel");
                return;
            }
            Map.Remove(s);
            RevMap.Remove(channel);
        }
    }

}

}
