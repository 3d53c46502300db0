using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One inventory slot in the player's or the structure's panel.
/// </summary>
public class SlotInventarioUI : MonoBehaviour
{
    public TextMeshProUGUI textQtd;
    public Image image;
    public Recurso recurso;
    public Inventario inventario;
    public bool btnUIEstrutura;

    /// <summary>
    /// The slot button's OnClick: selects this slot by its sibling index on its own side and clears
    /// the other side's, so T moves the slot clicked last.
    /// </summary>
    public void SelecionarSlot()
    {
        if (btnUIEstrutura)
        {
            inventario.slotSelecionadoEstrutura = transform.GetSiblingIndex();
            inventario.slotSelecionado = null;
        }
        else
        {
            inventario.slotSelecionado = transform.GetSiblingIndex();
            inventario.slotSelecionadoEstrutura = null;
        }
    }
}
