using UnityEngine;

public class MaquinaPolir : MonoBehaviour
{
    public Transform boinaGiratoria;
    public bool ligar;
    public int speedRotate;
    private Animator animator;
    public float timeToEnd;
    private float timer;
    private Estrutura estrutura;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
        estrutura = transform.parent.parent.GetComponent<Estrutura>();
    }

    // Update is called once per frame
    void Update()
    {
        if (ligar)
        {
            // Adds speedRotate degrees of y per frame, so spin speed depends on frame rate.
            boinaGiratoria.localEulerAngles += new Vector3(0, speedRotate, 0);

            timer += Time.deltaTime;

            // Reset before PolirObjeto so one run finishes exactly once.
            if (timer >= timeToEnd)
            {
                timer = 0;
                ligar = false;
                PolirObjeto();
            }
        }

        Animacao();
    }

    private void PolirObjeto()
    {
        // material is this renderer's own copy, so other items using the same asset are untouched.
        estrutura.GetComponent<DescarregarCarga>().item.GetComponent<MeshRenderer>().material.SetFloat("_Smoothness", 0.8f);
        estrutura.GetComponent<DescarregarCarga>().item.isPolished = true;
        estrutura.GetComponent<DescarregarCarga>().item.tarefas.tarefaPolimento.concluido = true;
        Inventario.inventario.UIMostraTarefas();
    }
    private void Animacao()
    {
        animator.SetBool("to polish", ligar);
    }
}
