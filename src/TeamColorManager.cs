using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Persistent singleton holding the local player's colour. Observers register from their
/// OnEnable, which may run before this Awake; they are kept in a static list and receive the colour
/// as soon as a manager exists.
/// </summary>
public class TeamColorManager : MonoBehaviour
{
    public static TeamColorManager instance;

    public Color playerColor = Color.white;

    private static readonly List<TeamColorObserver> observers = new List<TeamColorObserver>();

    /// <summary>
    /// A second copy destroys itself, so the colour picked in the menu or lobby is kept in game.
    /// </summary>
    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        NotifyObservers();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void ChangePlayerColor(Color _color)
    {
        playerColor = _color;
        NotifyObservers();
    }

    internal static void Subscribe(TeamColorObserver _observer)
    {
        if (!observers.Contains(_observer))
        {
            observers.Add(_observer);
        }
        if (instance != null)
        {
            _observer.ReceiveColor(instance.playerColor);
        }
    }

    internal static void Unsubscribe(TeamColorObserver _observer)
    {
        observers.Remove(_observer);
    }

    private void NotifyObservers()
    {
        // A copy, so an observer that disables itself while being notified does not break the loop.
        foreach (TeamColorObserver observer in observers.ToArray())
        {
            observer.ReceiveColor(playerColor);
        }
    }
}
