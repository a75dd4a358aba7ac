// Stand-in for the Standard Assets character controllers: the first-person controller the scripts switch, and the third-person mover.
using UnityEngine;

namespace UnityStandardAssets.Characters.FirstPerson
{
    public class RigidbodyFirstPersonController : MonoBehaviour { }
}

namespace UnityStandardAssets.Characters.ThirdPerson
{
    public class ThirdPersonCharacter : MonoBehaviour
    {
        public Vector3 lastMove;
        public void Move(Vector3 move, bool crouch, bool jump) => lastMove = move;
    }
}
