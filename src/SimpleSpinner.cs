/*
 * Spins its object about the negative Z axis at Speed degrees per second.
 */
using UnityEngine;
public class SimpleSpinner : MonoBehaviour
{
    public float Speed = 360;

    void Update()
    {
        transform.Rotate(Vector3.back, Speed * Time.deltaTime);
    }
}
