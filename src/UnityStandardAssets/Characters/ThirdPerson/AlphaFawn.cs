/*
 * Drives an animal around a fixed loop of waypoints with a NavMeshAgent, passing the agent's
 * desired velocity to a ThirdPersonCharacter and copying State into the Animator every frame. Each
 * Update calls Patrol, which heads for the current waypoint until within 4 units, then advances
 * the index, wrapping to 0, and starts Idle. Idle sets State to 0 and halts the agent for 7
 * seconds, then sets State back to 1 and resumes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;

namespace UnityStandardAssets.Characters.ThirdPerson
{
    [RequireComponent(typeof (UnityEngine.AI.NavMeshAgent))]
    [RequireComponent(typeof (ThirdPersonCharacter))]
    public class AlphaFawn : MonoBehaviour
    {
        public UnityEngine.AI.NavMeshAgent agent { get; private set; }
        public ThirdPersonCharacter character { get; private set; }

        private Animator alphaAnim;
        public int State = 1;

        public GameObject[] waypoints;
        private int waypointInd;

        private bool isPatrolling = true;

        public AudioClip[] AnimalSteps;
        private AudioSource audio;

        // Use this for initialization
        void Start() {
            alphaAnim = GetComponent<Animator> ();
            agent = GetComponentInChildren<UnityEngine.AI.NavMeshAgent>();
            character = GetComponent<ThirdPersonCharacter>();

            // The agent plans the path and moves the position but does not rotate the object, so
            // turning is left to the character driven through Move.
            agent.updateRotation = false;
            agent.updatePosition = true;

            audio = GetComponent<AudioSource>();
        }

        // Forces animal rest
        IEnumerator Idle(int seconds) {
            State = 0;
            isPatrolling = false;
            agent.velocity = Vector3.zero;
            agent.Stop ();

            yield return new WaitForSeconds (seconds);

            State = 1;
            isPatrolling = true;
            agent.Resume ();
        }

        void PlayFawnSteps() {
            // Integer Random.Range excludes its upper bound, so any index from 0 to Length-1 can
            // be picked.
            audio.clip = AnimalSteps [Random.Range (0, AnimalSteps.Length)];
            audio.pitch = 1.3f;
            audio.Play ();
        }

        // Paths the animal towards each waypoint and waits once it reaches them
        void Patrol() {
            if (Vector3.Distance (this.transform.position, waypoints [waypointInd].transform.position) > 4) {
                agent.SetDestination (waypoints [waypointInd].transform.position);
                character.Move (agent.desiredVelocity, false, false);
            } else if (Vector3.Distance (this.transform.position, waypoints [waypointInd].transform.position) <= 4) {
                // The index advances before the wrap check, so with 3 waypoints index 2 becomes 3
                // and then resets to 0.
                waypointInd++;
                StartCoroutine (Idle (7));
                if (waypointInd >= waypoints.Length) {
                    waypointInd = 0;
                }
            } else {
               character.Move (Vector3.zero, false, false);
            }
        }

        void Update() {
            alphaAnim.SetInteger ("State", State);
            Patrol ();
        }
    }
}
