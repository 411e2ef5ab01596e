/*
 * Moves a bullet object in a straight line at constant speed and destroys it when its lifetime
 * runs out or it enters a solid collider. Init must be called right after creation: until then
 * speed and lifetime are zero, so the first Update destroys the object.
 */
using System.Collections;
using UnityEngine;

public class BulletTrail : MonoBehaviour
{
    private Vector3 direction;
    private float speed;
    private float lifeTime;
    private float timer;

    private Vector3 spawnPosition;
    private int frameCount = 0;
    private Vector3 positionAtAwake;
    private Vector3 positionAtFirstUpdate;
    private bool firstUpdateDone = false;

    public void Awake()
    {
        positionAtAwake = transform.position;
    }

    public void Init(Vector3 origin, Vector3 dir, float spd, float lt)
    {
        // Normalizing makes spd units per second whatever the length of dir; a zero dir stays zero
        // and the bullet never moves.
        direction = dir.normalized;
        speed = spd;
        lifeTime = lt;
        spawnPosition = origin;


        transform.position = origin;

        // Clearing after the teleport keeps the trail from drawing a streak from the previous
        // position to origin.
        TrailRenderer trail = GetComponent<TrailRenderer>();
        if (trail != null)
            trail.Clear();
    }

    private void Update()
    {

        frameCount++;

        if (!firstUpdateDone)
        {
            firstUpdateDone = true;
            positionAtFirstUpdate = transform.position;
        }





        transform.position += direction * speed * Time.deltaTime;

        timer += Time.deltaTime;
        // Example: lt 2 at 60 frames per second ends the bullet after about 120 frames.
        if (timer >= lifeTime)
        {
            Destroy(gameObject);
        }
    }
    private IEnumerator ResetParent()
    {
        yield return new WaitForSeconds(0.001f);
        transform.parent = null;
    }

    private void OnTriggerEnter(Collider other)
    {
        // On ignore les zones, le player, et les autres triggers vides (WeaponHolder etc.)
        // On détruit uniquement sur des colliders solides et dangereux
        if (!other.CompareTag("Zone") && !other.CompareTag("Player") && !other.isTrigger)
        {
            Destroy(gameObject);
        }
    }
}
