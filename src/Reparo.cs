/*
 * Holds the repair task's two flags and the requirement list that Cena.Requisito fills.
 */
using System.Collections.Generic;
using UnityEngine;

public class Reparo : MonoBehaviour
{
    public bool reparado;
    public bool pronto_p_reparar;
    public List<RecursosNecessariosUI> listaRecursosNecessarios;
}
