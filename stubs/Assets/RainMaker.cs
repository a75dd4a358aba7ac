// Stand-in for the RainMaker asset: the rain intensity the scripts set; no rain is drawn.
using UnityEngine;

namespace DigitalRuby.RainMaker
{
    public class BaseRainScript : MonoBehaviour
    {
        public float RainIntensity;
    }
}
