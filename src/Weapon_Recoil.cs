/*
 * Applies a positional recoil kick on each Fire call and lets it decay back toward the rest
 * position every frame.
 */
using UnityEngine;

public class Weapon_Recoil : MonoBehaviour
{
    [SerializeField] private Vector3 recoilKick = new Vector3(0f, 0f, -0.15f);
    [SerializeField] private float recoilReturn = 20f;

    private Vector3 currentOffset;
    private Vector3 initialLocalPos;

    private void Awake()
    {
        // The rest position is captured in Awake, so every offset is relative to the starting
        // local position.
        initialLocalPos = transform.localPosition;
    }

    private void Update()
    {
        // Lerp with recoilReturn 20 removes about a third of the offset per frame at 60 fps.
        currentOffset = Vector3.Lerp(currentOffset, Vector3.zero, Time.deltaTime * recoilReturn);

        transform.localPosition = initialLocalPos + currentOffset;
    }

    public void Fire()
    {
        // Kicks add up. Two shots in the same frame push z back by 0.3 before any decay.
        currentOffset += recoilKick;
    }

    public Vector3 GetRecoilKick()
    {
        return recoilKick;
    }
}
