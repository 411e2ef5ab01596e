/*
 * Switches a character between animated mode and ragdoll physics. In animated mode the child
 * rigidbodies are kinematic, the box colliders are triggers and the Animator runs. Ragdoll turns
 * all three off, pushes the main body and raises OnRagdollTriggered.
 */
using System;
using UnityEngine;

public class RagdollHandler : MonoBehaviour
{
    [SerializeField] private Animator playerAnimator;
    [SerializeField] private Rigidbody mainRb;
    Rigidbody[] rg_rigidbodies;
    BoxCollider[] rg_boxColliders;

    public bool isEnabled;

    public event Action OnRagdollTriggered;
    void Start()
    {
        SetState(true);
    }

    /// <summary>
    /// True gives animated mode and false gives physics; the component lists are gathered again on
    /// every call, so children added later are included.
    /// </summary>
    private void SetState(bool _state)
    {
        rg_rigidbodies = GetComponentsInChildren<Rigidbody>();
        foreach(Rigidbody rb in rg_rigidbodies)
        {
            rb.isKinematic = _state;
        }
        rg_boxColliders = GetComponentsInChildren<BoxCollider>();
        foreach (BoxCollider collider in rg_boxColliders)
        {
            collider.isTrigger = _state;
        }

        playerAnimator.enabled = _state;
    }

    public void Ragdoll(Vector3 _dir, float _force)
    {
        // Physics is turned on before the push, because an impulse has no effect on a kinematic
        // body.
        SetState(false);
        mainRb.AddForce(_dir * _force, ForceMode.Impulse);
        OnRagdollTriggered?.Invoke();
    }

    void Update()
    {
        if(isEnabled == true)
        {
            // While the flag stays true this runs every frame, so the impulse and the event repeat
            // each frame.
            Ragdoll(Vector3.forward, 1f);
        }
    }
}
