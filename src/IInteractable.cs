/// <summary>
/// Contract for things an interactor can use; both hover callbacks default to doing nothing.
/// </summary>
public interface IInteractable
{
    void Interact(IInteractor _interactor);

    public void OnHoveredTrue() { }
    public void OnHoveredFalse() { }
}
