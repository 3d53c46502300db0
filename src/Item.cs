/*
 * Holds one item's data (name, models, prices, the broken, painted and polished flags, repair
 * percentage, required resource and tasks), which the inventory and the machines read and set.
 */
using UnityEngine;
using UnityEngine.UI;

public class Item : MonoBehaviour
{
    public string itemName;
    public GameObject prefab3dNormal;
    public GameObject prefab3dBroken;
    public bool isBroken;
    public bool isPainted;
    public bool isPolished;
    public int precoReparo;
    public int precoVenda;
    public int precoCompra;
    public string descricao;
    public float porcentagemReparo;

    public RecursosNecessariosUI recursosNecessarios;

    public Tarefas tarefas;

    // Start is called before the first frame update
    void Start() { }
}
