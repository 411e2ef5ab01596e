/*
 * Clones a template object at this object's position every spawnTime seconds.
 */
using UnityEngine;

public class EntitiesSpawner : MonoBehaviour
{
    [SerializeField] GameObject original;
    [SerializeField] float spawnTime;
    float timer = 0f;

    private void Update()
    {
        timer += Time.deltaTime;
        if(timer >= spawnTime)
        { 
            GameObject entity = Instantiate(original, transform.position, Quaternion.identity);
            // Activation lets an inactive template produce active clones.
            entity.SetActive(true);
            // The timer goes back to zero, so any overshoot past spawnTime is dropped.
            timer = 0f;
        }
    }
}
