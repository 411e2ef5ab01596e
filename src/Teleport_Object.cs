/*
 * Moves a chosen Transform, either onto another Transform's position or onto a world point. The
 * rotation is kept unless the caller asks to copy the target's rotation. The overloads use the
 * serialized objectToTeleport, targetTransform and targetWorldCoordinate fields, or replace any of
 * them with arguments.
 */
using UnityEngine;

public class Teleport_Object : MonoBehaviour
{
    [SerializeField] Transform objectToTeleport;
    [SerializeField] Transform targetTransform;
    [SerializeField] Vector3 targetWorldCoordinate;

    public void TeleportToTransform(bool sameRotationAsTarget = false)
    { 
        objectToTeleport.position = targetTransform.position;
        // When the flag is false the rotation is assigned to itself, which leaves it unchanged.
        objectToTeleport.rotation = sameRotationAsTarget? targetTransform.rotation : objectToTeleport.rotation;
    }

    /// <summary>
    /// The two-Transform overload below is picked because the second argument is a Transform.
    /// </summary>
    public void TeleportToTransform(Transform transform, bool sameRotationAsTarget = false, bool useTransformParameterAsObjectToTeleport = true)
    {
        // The argument is the object to move to the serialized target, or else the target of the
        // serialized object.
        if (useTransformParameterAsObjectToTeleport)
            TeleportToTransform(transform, targetTransform, sameRotationAsTarget);
        else
            TeleportToTransform(objectToTeleport, transform, sameRotationAsTarget);
    }

    /// <summary>
    /// The parameters hide the serialized fields of the same names, so only the arguments are used.
    /// </summary>
    public void TeleportToTransform(Transform objectToTeleport, Transform targetTransform, bool sameRotationAsTarget = false)
    {
        objectToTeleport.position = targetTransform.position;
        objectToTeleport.rotation = sameRotationAsTarget ? targetTransform.rotation : objectToTeleport.rotation;
    }

    public void TeleportToWorldCoordinate()
    {
        objectToTeleport.position = targetWorldCoordinate;
    }

    /// <summary>
    /// The parameter hides the serialized coordinate; the rotation is not changed.
    /// </summary>
    public void TeleportToWorldCoordinate(Vector3 targetWorldCoordinate)
    {
        objectToTeleport.position = targetWorldCoordinate;
    }
}
