/*
 * NavMesh enemy that chases the player while it can see them and roams otherwise. Each frame,
 * PlayerDetection sets playerInRange from a distance test, a view-cone test and a line-of-sight
 * test. While that is true the agent heads for the player; otherwise a countdown picks a new
 * reachable random point every 3 to 6 seconds. The Animator's IsMoving bool follows these states,
 * and gizmos draw the detection sphere and cone.
 */
using UnityEngine;
using UnityEngine.AI;

public class Tag_Player_Behaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject player;
    [SerializeField]
    private float roamingRange = 10f;
    [SerializeField]
    private float detectionRange = 10f;
    [SerializeField]
    private float detectionAngle = 40f;


    private NavMeshAgent agent;
    private Animator animator;

    private bool playerInRange;
    /// <summary>
    /// Starts at 0, so the first frame without the player in sight picks a roam target at once.
    /// </summary>
    private float timer;

    private void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        PlayerDetection();
        if (playerInRange)
        {
            // The destination is reset every frame while the player is seen, so the path follows
            // their movement.
            agent.SetDestination(player.transform.position);
            animator.SetBool("IsMoving", true);
        }
        else
        {
            // If enemy is not following player
            timer -= Time.deltaTime;
            // A new roam target is picked when the timer runs out, even if the last one was not
            // reached.
            if (timer < 0)
            {
                agent.SetDestination(GetRandomTarget());
                timer = Random.Range(3f, 6f);
                animator.SetBool("IsMoving", true);
            }
            else
            {
                // Enemy reach roaming target
                if (agent.remainingDistance <= agent.stoppingDistance)
                {
                    animator.SetBool("IsMoving", false);
                }
            }
        }
    }

    private void PlayerDetection()
    {
        // Reset on every call, so failing any one of the three tests ends the chase on that same
        // frame.
        playerInRange = false;
        if (Vector3.Distance(transform.position, player.transform.position) < detectionRange)
        {
            Vector3 dirToPlayer = (player.transform.position - transform.position).normalized;

            // detectionAngle is a half-angle: 40 gives an 80° cone around forward.
            if (Vector3.Angle(transform.forward, dirToPlayer) < detectionAngle)
            {
                // The ray has no length limit or layer mask, so the first thing hit must resolve
                // to the player's own transform; anything in between blocks sight.
                if (Physics.Raycast(transform.position, dirToPlayer, out RaycastHit hit))
                {
                    Debug.DrawLine(transform.position, hit.point, Color.red);

                    if (hit.transform == player.transform)
                    {
                        playerInRange = true;
                    }
                }
            }
        }
    }

    private Vector3 GetRandomTarget()
    {
        // The pre-decrement gives 9 tries, not 10: i runs from 9 down to 1.
        int i = 10;
        while (--i > 0)
        {
            Vector2 randomPos = Random.insideUnitCircle * roamingRange;
            // Samples within 1 unit of a random point up to roamingRange away on the XZ plane, at
            // the enemy's own height.
            if (NavMesh.SamplePosition(new Vector3(transform.position.x + randomPos.x, transform.position.y, transform.position.z + randomPos.y), out NavMeshHit hit, 1f, NavMesh.AllAreas))
            {
                return hit.position;
            }
        }

        // If every try misses the NavMesh, the current position is returned, so the enemy stays
        // put until the timer runs out again.
        return transform.position;
    }

    private void OnDrawGizmos()
    {
        if (playerInRange)
        {
            Gizmos.color = new Color(1, 0, 0, 0.2f);
        }
        else
        {
            Gizmos.color = new Color(0, 0, 1, 0.2f);
        }

        Gizmos.DrawSphere(transform.position, detectionRange);

        // Rotates forward by ±detectionAngle around Y, so the cone edges are drawn in the
        // horizontal plane only, while the real test uses Vector3.Angle in 3D.
        Vector3 leftBound = Quaternion.Euler(0, -detectionAngle, 0) * transform.forward;
        Vector3 rightBound = Quaternion.Euler(0, detectionAngle, 0) * transform.forward;

        Gizmos.DrawLine(transform.position, transform.position + leftBound * detectionRange);
        Gizmos.DrawLine(transform.position, transform.position + rightBound * detectionRange);
    }
}
