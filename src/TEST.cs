/*
 * Editor context-menu helpers that collect and deactivate every active object named "Plane (1)",
 * and then reactivate the collected ones.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

using UnityEngine.UI;

public class TEST : MonoBehaviour
{
    [SerializeField]
    private GameObject[] BaseMap = new GameObject[0];

    int i = 0;
    [ContextMenu("Reset")] void Reset()
    {
        BaseMap = new GameObject[0];
    }
    [ContextMenu("InActivateBaseMap")] void InActivateBasemap()
    {




        BaseMap = new GameObject[0];
        i = 0;
        BaseMap = BaseMap.Concat(new GameObject[1] { GameObject.Find("Plane (1)") }).ToArray();
        // GameObject.Find skips inactive objects, so each pass finds another object of the same
        // name; the loop ends when Find returns null, and that null stays as the last element.
        while (BaseMap[i])
        {

            BaseMap[i].SetActive(false);
            i++;
            BaseMap = BaseMap.Concat(new GameObject[1] { GameObject.Find("Plane (1)") }).ToArray();

        }
    }
    [ContextMenu("ActivateBaseMap")] void ActivateBasemap()
    {
        // Stops one before the end so that the trailing null is skipped.
        for (int i = 0; i < BaseMap.Length - 1; i++)
        {
            BaseMap[i].SetActive(true);
        }
    }
}
