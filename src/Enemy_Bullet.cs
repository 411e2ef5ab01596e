/*
 * Moves a bullet in a straight line each frame and ignores triggers during a short start window. A
 * hit on a Player-tagged collider either damages that player's Player_Health or, for object
 * bullets, only plays sounds. The bullet is destroyed on any player hit or on touching any
 * non-trigger collider.
 */
using UnityEngine;

public class Enemy_Bullet : MonoBehaviour
{
    private Vector3 direction;
    private int shooterID;

    [SerializeField] private float speed = 5f;
    [SerializeField] private float damage = 10f;

    /// <summary>
    /// Triggers entered within the first 0.01 s after spawning are ignored.
    /// </summary>
    private float timerNoColision = 0.01f;
    public bool isObject;

    public void Initialize(int _shooterID, Vector3 _dir)
    {
        direction = _dir;
        shooterID = _shooterID;
    }

    void Update()
    {
        if (timerNoColision > 0)
        {
            timerNoColision -= Time.deltaTime;
        }

        transform.position += direction * speed * Time.deltaTime;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (timerNoColision > 0)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            // Health is searched among the children of the hit collider's parent.
            Player_Health health = other.transform.parent.GetComponentInChildren<Player_Health>();

            if (health != null)
            {
                if (!isObject)
                {
                    health?.TakeDamage(damage, direction, shooterID, true, false, false);
                }
                else {
                    if (AudioManager.instance != null)
                    {
                        AudioManager.instance.PlaySound("Hurt", gameObject, true);
                    }
                    // Object bullets never subtract health. The Die sound plays only when this hit
                    // would bring health to zero or below.
                    if (health.GetHealth() - damage <= 0) {

                        if (AudioManager.instance != null)
                        {
                            AudioManager.instance.PlaySound("Die", gameObject, true);
                        }
                    }
                }
            }

            Destroy(gameObject);
        }

        if (!other.isTrigger)
        {
            Destroy(gameObject);
        }
    }
}
