/*
 * Marks a minimap cell visited when an object on layer 7 enters this trigger, reading the cell
 * coordinates from this GameObject's name.
 */
using System.Linq;
using UnityEngine;

public class Visit_Manager : MonoBehaviour
{
    private Minimap_Manager minimap_Manager;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == 7)
        {
            // The Minimap_Manager comes from the first layer-7 object to enter and is cached after
            // that.
            if (minimap_Manager == null) { minimap_Manager = other.gameObject.GetComponent<Minimap_Manager>(); }
            // Takes the text after the last underscore and strips brackets and spaces. A name
            // ending "_(3, 4)" yields "3" and "4".
            string[] nbr = gameObject.name.Split('_').Last().Replace("(", "").Replace(")", "").Replace(" ", "").Split(',');
            Vector2Int mapPos = new Vector2Int();
            mapPos.x = int.Parse(nbr[0]);
            mapPos.y = int.Parse(nbr[1]);
            minimap_Manager.VisitCell(mapPos);
        }
    }

}
