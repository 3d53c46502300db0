/*
 * A task with one flag, concluido; Cena gives the item one each for polishing and painting.
 */
using UnityEngine;

public class Tarefa : MonoBehaviour
{
    public bool concluido;
}
