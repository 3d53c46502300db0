using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Inventario : MonoBehaviour
{
    /// <summary>
    /// Set to this component in Start, so it is null until Start has run; the painting machine
    /// calls UIMostraTarefas through it.
    /// </summary>
    public static Inventario inventario;

    [Header("Inventario do player")]
    public GameObject UIInventario;
    public Transform transfInventario;
    public Transform contentTransform;
    public bool abrirInventarioPlayer;
    /// <summary>
    /// Child index into contentTransform of the chosen player slot, or null when none is chosen;
    /// TransfereRecursosBotaoT reads it and clears it after moving a player stack.
    /// </summary>
    public int? slotSelecionado = null;
    /// <summary>
    /// The player's stacks; AdicionarItemInventario merges into a stack of the same tipoRecurso
    /// before appending, which keeps one stack per type.
    /// </summary>
    [SerializeField] private List<Recurso> listaRecursos;

    [Header("Inventario da estrutura")]
    public TextMeshProUGUI TextNomeEstrutura;
    public GameObject UIInventarioEstrutura;
    public Transform contentEstrutura;
    /// <summary>
    /// The structure hit by this frame's raycast, or null; the F and T handlers skip while it is
    /// null, and the task texts are cleared instead of built.
    /// </summary>
    public Estrutura estrutura;
    public bool abrirInventarioEstrutura;
    /// <summary>
    /// Child index into contentEstrutura of the chosen structure slot; while it is set during a
    /// structure-to-player move that creates a new player stack, AdicionarItemInventario also drops
    /// the old structure slot.
    /// </summary>
    public int? slotSelecionadoEstrutura = null;

    [Header("UI text recursos necessarios")]
    public GameObject CanvasRecursosNecessarios;
    public Transform contentRecursosNecessarios;
    public TextMeshProUGUI textRecursosNecessarios;
    public TextMeshProUGUI textNomeItemAReparar;

    [Header("UI Barra progresso reparo")]
    [SerializeField] private RectTransform canvasBarraProgressoIF;
    [SerializeField] private RectTransform canvasBarraProgressoIA;
    /// <summary>
    /// Target the repair bar follows; it stays null until BarraProgressoReparo is first called, and
    /// ConfigBarraProgressoReparo returns early until then.
    /// </summary>
    private Transform posBarraProgresso;
    /// <summary>
    /// Fill shared by both bars' images; Image.fillAmount clamps it to the 0–1 range.
    /// </summary>
    private float valueBarraProgressoReparo;
    /// <summary>
    /// Seconds since the last BarraProgressoReparo call; the floating bar hides once this reaches
    /// 1.
    /// </summary>
    private float timerUpdatingBarraProgresso;

    private void Start()
    {
        inventario = this;
    }

    /// <summary>
    /// The raycast runs before the F and T handlers, so they act on the structure faced this frame;
    /// once the player turns away, estrutura is null and both handlers do nothing.
    /// </summary>
    void Update()
    {
        AbrirFecharUIInventarioPlayer();
        DetectarEstruturaAFrente();
        AbrirInventarioEstrutura();
        TransfereRecursosBotaoT();
        ConfigBarraProgressoReparo();
    }

    private void AbrirFecharUIInventarioPlayer()
    {
        if (Input.GetKeyDown(KeyCode.I))
        {
            if (abrirInventarioPlayer) { abrirInventarioPlayer = false; }
            else { abrirInventarioPlayer = true; }
            UIInventario.SetActive(abrirInventarioPlayer);
        }
    }

    /// <summary>
    /// Casts 1 unit forward from the player's ponto1RayCast. Only a collider tagged
    /// Descarregar_Carga counts as a structure; any other hit, or no hit, clears estrutura and
    /// hides the structure panel but leaves its slots in place.
    /// </summary>
    private void DetectarEstruturaAFrente()
    {
        RaycastHit hit;
        if (Physics.Raycast(Player.player.ponto1RayCast.position, Player.player.ponto1RayCast.forward, out hit, 1f))
        {
            if (hit.collider.CompareTag("Descarregar_Carga"))
            {
                estrutura = hit.collider.GetComponent<Estrutura>();
                // The prompt is sent on every frame in which the player faces the structure with
                // its panel closed.
                if (!abrirInventarioEstrutura) GameController.gameController.EnviarMensagemRegraEstrutura("Aperte F para o inventario da estrutura");
            }
            else
            {
                estrutura = null;
                abrirInventarioEstrutura = false;
                UIInventarioEstrutura.SetActive(abrirInventarioEstrutura);
            }
        }
        else
        {
            estrutura = null;
            abrirInventarioEstrutura = false;
            UIInventarioEstrutura.SetActive(abrirInventarioEstrutura);
        }
    }

    /// <summary>
    /// Adds Recurso to the player's stacks. If a stack of the same tipoRecurso exists, its
    /// quantidade grows by Recurso.quantidade; otherwise Recurso itself becomes a new stack with a
    /// new slot under contentTransform. Example: the player holds 3 of a type and a structure stack
    /// of 2 moves over, so the player now shows 5 and the structure's slot and object are
    /// destroyed.
    /// </summary>
    public void AdicionarItemInventario(Recurso Recurso, bool boolEstrutura)
    {
        bool armazenarRecurso = false;
        foreach (Recurso i in listaRecursos)
        {
            if (i.tipoRecurso == Recurso.tipoRecurso)
            {
                i.quantidade += Recurso.quantidade;
                i.slotInventarioUI.textQtd.text = i.quantidade.ToString();

                // The loop ends once this stack is handled, so removing it from listaRecursos
                // does not disturb the enumeration.
                if (i.quantidade == 0)
                {
                    Destroy(i.slotInventarioUI.gameObject);
                    Destroy(i.gameObject);
                    listaRecursos.Remove(i);
                    slotSelecionado = null;
                }

                // Only a structure-side Recurso is destroyed on merge, and this needs estrutura to
                // be set; when boolEstrutura is false, the incoming object is left as it is.
                if (boolEstrutura)
                {
                    Destroy(Recurso.slotInventarioUI.gameObject);
                    Destroy(Recurso.gameObject);
                    estrutura.listaRecursos.Remove(Recurso);
                    slotSelecionadoEstrutura = null;
                }
                armazenarRecurso = true;
                break;
            }
        }
        if (armazenarRecurso) UIMostraTarefas();
        else
        {
            // A structure stack moving over whole: its old slot is destroyed and its list entry
            // removed, but the Recurso object is kept and reparented below to become the player's
            // stack.
            if (estrutura != null && slotSelecionadoEstrutura != null)
            {
                Destroy(Recurso.slotInventarioUI.gameObject);
                estrutura.listaRecursos.Remove(Recurso);
            }
            // The slot and the stack are linked both ways (Recurso.slotInventarioUI and
            // slot.recurso), so later code can reach either one from the other.
            GameObject slotUIs = Instantiate(GameController.gameController.slotInventarioUIPrefab, contentTransform);
            Recurso.slotInventarioUI = slotUIs.GetComponent<SlotInventarioUI>();
            slotUIs.GetComponent<SlotInventarioUI>().recurso = Recurso;
            slotUIs.GetComponent<SlotInventarioUI>().textQtd.text = Recurso.quantidade.ToString();
            slotUIs.GetComponent<SlotInventarioUI>().image.sprite = Recurso.sprite;
            slotUIs.GetComponent<SlotInventarioUI>().inventario = transform.GetComponent<Inventario>();
            Recurso.transform.SetParent(transfInventario);
            listaRecursos.Add(Recurso);
            // Both selections are cleared so that a stale child index cannot point at a different
            // slot after this change.
            slotSelecionadoEstrutura = null;
            slotSelecionado = null;
            UIMostraTarefas();
        }
    }

    /// <summary>
    /// Moves a player stack into the facing structure, so estrutura must be set. It merges into a
    /// structure stack of the same tipoRecurso and destroys the player's copy, or else moves the
    /// existing slot object under contentEstrutura and hands the Recurso to the structure's list.
    /// </summary>
    private void AdicionarRecursoInventarioEstrutura(Recurso Recurso)
    {
        bool armazenarRecurso = false;
        foreach (Recurso j in estrutura.listaRecursos)
        {
            if (j.tipoRecurso == Recurso.tipoRecurso)
            {
                j.quantidade += Recurso.quantidade;
                j.slotInventarioUI.textQtd.text = j.quantidade.ToString();

                // A stack at zero loses its UI slot and list entry; as on the player side, the
                // loop ends once this stack is handled.
                if (j.quantidade == 0)
                {
                    Destroy(j.slotInventarioUI.gameObject);
                    estrutura.listaRecursos.Remove(j);
                }
                // The player's Recurso is removed and destroyed whether or not the merged stack
                // reached zero.
                listaRecursos.Remove(Recurso);
                Destroy(Recurso.slotInventarioUI.gameObject);
                Destroy(Recurso.gameObject);
                armazenarRecurso = true;
                break;
            }
        }
        if (armazenarRecurso) UIMostraTarefas();
        else
        {
            // The slot is reparented rather than recreated, so its sprite and quantity text carry
            // over; btnUIEstrutura marks it as a structure-side slot.
            SlotInventarioUI slot = Recurso.slotInventarioUI;
            slot.transform.SetParent(contentEstrutura);
            Recurso.transform.SetParent(estrutura.transfInventario);
            slot.recurso = Recurso;
            slot.btnUIEstrutura = true;
            listaRecursos.Remove(Recurso);
            estrutura.listaRecursos.Add(Recurso);
            UIMostraTarefas();
        }
    }

    /// <summary>
    /// Public entry for a structure-to-player move; it passes boolEstrutura true so that the
    /// structure's copy is removed on merge.
    /// </summary>
    public void TransferirRecurso_Estrutura_p_Player(Recurso Recurso)
    {
        AdicionarItemInventario(Recurso, true);
    }

    public void TransferirRecurso_Player_p_Estrutura(Recurso Recurso)
    {
        AdicionarRecursoInventarioEstrutura(Recurso);
    }

    /// <summary>
    /// F toggles both panels as a pair. Closing also hides the player panel and clears the
    /// structure slots and task texts. Opening rebuilds the slots from estrutura.listaRecursos
    /// before showing them.
    /// </summary>
    private void AbrirInventarioEstrutura()
    {
        if (estrutura != null)
        {
            if (Input.GetKeyDown(KeyCode.F))
            {
                if (abrirInventarioEstrutura)
                {
                    abrirInventarioEstrutura = false;
                    abrirInventarioPlayer = false;
                    UIInventarioEstrutura.SetActive(abrirInventarioEstrutura);
                    UIInventario.SetActive(abrirInventarioPlayer);
                    ApagarTodosUIContentEstrutura();
                    DestroiTodosTextRecursosNecessarios();
                    CanvasRecursosNecessarios.SetActive(false);
                }
                else
                {
                    CarregarTodosUIRecursosEstrutura();
                    abrirInventarioEstrutura = true;
                    abrirInventarioPlayer = true;
                    TextNomeEstrutura.text = estrutura.nomeEstrutura;
                    UIInventarioEstrutura.SetActive(abrirInventarioEstrutura);
                    UIInventario.SetActive(abrirInventarioPlayer);


                    // The structure needs a DescarregarCarga; the task texts, item name and repair
                    // fill appear only when it holds an item.
                    if (estrutura.GetComponent<DescarregarCarga>().item != null)
                    {
                        UIMostraTarefas();
                        textNomeItemAReparar.text = estrutura.GetComponent<DescarregarCarga>().item.itemName;
                        valueBarraProgressoReparo = estrutura.GetComponent<DescarregarCarga>().item.porcentagemReparo;
                        CanvasRecursosNecessarios.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so childCount and the child indices stay fixed
    /// during this loop and every child is reached.
    /// </summary>
    private void ApagarTodosUIContentEstrutura()
    {
        for (int i = 0; i < contentEstrutura.childCount; i++)
            Destroy(contentEstrutura.GetChild(i).gameObject);
    }
    private void CarregarTodosUIRecursosEstrutura()
    {
        // Slots left behind when the panel was hidden by walking away, or moved in while it was
        // closed, go first, so each stack gets one slot.
        ApagarTodosUIContentEstrutura();
        // Each new slot and its stack are linked both ways, as in AdicionarItemInventario, so
        // later transfers can reach the slot from the stack.
        for (int i = 0; i < estrutura.listaRecursos.Count; i++)
        {
            GameObject slotUIs = Instantiate(GameController.gameController.slotInventarioUIPrefab, contentEstrutura);
            slotUIs.GetComponent<SlotInventarioUI>().recurso = estrutura.listaRecursos[i];
            slotUIs.GetComponent<SlotInventarioUI>().recurso.slotInventarioUI = slotUIs.GetComponent<SlotInventarioUI>();
            slotUIs.GetComponent<SlotInventarioUI>().textQtd.text = estrutura.listaRecursos[i].quantidade.ToString();
            slotUIs.GetComponent<SlotInventarioUI>().image.sprite = estrutura.listaRecursos[i].sprite;
            slotUIs.GetComponent<SlotInventarioUI>().inventario = transform.GetComponent<Inventario>();
            slotUIs.GetComponent<SlotInventarioUI>().btnUIEstrutura = true;
        }
    }

    /// <summary>
    /// T moves the selected stack off its side. A player selection wins over a structure selection
    /// when both are set, and each selection is used as a child index into its own panel's content.
    /// </summary>
    private void TransfereRecursosBotaoT()
    {
        if (estrutura != null)
        {
            if (Input.GetKeyDown(KeyCode.T))
            {
                if (slotSelecionado != null)
                {
                    // The selection index picks a child slot, and that slot's recurso field gives
                    // the stack to move.
                    Recurso recursoSelecionado = contentTransform.GetChild(slotSelecionado.Value).GetComponent<SlotInventarioUI>().recurso;

                    TransferirRecurso_Player_p_Estrutura(recursoSelecionado);
                    slotSelecionado = null;
                }
                else if (slotSelecionadoEstrutura != null)
                {
                    TransferirRecurso_Estrutura_p_Player(contentEstrutura.GetChild(slotSelecionadoEstrutura.Value).GetComponent<SlotInventarioUI>().recurso);
                    slotSelecionadoEstrutura = null;
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the item has no required resource, or when any player stack of the
    /// required tipoRecurso holds at least the needed quantidade. Example: with 4 needed, a player
    /// stack of 5 returns true and one of 3 returns false. It checks the player's list, not the
    /// structure's.
    /// </summary>
    public bool VerificaRecursosNecessarios(DescarregarCarga descarregarCarga)
    {
        RecursosNecessariosUI recursosNecessariosUI = descarregarCarga.item.recursosNecessarios;

        if (recursosNecessariosUI == null) return true;
        else
        {
            foreach (Recurso recurso in listaRecursos)
            {
                if (recurso.tipoRecurso == recursosNecessariosUI.tipoRecurso && recurso.quantidade >= recursosNecessariosUI.quantidade)
                {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Shows one line for the item's recursosNecessarios, compared against the structure's stock of
    /// that type; only a broken item with a requirement gets the line.
    /// </summary>
    public void UIMostraRecursosNecessarios()
    {
        if (estrutura == null)
        {
            DestroiTodosTextRecursosNecessarios();
            CanvasRecursosNecessarios.SetActive(false);
        }
        else
        {
            if (estrutura.GetComponent<DescarregarCarga>().item != null)
            {
                Item item = estrutura.GetComponent<DescarregarCarga>().item;

                if (item.isBroken && item.recursosNecessarios != null)
                {
                    RecursosNecessariosUI recursosNecessariosUI = item.recursosNecessarios;
                    int recurso = default;

                    // If several structure stacks match, the last one found sets recurso; with no
                    // match it stays 0.
                    for (int i = 0; i < estrutura.listaRecursos.Count; i++)
                    {
                        if (estrutura.listaRecursos[i].tipoRecurso == recursosNecessariosUI.tipoRecurso)
                        {
                            recurso = estrutura.listaRecursos[i].quantidade;
                        }
                    }
                    InstanciaTextUIRecursosNecessarios(recursosNecessariosUI.tipoRecurso.ToString(), recursosNecessariosUI.quantidade, recurso);
                    CanvasRecursosNecessarios.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// Rebuilds the whole task list after clearing the old texts. It adds a Consertado line once
    /// the item is repaired, a Reparo block while it is broken, and Polimento and Pintura lines in
    /// green when done and red otherwise. It runs after stack changes and when a machine finishes a
    /// task.
    /// </summary>
    public void UIMostraTarefas()
    {
        if (estrutura == null)
        {
            DestroiTodosTextRecursosNecessarios();
            CanvasRecursosNecessarios.SetActive(false);
        }
        else
        {
            DestroiTodosTextRecursosNecessarios();
            if (estrutura.GetComponent<DescarregarCarga>().item != null)
            {
                Item item = estrutura.GetComponent<DescarregarCarga>().item;
                if (item.tarefas != null)
                {
                    if (item.tarefas.tarefaReparo != null && item.tarefas.tarefaReparo.listaRecursosNecessarios != null)
                    {
                        List<RecursosNecessariosUI> recursosNecessariosUIsTarefaReparo = item.tarefas.tarefaReparo.listaRecursosNecessarios;
                        if (item.tarefas.tarefaReparo.reparado)
                        {
                            InstanciaTextUITarefa("Consertado", item.tarefas.tarefaReparo.reparado, false, false);
                        }

                        if (item.isBroken)
                        {
                            if (recursosNecessariosUIsTarefaReparo.Count > 0)
                            {
                                // The header passes semCor, so it shows white until reparado turns
                                // it green.
                                InstanciaTextUITarefa("Reparo", item.tarefas.tarefaReparo.reparado, false, true);
                                // Counts required types that the structure holds in at least the
                                // needed amount.
                                int qtdReparos = 0;
                                for (int i2 = 0; i2 < recursosNecessariosUIsTarefaReparo.Count; i2++)
                                {
                                    int recurso = 0;
                                    bool recursoOK = false;
                                    bool reparar = false;
                                    // Stops at the first structure stack of the required type;
                                    // with none, recurso stays 0 and the line shows red as 0 over
                                    // the needed amount.
                                    for (int i = 0; i < estrutura.listaRecursos.Count; i++)
                                    {
                                        if (estrutura.listaRecursos[i].tipoRecurso == recursosNecessariosUIsTarefaReparo[i2].tipoRecurso)
                                        {
                                            recurso = estrutura.listaRecursos[i].quantidade;
                                            recursoOK = recurso >= recursosNecessariosUIsTarefaReparo[i2].quantidade;
                                            if (recursoOK) qtdReparos += 1;
                                            break;
                                        }
                                    }
                                    // Set on every pass, so only the last requirement's pass
                                    // decides the final flag: true once every required type was
                                    // found in its needed amount. Example: needs A and B, structure
                                    // has enough A only, so 1 of 2 met and the flag ends false.
                                    if (qtdReparos == recursosNecessariosUIsTarefaReparo.Count) reparar = true;
                                    item.tarefas.tarefaReparo.pronto_p_reparar = reparar;
                                    // Sub-item lines are indented and drawn at font size 20.
                                    // Example: holding 2 of a type that needs 5 shows the type
                                    // name followed by 2/5 in red.
                                    InstanciaTextUITarefa($"  {recursosNecessariosUIsTarefaReparo[i2].tipoRecurso}: {recurso}/{recursosNecessariosUIsTarefaReparo[i2].quantidade}", recursoOK, true, false);
                                }
                            }
                            else
                            {
                                // With no listed requirements, the repair is ready at once and the
                                // header stays white.
                                InstanciaTextUITarefa("Reparo", false, false, true);
                                item.tarefas.tarefaReparo.pronto_p_reparar = true;
                            }
                        }
                    }

                    if (item.tarefas.tarefaPolimento != null)
                    {
                        InstanciaTextUITarefa("Polimento", item.tarefas.tarefaPolimento.concluido, false, false);
                    }

                    if (item.tarefas.tarefaPintura != null)
                    {
                        InstanciaTextUITarefa("Pintura", item.tarefas.tarefaPintura.concluido, false, false);
                    }
                    // The canvas is shown whenever the item has tarefas, even if no task line was
                    // added.
                    CanvasRecursosNecessarios.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Appends one text under contentRecursosNecessarios. It is green when qtdOK is true; otherwise
    /// it is white if semCor is set and red if not.
    /// </summary>
    private void InstanciaTextUITarefa(string tarefa, bool qtdOK, bool isSubItem, bool semCor)
    {
        TextMeshProUGUI textUI = Instantiate(textRecursosNecessarios, contentRecursosNecessarios);
        textUI.text = $" {tarefa}";
        if (isSubItem) textUI.fontSize = 20;
        if (qtdOK)
        {
            textUI.color = Color.green;
        }
        else
        {
            if (semCor)
            {
                textUI.color = Color.white;
            }
            else
            {
                textUI.color = Color.red;
            }
        }
    }

    /// <summary>
    /// Clears the list first, so this path shows only one resource line. Example: 3 held against 5
    /// needed gives a red 3/5 after the type name, and 5 held gives green.
    /// </summary>
    private void InstanciaTextUIRecursosNecessarios(string tipoRecurso, int recursoNecessario, int recursoExistente)
    {
        DestroiTodosTextRecursosNecessarios();
        TextMeshProUGUI textUI = Instantiate(textRecursosNecessarios, contentRecursosNecessarios);
        textUI.text = $"{tipoRecurso} {recursoExistente}/{recursoNecessario}";

        if (recursoExistente >= recursoNecessario)
        {
            textUI.color = Color.green;
        }
        else
        {
            textUI.color = Color.red;
        }
    }
    /// <summary>
    /// As with the structure slots, deferred Destroy keeps the indices stable through the loop; the
    /// childCount check only skips an empty list.
    /// </summary>
    public void DestroiTodosTextRecursosNecessarios()
    {
        if (contentRecursosNecessarios.childCount > 0)
        {
            for (int i = 0; i < contentRecursosNecessarios.childCount; i++)
                Destroy(contentRecursosNecessarios.GetChild(i).gameObject);
        }
    }


    /// <summary>
    /// Points the bar at target and sets its fill. Resetting the timer shows the floating bar for
    /// about one second, but not while the structure panel is open.
    /// </summary>
    public void BarraProgressoReparo(Transform target, float value)
    {
        posBarraProgresso = target;
        valueBarraProgressoReparo = value;
        timerUpdatingBarraProgresso = 0;
        if (!abrirInventarioEstrutura) canvasBarraProgressoIF.gameObject.SetActive(true);
    }
    private void ConfigBarraProgressoReparo()
    {
        if (posBarraProgresso == null) { return; }
        // Projects the world position into screen space every frame, so the floating bar follows
        // target as the camera moves.
        Vector3 barraProgressoTela = Camera.main.WorldToScreenPoint(posBarraProgresso.position);
        canvasBarraProgressoIF.position = barraProgressoTela;
        // Child 1 of each canvas holds the fill Image, and both bars use the same value.
        canvasBarraProgressoIF.GetChild(1).GetComponent<Image>().fillAmount = valueBarraProgressoReparo;
        canvasBarraProgressoIA.GetChild(1).GetComponent<Image>().fillAmount = valueBarraProgressoReparo;



        // The timer stops growing after it passes 10, and the bar stays hidden from 1 second on.
        if (timerUpdatingBarraProgresso <= 10)
        {
            timerUpdatingBarraProgresso += Time.deltaTime;
        }

        if (timerUpdatingBarraProgresso >= 1)
        {
            canvasBarraProgressoIF.gameObject.SetActive(false);
        }
    }
}
