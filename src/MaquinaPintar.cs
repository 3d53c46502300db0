/*
 * A painting machine inside a structure. While isPainted is set, it spins the plate holding the
 * item and counts time. After tempoPintura seconds it colors the item, marks the painting task
 * done and refreshes the inventory task list, then resets itself half a second later. The
 * Animator's to paint flag mirrors isPainted every frame.
 */
using System.Collections;
using UnityEngine;

public class MaquinaPintar : MonoBehaviour
{
    public Estrutura estrutura;
    public bool isPainted;
    public int tempoPintura;
    public Transform slotPrato;

    private float timer;
    /// <summary>
    /// Makes sure the reset coroutine starts only once per painting run.
    /// </summary>
    private bool finalizando;
    private Animator animator;
    void Start()
    {
        animator = GetComponent<Animator>();
        // Relies on a fixed hierarchy: the Estrutura is two parents up and the plate is at child
        // 4/0/0. The plate is then handed to DescarregarCarga as itemPrefab3D.
        estrutura = transform.parent.parent.GetComponent<Estrutura>();
        slotPrato = transform.GetChild(4).GetChild(0).GetChild(0);
        estrutura.GetComponent<DescarregarCarga>().itemPrefab3D = slotPrato;
    }

    void Update()
    {
        if (isPainted)
        {
            timer += Time.deltaTime;
            // Turns the plate 1 degree of z per frame, so the spin speed depends on the frame
            // rate.
            slotPrato.localEulerAngles += new Vector3(0, 0, 1);
            // Stays true until the coroutine clears isPainted 0.5 s later, so this block runs every
            // frame in that window; only its first frame starts the coroutine.
            if (timer >= tempoPintura)
            {
                slotPrato.localEulerAngles = Vector3.Lerp(slotPrato.localEulerAngles, Vector3.zero, 0.1f);
                PintarObjeto();
                estrutura.GetComponent<DescarregarCarga>().item.tarefas.tarefaPintura.concluido = true;
                Inventario.inventario.UIMostraTarefas();

                if (!finalizando) { finalizando = true; StartCoroutine(timeFinalizar()); }
            }
        }
        Animacao();
    }

    private void Animacao()
    {
        animator.SetBool("to paint", isPainted);
    }

    IEnumerator timeFinalizar()
    {
        yield return new WaitForSeconds(0.5f);
        timer = 0;
        isPainted = false;
        finalizando = false;
    }


    private void PintarObjeto()
    {
        // material is this renderer's own copy, so other items using the same asset are untouched.
        estrutura.GetComponent<DescarregarCarga>().item.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", new Color(0.2135991f, 0.547955f, 0.6037736f, 1));
        estrutura.GetComponent<DescarregarCarga>().item.isPainted = true;
    }
    private void AlterarTextura()
    {
        estrutura.GetComponent<DescarregarCarga>().item.GetComponent<MeshRenderer>().material.SetTexture("_BaseMap", GameController.gameController.spriteTeste.texture);
        estrutura.GetComponent<DescarregarCarga>().item.isPainted = true;
    }
}
