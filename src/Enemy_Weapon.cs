/*
 * Fires a bullet from the shoot point along its forward direction, tagged with the shooter ID and
 * marked as an object bullet when configured. Nothing happens without a prefab or shoot point.
 */
using UnityEngine;

public class Enemy_Weapon : MonoBehaviour
{
    [SerializeField] private bool isObject;

    [SerializeField] private Transform shootPosition;
    [SerializeField] private GameObject bulletPrefab;

    public void Shoot(int _shooterID)
    {
        if (bulletPrefab != null && shootPosition != null)
        {
            GameObject t = Instantiate(bulletPrefab, shootPosition.position, shootPosition.rotation);

            if (isObject) {
                t.GetComponent<Enemy_Bullet>().isObject = true;
            }

            t.GetComponent<Enemy_Bullet>().Initialize(_shooterID, shootPosition.forward);
        }
    }
}
