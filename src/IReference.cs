using UnityEngine;

/// <summary>
/// Is a value that can be referenced on the server && client side.
/// </summary>
public interface IReference
{
    /// <summary>
    /// ID of a value that has not been given one yet.
    /// </summary>
    public const int DefaultID = -1;

    /// <summary>
    /// Server and client must hold the same ID for a value to refer to the same thing on both
    /// sides.
    /// </summary>
    public int ID { get; }
    public void SetID(int _id);
}
