using UnityEngine;

public enum TipoRecurso { Madeira, Ferro, Parafuso }

/// <summary>
/// A stack of one resource kind, held by a pickup, the player's inventory or a structure.
/// </summary>
public class Recurso : MonoBehaviour
{
    public TipoRecurso tipoRecurso;
    public int quantidade;
    public Sprite sprite;
    public SlotInventarioUI slotInventarioUI;
}
