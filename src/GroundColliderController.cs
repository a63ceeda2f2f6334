using UnityEngine;

public class GroundColliderController : MonoBehaviour
{
    [Header("Debug Only")]
    public bool isTouchingStage;
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Stage") || collision.gameObject.CompareTag("Character"))
        {
            isTouchingStage = true;
        }
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Stage") || collision.gameObject.CompareTag("Character"))
        {
            isTouchingStage = false;
        }
    }
}
