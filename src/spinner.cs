/*
 * Rotates this object about its local z axis at speed degrees per second.
 */
using UnityEngine;

public class spinner : MonoBehaviour
{
    [SerializeField] float speed;
    void Update()
    {
        transform.Rotate(Vector3.forward, speed * Time.deltaTime);
    }
}
