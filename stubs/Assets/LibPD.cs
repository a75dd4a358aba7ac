// Stand-in for LibPDBinding, the Pure Data engine: it loads no patch; a started output channel carries a sine tone.
using System;
using System.Collections.Generic;
using System.Linq;

namespace LibPDBinding
{
    public delegate void LibPDList(string recv, object[] args);

    public static class LibPD
    {
        public static event LibPDList List;
        public static int BlockSize => 64;

        static readonly HashSet<string> subscribed = new HashSet<string>();
        static readonly HashSet<int> playing = new HashSet<int>();
        static readonly List<int> stopped = new List<int>();
        static int outputs;
        static long sample;

        // Opening the audio starts the engine afresh.
        public static int OpenAudio(int inputChannels, int outputChannels, int sampleRate)
        {
            outputs = outputChannels;
            subscribed.Clear(); playing.Clear(); stopped.Clear();
            List = null;
            return 0;
        }

        public static void Subscribe(string sym) => subscribed.Add(sym);

        public static int SendList(string receiver, params object[] args)
        {
            Console.WriteLine("Pd " + receiver + ": " + string.Join(" ", args));
            if (args.Length > 1 && args[0] is int channel)
            {
                if ((string)args[1] == "start") playing.Add(channel);
                if ((string)args[1] == "stop" && playing.Remove(channel)) stopped.Add(channel);
            }
            return 0;
        }

        // Fills ticks blocks of interleaved output; channel c (from 1) of a started source carries a tone.
        public static int Process(int ticks, float[] inBuffer, float[] outBuffer)
        {
            foreach (var channel in stopped.ToArray())
                foreach (var name in subscribed.ToArray()) List?.Invoke(name, new object[] { (float)channel, "stopped" });
            stopped.Clear();
            for (int frame = 0; frame < ticks * BlockSize; frame++, sample++)
                foreach (var channel in playing.Where(c => c <= outputs))
                    outBuffer[frame * outputs + channel - 1] = (float)Math.Sin(2 * Math.PI * 220 * channel * sample / 48000.0);
            return 0;
        }
    }
}
