using UnityEngine;

/// <summary>
/// The item's tasks: repair, polish and paint.
/// </summary>
public class Tarefas : MonoBehaviour
{
    public Reparo tarefaReparo;
    public Tarefa tarefaPolimento;
    public Tarefa tarefaPintura;
}
