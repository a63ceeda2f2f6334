/*
 * Bobs the object between its start position and verticalSineHeight above it, using Unity's
 * Time.time so player rewinds never move it.
 */
using UnityEngine;

public class StageMover : MonoBehaviour
{
    public float verticalSineHeight = 1; //Height from top to bottom
    public float verticalSinFrequency = 1;
    Vector3 originalPosition;

    private void Awake()
    {
        originalPosition = transform.position;
    }

    void Update()
    {
        transform.position = originalPosition + new Vector3(0, (Mathf.Sin(Time.time * verticalSinFrequency) * 0.5f + 0.5f) * verticalSineHeight, 0);
    }
}
