using UnityEngine;

/// <summary>
/// One material requirement: how much of which resource kind.
/// </summary>
public class RecursosNecessariosUI : MonoBehaviour
{
    public TipoRecurso tipoRecurso;
    public int quantidade;
}
