/*
 * Spins its object around its own up axis at rotSpeed degrees per second.
 */
using UnityEngine;

public class Particle_Zombie_Giddy : MonoBehaviour
{
    public int rotSpeed;

    private void Start()
    {

    }

    private void Update()
    {
        transform.Rotate(Vector3.up, this.rotSpeed * Time.deltaTime);
    }
}
