using TMPro;
using UnityEngine;

/// <summary>
/// Shared prefabs and the on-screen hints and event messages.
/// </summary>
public class GameController : MonoBehaviour
{
    /// <summary>
    /// Set in Start, as Inventario.inventario is.
    /// </summary>
    public static GameController gameController;
    public GameObject slotInventarioUIPrefab;
    public Sprite spriteTeste;

    [Header("Mensagens")]
    public TextMeshProUGUI textMensagemRegra;
    public TextMeshProUGUI textMensagemRegraEstrutura;
    public GameObject mensagemEventoPrefab;
    public Transform contentMensagemEvento;
    private float timerMensagemRegra;
    private float timerMensagemRegraEstrutura;

    void Start()
    {
        gameController = this;
    }

    /// <summary>
    /// Hints are sent every frame while they apply, so each clears half a second after its calls stop.
    /// </summary>
    void Update()
    {
        timerMensagemRegra += Time.deltaTime;
        timerMensagemRegraEstrutura += Time.deltaTime;
        if (timerMensagemRegra >= 0.5f) textMensagemRegra.text = "";
        if (timerMensagemRegraEstrutura >= 0.5f) textMensagemRegraEstrutura.text = "";
    }

    public void EnviarMensagemRegra(string mensagem)
    {
        textMensagemRegra.text = mensagem;
        timerMensagemRegra = 0;
    }

    public void EnviarMensagemRegraEstrutura(string mensagem)
    {
        textMensagemRegraEstrutura.text = mensagem;
        timerMensagemRegraEstrutura = 0;
    }

    /// <summary>
    /// The message's MensagemEvento floats it up and destroys it.
    /// </summary>
    public void EnviarMensagemEvento(string mensagem, Color cor)
    {
        TextMeshProUGUI textUI = Instantiate(mensagemEventoPrefab, contentMensagemEvento).GetComponent<TextMeshProUGUI>();
        textUI.text = mensagem;
        textUI.color = cor;
    }
}
