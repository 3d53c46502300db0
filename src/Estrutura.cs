using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A workstation with an inventory of its own; its collider is tagged "Descarregar_Carga".
/// </summary>
public class Estrutura : MonoBehaviour
{
    public string nomeEstrutura;
    public Transform transfInventario;
    public List<Recurso> listaRecursos;
}
