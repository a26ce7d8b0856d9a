/*
 * Spins the object every frame around its local axes at rotateX, rotateY and rotateZ degrees per
 * second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    [Header("Rotación por segundo")]
    public float rotateX;
    public float rotateY;
    public float rotateZ;

    void Update()
    {
        transform.Rotate(
            rotateX * Time.deltaTime,
            rotateY * Time.deltaTime,
            rotateZ * Time.deltaTime
        );
    }
}
