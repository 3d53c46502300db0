/*
 * A pickup in the world: each frame it looks for a Player-tagged collider within 1 unit and shows
 * a collect prompt. On E it hands its recurso to the player's Inventario and destroys itself.
 */
using UnityEngine;

public class ItemColetavel : MonoBehaviour
{
    public Recurso recurso;
    
    void Start()
    {
    }
    void Update()
    {
        // This radius matches the blue gizmo drawn when the object is selected.
        Collider[] objColididos = Physics.OverlapSphere(transform.position, 1);
        foreach (Collider obj in objColididos)
        {
            if (obj.tag == "Player")
            {
               
                GameController.gameController.EnviarMensagemRegra("Aperte E para coletar " + recurso.name);
                if (Input.GetKeyDown(KeyCode.E))
                {
                    Player.player.GetComponent<Inventario>().AdicionarItemInventario(recurso, false);
                    GameController.gameController.EnviarMensagemEvento("Coletou "+recurso.quantidade+" "+recurso.name, Color.green);

                    Destroy(gameObject);
                }
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, 1);
    }
}
