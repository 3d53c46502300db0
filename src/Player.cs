using UnityEngine;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Set in Start, as Inventario.inventario is.
    /// </summary>
    public static Player player;
    public Transform ponto1RayCast;

    void Start()
    {
        player = this;
    }
}
