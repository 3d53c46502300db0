/*
 * Drives one scene frame by frame and checks what players would see: the inventory slots, the
 * workstation panel, the task lines, the repair bars, the machines and the event messages. The
 * constructor resets the scene with Loop.NewScene, builds it with Cena.Montar, and steps it once
 * with Cena.Passo. Each helper that moves or presses a key also steps one frame, so the asserts
 * that follow read the state after the scene's own update. Slots and Lines turn the UI children
 * into text that can be compared, and Bar reads a private field through reflection. All tests run
 * one after another because they share static scene state.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The stand-in keeps the scene in static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each job on the scene that example/ builds, one frame at a time.</summary>
public class JobsTests
{
    readonly Cena cena;
    readonly Inventario inventario;

    public JobsTests()
    {
        // Each test gets a new scene, so counts such as "Madeira x2" never carry over from an
        // earlier test.
        Loop.NewScene();
        cena = Cena.Montar();
        inventario = cena.inventario;
        // Steps once before any test acts, so every test starts from a scene that has been updated
        // at least once.
        Loop.Frame(Cena.Passo);
    }

    /// <summary>
    /// The key counts as pressed only during this one frame.
    /// </summary>
    static void Press(KeyCode key) => Loop.Frame(Cena.Passo, key);

    /// <summary>
    /// dz is passed to Ir as its last argument.
    /// TheWorkstationInFrontIsTargetedUntilThePlayerTurnsAway passes -1 at the same spot, (0, 4),
    /// and the workstation is then no longer the target.
    /// </summary>
    void Go(float x, float z, float dz = 1)
    {
        cena.Ir(x, z, 0, dz);
        Loop.Frame(Cena.Passo);
    }

    /// <summary>
    /// Each collect adds the stack found at that spot. In these tests (5, 0) gives 2 Madeira, (5,
    /// -3) gives 3 more, and (-5, 0) gives 2 Ferro.
    /// </summary>
    void Collect(float x, float z)
    {
        Go(x, z);
        Press(KeyCode.E);
    }

    void OpenWorkstation()
    {
        Go(0, 4);
        Press(KeyCode.F);
    }

    /// <summary>
    /// The click must succeed before T is pressed. fromStructure picks the workstation's list
    /// instead of the player's, and slot is the child index in that list.
    /// </summary>
    void Move(bool fromStructure, int slot)
    {
        Assert.True(cena.Clicar(fromStructure, slot));
        Press(KeyCode.T);
    }

    /// <summary>
    /// Each slot reads as "&lt;sprite name&gt; x&lt;quantity text&gt;", so a merged stack shows as
    /// one entry with the summed count.
    /// </summary>
    static string[] Slots(Transform content) => Enumerable.Range(0, content.childCount)
        .Select(i => content.GetChild(i).GetComponent<SlotInventarioUI>()).Select(s => $"{s.image.sprite.name} x{s.textQtd.text}").ToArray();

    (string, Color)[] Lines() => Enumerable.Range(0, inventario.contentRecursosNecessarios.childCount)
        .Select(i => inventario.contentRecursosNecessarios.GetChild(i).GetComponent<TextMeshProUGUI>()).Select(t => (t.text, t.color)).ToArray();

    /// <summary>
    /// GetField returns null if the field is renamed, and GetValue then throws, so a rename fails
    /// every test that calls this.
    /// </summary>
    RectTransform Bar(string field) =>
        (RectTransform)typeof(Inventario).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(inventario);

    /// <summary>
    /// Reads the fill amount from the bar's second child, which is expected to hold the filling
    /// Image.
    /// </summary>
    static float Fill(Transform bar) => bar.GetChild(1).GetComponent<Image>().fillAmount;

    /// <summary>
    /// The item's sharedMaterial is read again on each access, so it shows whatever material the
    /// item has after a machine runs.
    /// </summary>
    Material Material => cena.item.GetComponent<MeshRenderer>().sharedMaterial;

    /// <summary>Another object's renderer on the item's material asset.</summary>
    MeshRenderer SharingTheMaterial()
    {
        // The paint and polish tests check that this renderer keeps the old values. Both pass only
        // if the machine gives the item a material separate from the one it shared.
        MeshRenderer other = new GameObject("Mesa").AddComponent<MeshRenderer>();
        other.sharedMaterial = Material;
        return other;
    }

    [Fact]
    public void IOpensAndClosesThePlayerInventory()
    {
        Press(KeyCode.I);
        Assert.True(inventario.UIInventario.activeSelf);
        Press(KeyCode.I);
        Assert.False(inventario.UIInventario.activeSelf);
    }

    [Fact]
    public void EPicksUpANewKindThenMergesTheSameKind()
    {
        Go(5, 0);
        Assert.Equal("Aperte E para coletar Madeira", cena.gameController.textMensagemRegra.text);
        Press(KeyCode.E);
        Assert.Equal(new[] { "Madeira x2" }, Slots(inventario.contentTransform));
        TextMeshProUGUI message = cena.gameController.contentMensagemEvento.GetChild(0).GetComponent<TextMeshProUGUI>();
        Assert.Equal(("Coletou 2 Madeira", Color.green), (message.text, message.color));
        Collect(5, -3);
        Assert.Equal(new[] { "Madeira x5" }, Slots(inventario.contentTransform));
    }

    [Fact]
    public void TheWorkstationInFrontIsTargetedUntilThePlayerTurnsAway()
    {
        OpenWorkstation();
        Assert.Same(cena.estrutura, inventario.estrutura);
        Assert.True(inventario.UIInventarioEstrutura.activeSelf);
        Go(0, 4, -1);
        Assert.Null(inventario.estrutura);
        Assert.False(inventario.UIInventarioEstrutura.activeSelf);
        Go(0, 4);
        Assert.Equal("Aperte F para o inventario da estrutura", cena.gameController.textMensagemRegraEstrutura.text);
        // The panel was hidden, not closed with F: opening it again still gives one slot a stack.
        Press(KeyCode.F);
        Assert.Equal(new[] { "Madeira x1" }, Slots(inventario.contentEstrutura));
    }

    [Fact]
    public void FOpensTheWorkstationPanelAndFAgainClosesIt()
    {
        cena.item.porcentagemReparo = 0.6f;
        // Set while the panel is closed; the panel bar must still show 0.6 once it opens.
        inventario.BarraProgressoReparo(cena.item.transform, 0.1f);
        OpenWorkstation();
        Assert.Equal("Bancada", inventario.TextNomeEstrutura.text);
        Assert.Equal("Cadeira", inventario.textNomeItemAReparar.text);
        Assert.Equal(new[] { "Madeira x1" }, Slots(inventario.contentEstrutura));
        Assert.Equal(5, Lines().Length);
        Assert.Equal(0.6f, Fill(Bar("canvasBarraProgressoIA")));
        Press(KeyCode.F);
        Assert.False(inventario.UIInventarioEstrutura.activeSelf);
        Assert.False(inventario.CanvasRecursosNecessarios.activeSelf);
        // Closing the panel destroys the structure's slot objects; it does not just hide them.
        Assert.Equal(0, inventario.contentEstrutura.childCount);
        Assert.Empty(Lines());
    }

    [Fact]
    public void ASlotClickThenTMovesResourcesBothWays()
    {
        Collect(5, 0);
        Collect(-5, 0);
        OpenWorkstation();
        // T without a slot click first moves nothing, so both sides keep their stacks.
        Press(KeyCode.T);
        Assert.Equal(new[] { "Madeira x2", "Ferro x2" }, Slots(inventario.contentTransform));
        Assert.Equal(new[] { "Madeira x1" }, Slots(inventario.contentEstrutura));

        SlotInventarioUI ferro = inventario.contentTransform.GetChild(1).GetComponent<SlotInventarioUI>();
        Move(false, 1);
        // Moving a stack of a new kind moves the same slot object to the structure's side.
        Assert.Same(ferro, inventario.contentEstrutura.GetChild(1).GetComponent<SlotInventarioUI>());
        // Madeira merges into the structure's stack: 1 + 2 = 3, and the player's list is left
        // empty.
        Move(false, 0);
        Assert.Empty(Slots(inventario.contentTransform));
        Assert.Equal(new[] { "Madeira x3", "Ferro x2" }, Slots(inventario.contentEstrutura));

        Move(true, 1);
        Assert.Equal(new[] { "Ferro x2" }, Slots(inventario.contentTransform));
        Assert.Equal(new[] { "Madeira x3" }, Slots(inventario.contentEstrutura));
        // The data list must match the UI, so after Ferro goes back only Madeira x3 remains.
        Assert.Equal(new[] { (TipoRecurso.Madeira, 3) }, cena.estrutura.listaRecursos.Select(r => (r.tipoRecurso, r.quantidade)));
    }

    [Fact]
    public void TheTaskListShowsMaterialsAndTaskStates()
    {
        Reparo reparo = cena.item.tarefas.tarefaReparo;
        Collect(5, 0);
        Collect(5, -3);
        Collect(-5, 0);
        OpenWorkstation();
        // The structure holds 1 Madeira and no Ferro, so both material lines are red against the
        // needs of 4 and 2.
        Assert.Equal(new[] { (" Reparo", Color.white), ("   Madeira: 1/4", Color.red), ("   Ferro: 0/2", Color.red), (" Polimento", Color.red), (" Pintura", Color.red) }, Lines());
        Move(false, 1);
        Assert.Equal(("   Ferro: 2/2", Color.green), Lines()[2]);
        // Every type is there, but Madeira falls short of the need.
        Assert.False(reparo.pronto_p_reparar);
        // Moving the player's 5 Madeira gives 1 + 5 = 6 against a need of 4, which turns the line
        // green and makes the repair ready.
        Move(false, 0);
        Assert.Equal(("   Madeira: 6/4", Color.green), Lines()[1]);
        Assert.True(reparo.pronto_p_reparar);

        reparo.reparado = true;
        cena.item.isBroken = false;
        cena.item.tarefas.tarefaPolimento.concluido = true;
        inventario.UIMostraTarefas();
        Loop.Frame(Cena.Passo);
        // Once repaired, the " Reparo" header and its material lines give way to a single "
        // Consertado" line.
        Assert.Equal(new[] { (" Consertado", Color.green), (" Polimento", Color.green), (" Pintura", Color.red) }, Lines());
    }

    [Fact]
    public void VerificaRecursosNecessariosLooksAtThePlayersStack()
    {
        DescarregarCarga carga = cena.estrutura.GetComponent<DescarregarCarga>();
        RecursosNecessariosUI requisito = cena.item.recursosNecessarios;
        // With no requirement set, the check passes without looking at any resources.
        cena.item.recursosNecessarios = null;
        Assert.True(inventario.VerificaRecursosNecessarios(carga));
        cena.item.recursosNecessarios = requisito;
        Collect(5, 0);
        // 2 Madeira falls short of the need of 4. After the second collect the player holds 5,
        // which is enough.
        Assert.False(inventario.VerificaRecursosNecessarios(carga));
        Collect(5, -3);
        Assert.True(inventario.VerificaRecursosNecessarios(carga));
    }

    [Fact]
    public void UIMostraRecursosNecessariosShowsOneHaveNeedLine()
    {
        Go(0, 4);
        inventario.UIMostraRecursosNecessarios();
        Loop.Frame(Cena.Passo);
        Assert.Equal(new[] { ("Madeira 1/4", Color.red) }, Lines());
        Assert.True(inventario.CanvasRecursosNecessarios.activeSelf);
        // Raising the structure's own count to 4 turns the line green, so this line counts what
        // the structure holds.
        cena.estrutura.listaRecursos[0].quantidade = 4;
        inventario.UIMostraRecursosNecessarios();
        Loop.Frame(Cena.Passo);
        Assert.Equal(new[] { ("Madeira 4/4", Color.green) }, Lines());
    }

    [Fact]
    public void TheFloatingRepairBarShowsForASecondWhileThePanelIsClosed()
    {
        RectTransform floating = Bar("canvasBarraProgressoIF");
        inventario.BarraProgressoReparo(cena.item.transform, 0.3f);
        Loop.Frame(Cena.Passo);
        Assert.True(floating.gameObject.activeSelf);
        // The floating bar follows the item's screen position under the main camera.
        Assert.Equal(Camera.main.WorldToScreenPoint(cena.item.transform.position), floating.position);
        Assert.Equal(0.3f, Fill(floating));
        // After 1.1 seconds with no new progress, the floating bar is hidden.
        Cena.Esperar(1.1f);
        Assert.False(floating.gameObject.activeSelf);

        OpenWorkstation();
        inventario.BarraProgressoReparo(cena.item.transform, 0.5f);
        Loop.Frame(Cena.Passo);
        // While the panel is open, progress goes only to the panel bar and the floating bar stays
        // hidden.
        Assert.False(floating.gameObject.activeSelf);
        Assert.Equal(0.5f, Fill(Bar("canvasBarraProgressoIA")));
    }

    [Fact]
    public void ThePaintMachinePaintsTheItem()
    {
        Animator animator = cena.maquinaPintar.GetComponent<Animator>();
        MeshRenderer other = SharingTheMaterial();
        OpenWorkstation();
        cena.maquinaPintar.isPainted = true;
        Loop.Frame(Cena.Passo);
        Assert.True(animator.GetBool("to paint"));
        Cena.Esperar(2.1f);
        // The exact painted color is compared, so any change in the machine's color must also be
        // made here.
        Assert.Equal(new Color(0.2135991f, 0.547955f, 0.6037736f, 1), Material.GetColor("_BaseColor"));
        Assert.Equal(Color.white, other.sharedMaterial.GetColor("_BaseColor"));
        Assert.True(cena.item.isPainted);
        Assert.True(cena.item.tarefas.tarefaPintura.concluido);
        Assert.Equal((" Pintura", Color.green), Lines().Last());
        // The paint flag clears only after about 2.7 seconds in all, later than the item turns
        // painted.
        Cena.Esperar(0.6f);
        Assert.False(animator.GetBool("to paint"));
    }

    [Fact]
    public void ThePolishMachinePolishesTheItem()
    {
        Animator animator = cena.maquinaPolir.GetComponent<Animator>();
        MeshRenderer other = SharingTheMaterial();
        Transform pad = cena.maquinaPolir.boinaGiratoria;
        // Sets x to 90 so the test can check that spinning leaves x and z as they were.
        pad.localEulerAngles = new Vector3(90, 0, 0);
        cena.maquinaPolir.ligar = true;
        Loop.Frame(Cena.Passo);
        Assert.True(animator.GetBool("to polish"));
        Cena.Esperar(2.1f);
        // The item's smoothness goes to 0.8 while the shared asset stays at 0.2.
        Assert.Equal(0.8f, Material.GetFloat("_Smoothness"));
        Assert.Equal(0.2f, other.sharedMaterial.GetFloat("_Smoothness"));
        Assert.Equal((90f, 0f), (pad.localEulerAngles.x, pad.localEulerAngles.z));
        Assert.True(cena.item.isPolished);
        Assert.True(cena.item.tarefas.tarefaPolimento.concluido);
        Assert.False(animator.GetBool("to polish"));
    }

    [Fact]
    public void EventMessagesRiseAndGoAndHintsClearOnceNoLongerSent()
    {
        Go(5, 0);
        Cena.Esperar(1);
        Assert.Equal("Aperte E para coletar Madeira", cena.gameController.textMensagemRegra.text);
        Press(KeyCode.E);
        Transform messages = cena.gameController.contentMensagemEvento;
        Cena.Esperar(1);
        Assert.True(messages.GetChild(0).localPosition.y > 0);
        // The hint is cleared once nothing sends it any more after the collect.
        Assert.Equal("", cena.gameController.textMensagemRegra.text);
        Cena.Esperar(2.2f);
        // By 3.2 seconds after the collect, the message has risen and been removed.
        Assert.Equal(0, messages.childCount);
    }

    [Fact]
    public void ANegativeQuantityThatEmptiesAStackRemovesItOnEitherSide()
    {
        Collect(5, 0);
        // 2 + (-2) = 0, so the stack is removed instead of being shown as x0.
        inventario.AdicionarItemInventario(Cena.NovoRecurso(TipoRecurso.Madeira, -2, null), false);
        Loop.Frame(Cena.Passo);
        Assert.Empty(Slots(inventario.contentTransform));

        // On an empty inventory this makes a -1 Madeira stack. Moving it to the structure's 1
        // Madeira brings that stack to 0, which removes it from both the UI and listaRecursos.
        inventario.AdicionarItemInventario(Cena.NovoRecurso(TipoRecurso.Madeira, -1, null), false);
        OpenWorkstation();
        Move(false, 0);
        Assert.Empty(Slots(inventario.contentEstrutura));
        Assert.Empty(cena.estrutura.listaRecursos);
        Assert.Equal(("   Madeira: 0/4", Color.red), Lines()[1]);
    }
}
