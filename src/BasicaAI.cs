using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Sends the NavMesh agent once toward waypoint at patrolSpeed.
/// </summary>
public class BasicaAI : MonoBehaviour {
	
	NavMeshAgent agent;
	public GameObject waypoint;
	public float patrolSpeed = 0.5f;
	// Use this for initialization
	void Start () {
		// Grabs nav agent from gameObject
		agent = GetComponent<NavMeshAgent>();
		// Needs a NavMeshAgent on this object and waypoint assigned.
		agent.speed = patrolSpeed;
		// Initial pathfinding
		agent.SetDestination (waypoint.transform.position);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
