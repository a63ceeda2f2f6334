/*
 * Reports whether this trigger overlaps any stage or character collider, counting enters against
 * exits so the flag stays true while any overlap remains.
 */
using UnityEngine;

public class GroundColliderController : MonoBehaviour
{
    [Header("Debug Only")]
    public bool isTouchingStage;
    int touchingCount;
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Stage") || collision.gameObject.CompareTag("Character"))
        {
            touchingCount++;
            isTouchingStage = true;
        }
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Stage") || collision.gameObject.CompareTag("Character"))
        {
            // With two overlaps, one exit leaves the count at 1, so the flag stays true.
            isTouchingStage = --touchingCount > 0;
        }
    }
}
