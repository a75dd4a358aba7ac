// Stand-in for the Time of Day sky asset: the sky's hour, which the scripts read and set; no sky is drawn.
using UnityEngine;

public class TOD_CycleParameters
{
    public float Hour = 12f;
}

public class TOD_Sky : MonoBehaviour
{
    public TOD_CycleParameters Cycle = new TOD_CycleParameters();
}

public class TOD_Time : MonoBehaviour { }
