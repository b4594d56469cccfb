/*
 * Turns off automatic physics stepping once, when the scene starts.
 */
using UnityEngine;


public class SystemConfiguration : MonoBehaviour
{
    void Start()
    {
        Physics.autoSimulation = false;
    }
}
