using System.Collections.Generic;
using UnityEngine;

public class ConditionalActivator : MonoBehaviour
{
    public List<ConditionalPart> parts;

    [System.Serializable]
    public class ConditionalPart
    {
        public GameObject part;
        public string gamestyleMatch;
        public bool invertGamestyleMatch;

    }


    void Start()
    {
        foreach (ConditionalPart p in parts)
        {
            bool active = true;

            // An empty match always activates the part. Otherwise it is a comma list, and the
            // appended comma lets the last entry match the same ",style," pattern, so "a,b" becomes
            // ",a,b," and matches b but not a tail of another entry. Invert flips the result.
            if (p.gamestyleMatch != "")
            {
                p.gamestyleMatch += ",";
                if (("," + p.gamestyleMatch.ToLower()).Contains("," + GameManager.gamestyle.ToLower() + ","))
                {
                    active &= !p.invertGamestyleMatch;
                }
                else
                {
                    active &= p.invertGamestyleMatch;
                }
                Debug.Log(p.gamestyleMatch);
                Debug.Log(active);
            }

            if (active)
            {
                p.part.SetActive(true);
            }
            else
            {
                // Parts that do not match are destroyed, not just hidden.
                Destroy(p.part);
            }
        }
        this.enabled = false;
    }
}
