/*
 * Keeps two hidden modes in statics shared across scenes and applies them on Start by unlocking
 * and selecting Luigi for every slot, turning player cameras 180 degrees, or hiding tilemap
 * renderers. Only when acceptTriggers is set does it watch typed letters to toggle a mode, which
 * takes effect at a later Start.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class SecretSettings : MonoBehaviour
{
    public bool acceptTriggers;
    /// <summary>
    /// Static, so the defaults are set once per run and toggles persist across scenes.
    /// </summary>
    private static bool initializedModes;
    private static bool invisiblocks;
    public static bool luigiMode;

    void Start()
    {
        if(!initializedModes){
            invisiblocks = false;
            // Luigi mode starts on only when the local month and day match this string.
            luigiMode = System.DateTime.Now.ToString("MM/dd") == "04/01";
            initializedModes = true;
        }
        if(luigiMode){
            if(!GameManager.charactersUnlocked.Contains("Luigi")) GameManager.charactersUnlocked.Add("Luigi");
            foreach(var cam in GameObject.FindGameObjectsWithTag("PlayerCam")){
                cam.transform.localEulerAngles = new Vector3(0, 180, 0);
            }
            for(int i = 0; i < Settings.characterSelection.Count; i++){
                Settings.characterSelection[i] = "Luigi";
            }
        }
        if(invisiblocks){
            foreach(var t in FindObjectsOfType<TilemapRenderer>()){
                t.enabled = false;
            }
        }
        // Disabling stops Update, so no keys are tracked here.
        if(!acceptTriggers){
            this.enabled = false;
        }
    }

    // Update is called once per frame
    string input = "";
    void Update()
    {
        // Codes 97 through 122 are lowercase a to z, and each letter pressed this frame is
        // appended.
        for(int i = 97; i <= 122; i++){
            string str = $"{((char)i)}";
            if(Input.GetKeyDown(str)){
                input += str;
            }
        }
        // If both words are present, only luigi toggles because it is checked first.
        if(input.Contains("luigi")){
            luigiMode = !luigiMode;
            AudioManager.instance.PlaySound("BigCoin");
            input = "";
        } else if(input.Contains("invis")){
            invisiblocks = !invisiblocks;
            AudioManager.instance.PlaySound("BigCoin");
            input = "";
        } else if(input.Length > 50){
            input = input.Substring(42);
        }
    }
}
