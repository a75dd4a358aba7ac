// Stand-in for the sensor-vision screen effect: the switch the scripts turn; nothing is drawn.
using UnityEngine;

public class CameraEffect : MonoBehaviour
{
    public bool m_Enable;
}
