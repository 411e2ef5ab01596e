/*
 * Shows "X n" for the stock of the selected explosive and hides the text at zero. It draws on
 * Start, then redraws on selection changes and on stock changes of the selected type. OnDestroy
 * drops the subscriptions.
 */
using UnityEngine;
using TMPro;

public class ExplosiveQuantity_HUD : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI quantityText;

    private void Start()
    {
        RefreshText();

        if (ExplosiveInventory.Instance != null)
        {
            ExplosiveInventory.Instance.OnStockChanged += OnStockChanged;
            ExplosiveInventory.Instance.OnSelectionChanged += OnSelectionChanged;
        }
    }

    private void OnDestroy()
    {
        if (ExplosiveInventory.Instance != null)
        {
            ExplosiveInventory.Instance.OnStockChanged -= OnStockChanged;
            ExplosiveInventory.Instance.OnSelectionChanged -= OnSelectionChanged;
        }
    }

    private void OnStockChanged(ThrowableType type, int newQuantity)
    {
        // A stock change for a type that is not selected leaves the text as it is.
        if (type == ExplosiveInventory.Instance.SelectedType)
            RefreshText();
    }

    private void OnSelectionChanged(ThrowableType selected) => RefreshText();

    private void RefreshText()
    {
        if (quantityText == null || ExplosiveInventory.Instance == null) return;

        int qty = ExplosiveInventory.Instance.GetQuantity(
            ExplosiveInventory.Instance.SelectedType
        );

        // For example, 2 bombs selected gives "X 2", and at 0 the text is hidden.
        quantityText.gameObject.SetActive(qty > 0);
        quantityText.text = "X " + qty;
    }
}
