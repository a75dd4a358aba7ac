// Stand-in for the Standard Assets image effects: the colour-curve and fog settings the scripts write; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionCurves : MonoBehaviour
    {
        public AnimationCurve redChannel = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public AnimationCurve blueChannel = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        // The real effect rebuilds its colour ramp from the curves here; the stand-in draws nothing.
        public void UpdateParameters() { }
    }

    public class GlobalFog : MonoBehaviour
    {
        public float heightDensity = 2f;
    }
}
