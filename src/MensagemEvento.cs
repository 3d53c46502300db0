using UnityEngine;

public class MensagemEvento : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // The message removes itself after 3 seconds.
        Destroy(gameObject, 3);
    }

    // Update is called once per frame
    void Update()
    {
        // Eases 2% per frame toward y 300, so the speed depends on frame rate.
        transform.localPosition = Vector3.Lerp(transform.localPosition, new Vector3(0, 300, 0), 0.02f);
    }
}
