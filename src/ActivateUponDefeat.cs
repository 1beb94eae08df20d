/*
 * Activates the payload and disables itself once every target is gone or has a non-alive
 * EntityController.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActivateUponDefeat : MonoBehaviour
{

    public List<GameObject> targets;

    public GameObject payload;

    // Update is called once per frame
    void Update()
    {
        if (targets.Count == 0)
        {
            payload.SetActive(true);
            enabled = false;
            return;
        }

        // i advances only when a target is kept, so the element shifted into slot i is still
        // checked.
        for(int i = 0; i < targets.Count; )
        {
            GameObject go = targets[i];

            if (go == null || (go.GetComponent<EntityController>() != null && !go.GetComponent<EntityController>().alive)) targets.RemoveAt(i);
            else i++;
            
        }
    }
}
