// The host's part that Unity plays: builds the scene in code (no scene files) and runs frames from
// typed commands, printing what the screen shows. No game logic lives here.
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps references to the components that Montar builds, so that Tela, Clicar, Ir and Main can
/// reach them without searching the scene.
/// </summary>
public class Cena
{
    /// <summary>
    /// Every frame the host runs advances time by this fixed step, so one second of waiting is
    /// about 30 frames.
    /// </summary>
    public const float Passo = 1f / 30;
    public Player player;
    public Inventario inventario;
    public GameController gameController;
    public Estrutura estrutura;
    public Item item;
    public MaquinaPintar maquinaPintar;
    public MaquinaPolir maquinaPolir;
    /// <summary>
    /// The root of all UI; Tela walks it to print what is shown.
    /// </summary>
    Transform canvas;

    /// <summary>
    /// The scene the scripts expect: player, UI, game controller, a workstation with a broken item and
    /// its two machines, and pickups at (5,0,0) and (5,0,-3) (Madeira) and (-5,0,0) (Ferro).
    /// </summary>
    public static Cena Montar()
    {
        var cena = new Cena();
        // Children of this inactive object are inactive in hierarchy, so the templates under it
        // get no Start or Update and Tela never prints them. Instantiate copies keep their own
        // activeSelf, which is true, so they come alive under their new parent.
        GameObject prefabs = Objeto("Prefabs", null);
        prefabs.SetActive(false);
        cena.canvas = Objeto("Canvas", null).transform;
        // The MainCamera tag lets Camera.main find this camera.
        Objeto("Main Camera", null, new Vector3(0, 1, -10)).AddComponent<Camera>().gameObject.tag = "MainCamera";

        GameObject player = Objeto("Player", null);
        // The collider is 0.6 wide and deep and 2 tall, with its base on the player's position, so
        // it spans x and z from -0.3 to 0.3 and y from 0 to 2.
        Caixa(player, "Player", new Vector3(0.6f, 2, 0.6f));
        cena.player = player.AddComponent<Player>();
        // At 0.4 ahead this point lies past the collider's 0.3 half-depth, so a ray cast from it
        // does not start inside the player's own box.
        cena.player.ponto1RayCast = Objeto("Ponto1RayCast", player.transform, new Vector3(0, 1, 0.4f)).transform;
        Inventario inventario = cena.inventario = player.AddComponent<Inventario>();
        inventario.transfInventario = Objeto("Mochila", player.transform).transform;

        // Painel creates the panels inactive, so Tela leaves them out and Clicar refuses their
        // slots until a script shows them.
        inventario.UIInventario = Painel("Inventario", cena.canvas);
        inventario.contentTransform = Objeto("Slots", inventario.UIInventario.transform).transform;
        inventario.UIInventarioEstrutura = Painel("InventarioEstrutura", cena.canvas);
        inventario.TextNomeEstrutura = Novo<TextMeshProUGUI>("Nome", inventario.UIInventarioEstrutura.transform);
        inventario.contentEstrutura = Objeto("Slots", inventario.UIInventarioEstrutura.transform).transform;
        // This bar field is private, so it is set by reflection, as the scene loader would set it.
        Campo(inventario, "canvasBarraProgressoIA", Barra("BarraProgressoIA", inventario.UIInventarioEstrutura.transform));
        inventario.CanvasRecursosNecessarios = Painel("Tarefas", cena.canvas);
        inventario.textNomeItemAReparar = Novo<TextMeshProUGUI>("NomeItem", inventario.CanvasRecursosNecessarios.transform);
        inventario.contentRecursosNecessarios = Objeto("Linhas", inventario.CanvasRecursosNecessarios.transform).transform;
        inventario.textRecursosNecessarios = Novo<TextMeshProUGUI>("Linha", prefabs.transform);
        // The floating bar starts hidden; Tela skips it and its children until it is activated.
        RectTransform barraFlutuante = Barra("BarraProgressoIF", cena.canvas);
        barraFlutuante.gameObject.SetActive(false);
        Campo(inventario, "canvasBarraProgressoIF", barraFlutuante);

        GameController gameController = cena.gameController = Novo<GameController>("GameController", null);
        SlotInventarioUI slot = Novo<SlotInventarioUI>("Slot", prefabs.transform);
        slot.textQtd = Novo<TextMeshProUGUI>("Qtd", slot.transform);
        slot.image = Novo<Image>("Icone", slot.transform);
        gameController.slotInventarioUIPrefab = slot.gameObject;
        gameController.spriteTeste = new Sprite { name = "Teste", texture = new Texture2D() };
        gameController.textMensagemRegra = Novo<TextMeshProUGUI>("MensagemRegra", cena.canvas);
        gameController.textMensagemRegraEstrutura = Novo<TextMeshProUGUI>("MensagemRegraEstrutura", cena.canvas);
        gameController.contentMensagemEvento = Objeto("MensagensEvento", cena.canvas).transform;
        gameController.mensagemEventoPrefab = Novo<TextMeshProUGUI>("MensagemEvento", prefabs.transform).gameObject;
        gameController.mensagemEventoPrefab.AddComponent<MensagemEvento>();

        GameObject bancada = Objeto("Bancada", null, new Vector3(0, 0, 5));
        // With size 2x2x1 at (0,0,5), the box spans x -1..1, y 0..2 and z 4.5..5.5. A player at
        // the origin facing +z casts from (0,1,0.4) and hits it at distance 4.1.
        Caixa(bancada, "Descarregar_Carga", new Vector3(2, 2, 1));
        Estrutura estrutura = cena.estrutura = bancada.AddComponent<Estrutura>();
        estrutura.nomeEstrutura = "Bancada";
        estrutura.transfInventario = Objeto("Estoque", bancada.transform).transform;
        // The structure's stock starts with 1 Madeira.
        estrutura.listaRecursos.Add(NovoRecurso(TipoRecurso.Madeira, 1, estrutura.transfInventario));
        // The chained assignment puts one Item, on the child object "Cadeira", into both
        // DescarregarCarga.item and cena.item.
        Item item = cena.item = bancada.AddComponent<DescarregarCarga>().item = Novo<Item>("Cadeira", bancada.transform);
        item.itemName = "Cadeira";
        item.isBroken = true;
        // Tela reads sharedMaterial. MeshRenderer.material puts its per-renderer copy in
        // sharedMaterial's place, so changes made through either one show up there.
        Material material = item.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material();
        material.SetColor("_BaseColor", Color.white);
        material.SetFloat("_Smoothness", 0.2f);
        item.tarefas = item.gameObject.AddComponent<Tarefas>();
        // Tarefas and its Reparo must exist before Requisito runs, because Requisito adds to
        // tarefaReparo's list.
        item.tarefas.tarefaReparo = item.gameObject.AddComponent<Reparo>();
        item.tarefas.tarefaPolimento = item.gameObject.AddComponent<Tarefa>();
        item.tarefas.tarefaPintura = item.gameObject.AddComponent<Tarefa>();
        // Only the Madeira requirement is kept in recursosNecessarios, but both requirements go
        // into the repair task's list. The repair asks for 4 Madeira and 2 Ferro. The stock holds
        // 1 Madeira and the pickups offer 5 Madeira and 2 Ferro.
        item.recursosNecessarios = Requisito(item, TipoRecurso.Madeira, 4);
        Requisito(item, TipoRecurso.Ferro, 2);

        GameObject pintar = Objeto("MaquinaPintar", Objeto("Pintura", bancada.transform).transform);
        // The children are made in this order: four Peca at sibling indices 0 to 3, then Suporte
        // at index 4, which holds Eixo and Prato.
        for (int i = 0; i < 4; i++) Objeto("Peca", pintar.transform);
        Objeto("Prato", Objeto("Eixo", Objeto("Suporte", pintar.transform).transform).transform);
        // Each machine gets an Animator so that Tela can read its bools; until one is set, it
        // reads false.
        pintar.AddComponent<Animator>();
        cena.maquinaPintar = pintar.AddComponent<MaquinaPintar>();
        cena.maquinaPintar.tempoPintura = 2;
        GameObject polir = Objeto("MaquinaPolir", Objeto("Polimento", bancada.transform).transform);
        polir.AddComponent<Animator>();
        cena.maquinaPolir = polir.AddComponent<MaquinaPolir>();
        cena.maquinaPolir.boinaGiratoria = Objeto("Boina", polir.transform).transform;
        cena.maquinaPolir.speedRotate = 10;
        cena.maquinaPolir.timeToEnd = 2;

        Coletavel(TipoRecurso.Madeira, 2, new Vector3(5, 0, 0));
        Coletavel(TipoRecurso.Madeira, 3, new Vector3(5, 0, -3));
        Coletavel(TipoRecurso.Ferro, 2, new Vector3(-5, 0, 0));
        return cena;
    }

    /// <summary>
    /// Parenting comes before the position is set, so localPosition is relative to the new parent,
    /// or to the world when parent is null.
    /// </summary>
    static GameObject Objeto(string name, Transform parent, Vector3 localPosition = default)
    {
        var objeto = new GameObject(name);
        objeto.transform.SetParent(parent);
        objeto.transform.localPosition = localPosition;
        return objeto;
    }

    /// <summary>
    /// Each call creates a separate object that holds just this one component.
    /// </summary>
    static T Novo<T>(string name, Transform parent) where T : Component, new() => Objeto(name, parent).AddComponent<T>();

    static GameObject Painel(string name, Transform parent)
    {
        GameObject painel = Objeto(name, parent);
        painel.SetActive(false);
        return painel;
    }

    /// <summary>Child 0 is the background and child 1 the fill.</summary>
    static RectTransform Barra(string name, Transform parent)
    {
        // The fill starts at 0. The background keeps the Image default of 1, so Tela prints
        // "Fundo: 1" and "Preenchimento: 0".
        GameObject barra = Objeto(name, parent);
        Novo<Image>("Fundo", barra.transform);
        Novo<Image>("Preenchimento", barra.transform).fillAmount = 0;
        // The cast holds because every GameObject is created with a RectTransform as its
        // transform.
        return (RectTransform)barra.transform;
    }

    static void Caixa(GameObject objeto, string tag, Vector3 size)
    {
        BoxCollider caixa = objeto.AddComponent<BoxCollider>();
        // The centre is raised by half the height, so the box sits on the object's position
        // instead of straddling it.
        caixa.center = new Vector3(0, size.y / 2, 0);
        caixa.size = size;
        objeto.tag = tag;
    }

    /// <summary>Sets a private [SerializeField] field, as Unity's scene loader does.</summary>
    static void Campo(object component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);

    static RecursosNecessariosUI Requisito(Item item, TipoRecurso tipo, int quantidade)
    {
        // The requirement is a component on the item's own object. The list it joins exists
        // because AddComponent fills null public List fields.
        RecursosNecessariosUI requisito = item.gameObject.AddComponent<RecursosNecessariosUI>();
        requisito.tipoRecurso = tipo;
        requisito.quantidade = quantidade;
        item.tarefas.tarefaReparo.listaRecursosNecessarios.Add(requisito);
        return requisito;
    }

    public static Recurso NovoRecurso(TipoRecurso tipo, int quantidade, Transform parent)
    {
        // Both the object and the sprite are named after the enum value, for example "Madeira",
        // and that is the name Tela prints in a slot.
        Recurso recurso = Novo<Recurso>(tipo.ToString(), parent);
        recurso.tipoRecurso = tipo;
        recurso.quantidade = quantidade;
        recurso.sprite = new Sprite { name = tipo.ToString() };
        return recurso;
    }

    /// <summary>The Recurso sits on a child, so destroying the pickup keeps it once collected.</summary>
    static void Coletavel(TipoRecurso tipo, int quantidade, Vector3 position)
    {
        GameObject coletavel = Objeto("Coletavel", null, position);
        // The Recurso goes on a child of the pickup, not on the pickup itself.
        coletavel.AddComponent<ItemColetavel>().recurso = NovoRecurso(tipo, quantidade, coletavel.transform);
    }

    /// <summary>
    /// Puts the player at (x,0,z) facing (dx,0,dz); the ray point stays 0.4 ahead, outside the collider,
    /// as the player's rotation would carry it.
    /// </summary>
    public void Ir(float x, float z, float dx = 0, float dz = 1)
    {
        // The direction is normalised. For example, Ir(0,0,3,4) gives frente (0.6,0,0.8) and
        // places the ray point at local (0.24,1,0.32). dx and dz must not both be 0: the scale
        // would be 1/0 and frente would be NaN.
        Vector3 frente = new Vector3(dx, 0, dz) * (1 / MathF.Sqrt(dx * dx + dz * dz));
        player.transform.position = new Vector3(x, 0, z);
        // The position is local to the player, so it moves with the player.
        player.ponto1RayCast.localPosition = new Vector3(0, 1, 0) + frente * 0.4f;
        player.ponto1RayCast.forward = frente;
    }

    /// <summary>Clicks slot n of the player's or the structure's panel, only while that panel is shown.</summary>
    public bool Clicar(bool daEstrutura, int n)
    {
        Transform slots = daEstrutura ? inventario.contentEstrutura : inventario.contentTransform;
        // Hidden panels and out-of-range indices give false without clicking. Every child under a
        // slots container is expected to carry a SlotInventarioUI.
        if (!slots.gameObject.activeInHierarchy || n < 0 || n >= slots.childCount) return false;
        slots.GetChild(n).GetComponent<SlotInventarioUI>().SelecionarSlot();
        return true;
    }

    public static void Esperar(float segundos)
    {
        // Frames run while t is below segundos, so wait 2 runs about 60 frames, give or take one
        // from float rounding. Zero or a negative value runs none.
        for (float t = 0; t < segundos; t += Passo) Loop.Frame(Passo);
    }

    /// <summary>What the screen shows: the active UI, then the player and the workstation's item.</summary>
    public string Tela()
    {
        var tela = new StringBuilder();
        // The UI comes first, filtered to active objects by Mostrar.
        Mostrar(canvas, 0, tela);
        Material material = item.GetComponent<MeshRenderer>().sharedMaterial;
        tela.AppendLine($"Player at {player.transform.position} facing {player.ponto1RayCast.forward}");
        tela.AppendLine($"Item {item.itemName}: isBroken {item.isBroken}, isPolished {item.isPolished}, isPainted {item.isPainted}, colour {Cor(material.GetColor("_BaseColor"))}, smoothness {material.GetFloat("_Smoothness")}; "
            + $"to paint {maquinaPintar.GetComponent<Animator>().GetBool("to paint")}, to polish {maquinaPolir.GetComponent<Animator>().GetBool("to polish")}");
        return tela.ToString();
    }

    static void Mostrar(Transform t, int nivel, StringBuilder tela)
    {
        // Checking activeSelf is enough because recursion stops at the first inactive object,
        // which prunes its whole subtree.
        if (!t.gameObject.activeSelf) return;
        string linha = t.name;
        SlotInventarioUI slot = t.GetComponent<SlotInventarioUI>();
        // A slot prints as one line with its sprite name and count, and its Qtd and Icone children
        // are not printed separately.
        if (slot != null) linha = $"slot {t.GetSiblingIndex()}: {slot.image.sprite?.name} x{slot.textQtd.text}";
        else if (t.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI text)
        {
            // Empty texts are skipped, so a hint that GameController has cleared disappears from
            // the output.
            if (text.text == "") return;
            linha += $": \"{text.text}\" {Cor(text.color)}";
        }
        else if (t.GetComponent<Image>() is Image image) linha += $": {image.fillAmount:0.##}";
        tela.AppendLine(new string(' ', 2 * nivel) + linha);
        if (slot == null) for (int i = 0; i < t.childCount; i++) Mostrar(t.GetChild(i), nivel + 1, tela);
    }

    /// <summary>
    /// Equality is exact per component, so a colour that is only close to green prints as raw RGBA.
    /// </summary>
    static string Cor(Color cor) =>
        cor.Equals(Color.green) ? "green" : cor.Equals(Color.red) ? "red" : cor.Equals(Color.white) ? "white" : cor.ToString();

    const string Ajuda = "commands: I | F | T | E (a key for one frame), click p N | click e N (slot N of the player's or the structure's panel), "
        + "wait S (seconds), go X Z [DX DZ] (player at X,0,Z facing DX,0,DZ), paint, polish, quit";

    static void Main()
    {
        // NewScene clears leftovers from any earlier scene before Montar builds this one.
        Loop.NewScene();
        Cena cena = Montar();
        // This first frame runs every Start, which sets statics such as
        // GameController.gameController and Player.player before anything is printed.
        Loop.Frame(Passo);
        Console.WriteLine(Ajuda);
        Console.Write(cena.Tela());
        string comando;
        // The loop ends when input ends, because ReadLine then returns null.
        while ((comando = Console.ReadLine()) != null)
        {
            // The command is lower-cased, so "Click E 2" and "click e 2" mean the same thing.
            string[] p = comando.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) continue;
            Console.WriteLine("> " + comando.Trim());
            // Invariant culture makes "0.5" parse the same way in every locale.
            float N(int i) => float.Parse(p[i], CultureInfo.InvariantCulture);
            try
            {
                switch (p[0])
                {
                    // The letter is parsed case-insensitively into KeyCode, for example "i"
                    // becomes KeyCode.I. The key counts as pressed for exactly this one frame,
                    // because the next Frame replaces Input.keysDown.
                    case "i": case "f": case "t": case "e": Loop.Frame(Passo, Enum.Parse<KeyCode>(p[0], true)); break;
                    case "click":
                        // Any side word other than "e" means the player's panel. A frame runs even
                        // when nothing was clicked.
                        if (!cena.Clicar(p[1] == "e", (int)N(2))) Console.WriteLine("no such slot shown");
                        Loop.Frame(Passo);
                        break;
                    case "wait": Esperar(N(1)); break;
                    case "go":
                        // With three or four words, any extra direction argument is ignored and
                        // the player faces +z.
                        if (p.Length >= 5) cena.Ir(N(1), N(2), N(3), N(4));
                        else cena.Ir(N(1), N(2));
                        Loop.Frame(Passo);
                        break;
                    // The flag is set directly on the machine, and one frame lets its scripts
                    // react before the screen is printed.
                    case "paint": cena.maquinaPintar.isPainted = true; Loop.Frame(Passo); break;
                    case "polish": cena.maquinaPolir.ligar = true; Loop.Frame(Passo); break;
                    case "quit": return;
                    // An unknown command only prints help and skips the screen.
                    default: Console.WriteLine(Ajuda); continue;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine(Ajuda);
                continue;
            }
            Console.Write(cena.Tela());
        }
    }
}
