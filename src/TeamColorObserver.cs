using UnityEngine;

/// <summary>
/// Base of everything drawn in the local player's team colour. While enabled, it is registered
/// with TeamColorManager: colorTeam is set and OnColorUpdated called on registration and on every
/// colour change. Registration uses OnEnable and OnDisable, so subclasses keep their own Awake,
/// Start and OnDestroy.
/// </summary>
public abstract class TeamColorObserver : MonoBehaviour
{
    protected Color colorTeam;

    private void OnEnable()
    {
        TeamColorManager.Subscribe(this);
    }

    private void OnDisable()
    {
        TeamColorManager.Unsubscribe(this);
    }

    /// <summary>
    /// colorTeam is set before OnColorUpdated runs, so overrides may read either.
    /// </summary>
    internal void ReceiveColor(Color _color)
    {
        colorTeam = _color;
        OnColorUpdated(_color);
    }

    protected abstract void OnColorUpdated(Color newColor);
}
