/*
 * Moves an animal between waypoints in random order with a NavMeshAgent and ThirdPersonCharacter,
 * copying State into the Animator's State integer every frame. On each new leg, Patrol picks State
 * 1 or 2 once, guarded by isPatrolling. Within 2 units of the waypoint, it starts Idle with a 2 to
 * 9 second pause and jumps to a random other waypoint. Idle sets State to 0, -1 or -2, stops the
 * agent and waits (4 to 19 seconds for -2). It then sets isPatrolling again so the next leg
 * rerolls State. PlaySteps ties footstep pitch and agent speed to State 1 or 2.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;

namespace UnityStandardAssets.Characters.ThirdPerson
{
    [RequireComponent(typeof (UnityEngine.AI.NavMeshAgent))]
    [RequireComponent(typeof (ThirdPersonCharacter))]
    public class AlphaScript : MonoBehaviour
    {
        public UnityEngine.AI.NavMeshAgent agent { get; private set; }
        public ThirdPersonCharacter character { get; private set; }
        public int State;

        private Animator alphaAnim;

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

            agent.updateRotation = false;
            agent.updatePosition = true;

            audio = GetComponent<AudioSource>();
        }

        // Forces pauses and alternate states
        IEnumerator Idle(int seconds) {
            // Random.Range(0, 3) yields 0, 1 or 2, so State becomes 0, -1 or -2. These values
            // match neither branch in PlaySteps, so pitch and speed keep their last settings.
            State = Random.Range(0, 3)*-1;
            isPatrolling = false;
            agent.velocity = Vector3.zero;
            agent.Stop ();

            if (State == -2) {
                int sitTime = Random.Range (4, 20);
                yield return new WaitForSeconds (sitTime);
            } else {
                yield return new WaitForSeconds (seconds);
            }

            isPatrolling = true;
            agent.Resume ();
        }

        // Plays animal steps
        void PlaySteps() {
            audio.clip = AnimalSteps [Random.Range (0, AnimalSteps.Length)];
            // State 2 gives slower, lower steps (speed 0.75, pitch 0.3) than State 1 (speed 1.3,
            // pitch 0.6).
            if (State == 2) {
                audio.pitch = 0.3f;
                agent.speed = 0.75f;
            } else if (State == 1) {
                audio.pitch = 0.6f;
                agent.speed = 1.3f;
            }
            audio.Play ();
        }

        // Paths the animal towards each waypoint, pauses and repeats once it reaches them
        void Patrol() {
            if (Vector3.Distance (this.transform.position, waypoints [waypointInd].transform.position) > 2) {
                if (isPatrolling) {
                    // The upper bound 3 is excluded, so State is 1 or 2. Clearing isPatrolling
                    // just below keeps this roll for the whole leg until Idle sets it true again.
                    State = Random.Range (1, 3);
                }
                isPatrolling = false;
                agent.SetDestination (waypoints [waypointInd].transform.position);
                character.Move (agent.desiredVelocity, false, false);
            } else if (Vector3.Distance (this.transform.position, waypoints [waypointInd].transform.position) <= 2) {
                // This gives 2 to 9 seconds, which Idle ignores when it rolls State -2.
                int pauseTime = Random.Range(2, 10);
                StartCoroutine(Idle(pauseTime));
                // Any other waypoint may be chosen next, so the pause starts only once.
                waypointInd = (waypointInd + Random.Range(1, waypoints.Length)) % waypoints.Length;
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
