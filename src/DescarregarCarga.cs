using UnityEngine;

/// <summary>
/// Holds the Item being worked on at the structure, and the spot where it is shown.
/// </summary>
public class DescarregarCarga : MonoBehaviour
{
    public Item item;
    public Transform itemPrefab3D;
}
