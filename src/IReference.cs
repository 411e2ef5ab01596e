using UnityEngine;

/// <summary>
/// Is a value that can be referenced on the server && client side.
/// </summary>
public interface IReference
{
    /// <summary>
    /// Server and client must hold the same ID for a value to refer to the same thing on both
    /// sides.
    /// </summary>
    public int ID { get; }
    public void SetID(int _id);
}
