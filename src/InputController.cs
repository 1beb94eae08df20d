/*
 * Maps the game actions jump, fire1, fire2, up, down, left, right, pause and item to lists of
 * Unity input names held in static lists. The first Refresh loads these lists from PlayerPrefs as
 * underscore-joined strings, and every later Refresh writes them back. Each frame, Update records
 * a press state per joystick axis. While a remap is pending, it binds the first newly pressed key,
 * mouse button or axis direction to the slot chosen through ChangeMapping. Game code queries
 * GetButtonDown, GetButton and GetAxis, which check mobile controls first and then every binding
 * in the action's list. GetFormattedMap turns a slot's binding into display text for the menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputController : MonoBehaviour
{
    /// <summary>
    /// Each list holds one binding per slot, and the slot index is changeMapping.x. The default
    /// strings give four slots per action.
    /// </summary>
    public static List<string> jumpInputs;
    public static List<string> fire1Inputs;
    public static List<string> fire2Inputs;

    public static List<string> upInputs;
    public static List<string> downInputs;
    public static List<string> leftInputs;
    public static List<string> rightInputs;

    public static List<string> pauseInputs;
    public static List<string> itemInputs;

    /// <summary>
    /// One entry per axis: index i-1 stands for "Axis i" and holds -2..2 as described in Update.
    /// </summary>
    static List<int> axisStates;
    /// <summary>
    /// Static, so loading runs once per run and later Refresh calls save instead.
    /// </summary>
    public static bool initiated = false;
    /// <summary>
    /// Vector2.left (-1, 0) means no remap is pending. Any other value is a slot to remap: x is the
    /// slot index and y picks the action, from -8 for item through 0 for left.
    /// </summary>
    static Vector2 changeMapping = Vector2.left;

    void Start()
    {
        // Every InputController calls Refresh on Start, so the first one loads the bindings and
        // each later one saves them.
        Refresh();
    }

    public void Refresh()
    {
        //Get all inputs present
        if (!initiated)
        {
            // Sets the ranges scanned elsewhere: joystick buttons 0..19, axes 1..12 and mouse
            // buttons 1..6.
            maxMappableButtonInput = 19;
            maxMappableAxisInput = 12;
            maxMappableMouseInput = 6;
            initiated = true;

            jumpInputs = new List<string>();
            fire1Inputs = new List<string>();
            fire2Inputs = new List<string>();
            upInputs = new List<string>();
            downInputs = new List<string>();
            leftInputs = new List<string>();
            rightInputs = new List<string>();
            pauseInputs = new List<string>();
            itemInputs = new List<string>();

            //Fetch saved inputs from player prefs, load defaults if not found
            foreach (string s in PlayerPrefs.GetString("InputController/jump", "z_l_joystick button 1_joystick button 2").Split('_'))
            {
                // Each saved string splits on '_' into slots. The default "z_l_joystick button
                // 1_joystick button 2" becomes four bindings, so no binding name can contain '_'.
                jumpInputs.Add(s);
            }
            foreach (string s in PlayerPrefs.GetString("InputController/fire1", "x_k_joystick button 0_joystick button 3").Split('_'))
            {
                fire1Inputs.Add(s);
            }
            foreach (string s in PlayerPrefs.GetString("InputController/fire2", "p_c_joystick button 6_joystick button 7").Split('_'))
            {
                fire2Inputs.Add(s);
            }

            foreach (string s in PlayerPrefs.GetString("InputController/up", "w_up_+Axis 2_+Axis 6").Split('_'))
            {
                upInputs.Add(s);
            }
            foreach (string s in PlayerPrefs.GetString("InputController/down", "s_down_-Axis 2_-Axis 6").Split('_'))
            {
                downInputs.Add(s);
            }
            foreach (string s in PlayerPrefs.GetString("InputController/left", "a_left_-Axis 1_-Axis 5").Split('_'))
            {
                leftInputs.Add(s);
            }
            foreach (string s in PlayerPrefs.GetString("InputController/right", "d_right_+Axis 1_+Axis 5").Split('_'))
            {
                rightInputs.Add(s);
            }

            // "none" fills an empty slot. It is never queried as a key and shows as blank in the
            // menu.
            foreach (string s in PlayerPrefs.GetString("InputController/pause", "escape_=_joystick button 9_none").Split('_'))
            {
                pauseInputs.Add(s);
            }
            foreach (string s in PlayerPrefs.GetString("InputController/item", "-_none_joystick button 8_none").Split('_'))
            {
                itemInputs.Add(s);
            }

            //Bulk list of all not-included inputs
            string[] extraInputs = new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z", "up", "down", "left", "right", "space", "enter", ",", ".", "/", ";", "tab", "left alt", "right alt", "left ctrl", "right ctrl", "escape", "-", "=", "left shift", "right shift" };
            // allMappableInputs is both the set of key names scanned during a remap and the filter
            // that decides which names get passed to Input.GetKey and Input.GetKeyDown.
            foreach (string s in extraInputs)
            {
                allMappableInputs.Add(s);
            }
            for (int i = 0; i <= 9; i++)
            {
                // Adds the digit keys "0".."9" and the bracketed keypad names "[0]".."[9]".
                allMappableInputs.Add(i.ToString());
                allMappableInputs.Add("[" + i.ToString() + "]");
            }

            //Additional inputs (depends on system)
            for (int i = 0; i <= maxMappableButtonInput; i++)
            {
                // Adds "joystick button 0" through "joystick button 19", twenty names, because the
                // loop is inclusive.
                allMappableInputs.Add("joystick button " + i);
            }
            //All axis and mouse are handled separately

            axisStates = new List<int>();
            for (int i = 0; i < maxMappableAxisInput; i++)
            {
                // Every axis starts in state 0, released.
                axisStates.Add(0);
            }
        }
        else
        {
            //Saves current inputs on scene change
            SaveInputs(jumpInputs, "InputController/jump");
            // Runs on every Refresh after the first, so the current bindings are written to the
            // same keys they were read from.
            SaveInputs(fire1Inputs, "InputController/fire1");
            SaveInputs(fire2Inputs, "InputController/fire2");

            SaveInputs(upInputs, "InputController/up");
            SaveInputs(downInputs, "InputController/down");
            SaveInputs(leftInputs, "InputController/left");
            SaveInputs(rightInputs, "InputController/right");

            SaveInputs(pauseInputs, "InputController/pause");
            SaveInputs(itemInputs, "InputController/item");
        }
    }

    void SaveInputs(List<string> inputs, string key)
    {
        // Joins the list with '_', the reverse of the Split in Refresh; ["z", "l"] becomes "z_l".
        string compress = "";
        foreach (string s in inputs)
        {
            if (compress.Length > 0)
                compress += "_";
            compress += s;
        }
        PlayerPrefs.SetString(key, compress);
    }

    /// <summary>
    /// Stay 0 until the first Refresh, so before that Update's axis loop runs zero times.
    /// </summary>
    static int maxMappableButtonInput = 0;
    static int maxMappableAxisInput = 0;
    static int maxMappableMouseInput = 0;
    static List<string> allMappableInputs = new List<string>();

    void Update()
    {
        //Reads axis input states
        for (int i = 1; i <= maxMappableAxisInput; i++)
        {
            // Needs axes named "Axis 1" to "Axis 12" to be defined in Unity's Input Manager.
            int state = axisStates[i - 1];
            float axInput = Input.GetAxisRaw("Axis " + i.ToString());
            //States: -2 = still -, -1 = just now -, 0 = nothing, 1 = just now +, 2 = still +
            if (axInput < -.5f)
                state = state < 0 ? -2 : -1;
            else if (axInput > .5)
                state = state > 0 ? 2 : 1;
            else
                state = 0;
            // Pushing a stick to 0.8 for three frames gives 1, 2, 2, and releasing gives 0.
            // Swinging straight from + to - gives -1, because the old state was not negative.
            axisStates[i-1] = state;
        }

        //Change mapping sequences
        if (changeMapping != Vector2.left)
        {
            //Checks for Input.GetKeyDown results corresponding to allMappableInputs
            foreach (string key in allMappableInputs)
            {
                // The first match wins. AddNewMapping resets changeMapping, so any later input in
                // this frame binds nothing.
                if (Input.GetKeyDown(key))
                {
                    AddNewMapping(key);
                    break;
                }
            }

            //Separate mouse checks
            for (int i = 1; i <= maxMappableMouseInput; i++)
            {
                // Starts at 1, so a left click (mouse 0) is never bound; it cancels the remap
                // below instead.
                if (Input.GetMouseButtonDown(i))
                {
                    AddNewMapping("mouse " + i.ToString());
                    break;
                }
            }

            //Separate axis checks
            for (int i = 1; i <= maxMappableAxisInput; i++)
            {
                // Only states ±1, a crossing made in this very frame, bind. A stick already held
                // when the remap began binds nothing until it is released and pushed again.
                if (axisStates[i - 1] == 1)
                {
                    AddNewMapping("+Axis " + i.ToString());
                    break;
                }
                else if (axisStates[i - 1] == -1)
                {
                    AddNewMapping("-Axis " + i.ToString());
                    break;
                }
            }

            //Cancel on left-click
            if (Input.GetMouseButtonDown(0))
            {
                // Left click ends the remap without changing any slot.
                changeMapping = Vector2.left;
                MenuPanel.currentSelection = null;
            }

            //Clear on backspace/delete
            if (Input.GetKeyDown("backspace") || Input.GetKeyDown("delete"))
            {
                // "backspace" and "delete" are not in allMappableInputs, so only this check reacts
                // to them and stores "none" in the slot.
                AddNewMapping("none");
            }

            //Update the selection of the MenuPanel if it exists
            FindObjectOfType<MenuPanel>().ResetSelection();
        }
    }


    /// <summary>
    /// Stores key in slot x of the list picked by y, then ends the remap. x must be a valid index
    /// for that list.
    /// </summary>
    void AddNewMapping(string key)
    {
        // A second input in the frame that ended remapping is ignored.
        if (changeMapping == Vector2.left) return;
        //Decides which list to add mapping to
        switch (changeMapping.y)
        {
            // Codes: -8 item, -7 pause, -6 fire2, -5 fire1, -4 jump, -3 down, -2 up, -1 right, 0
            // left. GetFormattedMap uses the same table.
            case -8:
                itemInputs[(int)changeMapping.x] = key;
                break;
            case -7:
                pauseInputs[(int)changeMapping.x] = key;
                break;

            case -6:
                fire2Inputs[(int)changeMapping.x] = key;
                break;
            case -5:
                fire1Inputs[(int)changeMapping.x] = key;
                break;
            case -4:
                jumpInputs[(int)changeMapping.x] = key;
                break;

            case -3:
                downInputs[(int)changeMapping.x] = key;
                break;
            case -2:
                upInputs[(int)changeMapping.x] = key;
                break;
            case -1:
                rightInputs[(int)changeMapping.x] = key;
                break;
            case 0:
                leftInputs[(int)changeMapping.x] = key;
                break;
            default:
                // For an unknown y nothing is stored, yet the remap still ends below.
                Debug.Log("Button y position not defined");
                break;
        }
        changeMapping = Vector2.left;
        MenuPanel.currentSelection = null;
    }

    //Returns text for inputs with additional hints
    public static string GetFormattedMap(Vector2 position)
    {
        // Reads slot x of the list picked by y, then shortens long names. "joystick button 7"
        // becomes "BUTTON 7", while a two-digit button such as "joystick button 12" becomes "BTTN
        // 12". An unknown y leaves the string empty.
        string s = "";
        
        switch (position.y)
        {
            case -8:
                s = itemInputs[(int)position.x];
                break;
            case -7:
                s = pauseInputs[(int)position.x];
                break;

            case -6:
                s = fire2Inputs[(int)position.x];
                break;
            case -5:
                s = fire1Inputs[(int)position.x];
                break;
            case -4:
                s = jumpInputs[(int)position.x];
                break;

            case -3:
                s = downInputs[(int)position.x];
                break;
            case -2:
                s = upInputs[(int)position.x];
                break;
            case -1:
                s = rightInputs[(int)position.x];
                break;
            case 0:
                s = leftInputs[(int)position.x];
                break;
            default:
                Debug.Log("Button y position not defined");
                break;
        }

        //Map reading and replacing
        if (s.Length > 6 && s.Substring(0, 4) == "joys")
        {
            //joystick x
            if (s.Split(' ')[2].Length < 2)
                s = "BUTTON " + s.Split(' ')[2];
            else
                s = "BTTN " + s.Split(' ')[2];
            
        }
        else if (s.Length > 6 && s.Substring(0, 4) == "left")
        {
            // "left shift" becomes "L. shift", which is upper-cased below to "L. SHIFT". Plain
            // "left" is only four characters and passes through as "LEFT".
            s = "L. " + s.Split(' ')[1];
        }
        else if (s.Length > 6 && s.Substring(0, 5) == "right")
        {
            // "right ctrl" becomes "R. ctrl". The length check keeps plain "right" unchanged.
            s = "R. " + s.Split(' ')[1];
        }
        else if(s == "mouse 0")
        {
            // Only mouse 0 and 1 get special names; "mouse 3" is just upper-cased.
            s = "L. CLICK";
        }
        else if(s == "mouse 1")
        {
            s = "R. CLICK";
        }
        else if(s.Length > 6 && s.Substring(1, 4) == "Axis")
        {
            //Displays as the corresponding axis
            if(s.Substring(6)=="1")
            {
                // Substring(6) is the axis number after "±Axis ". "+Axis 1" shows as "+X AXIS",
                // "-Axis 2" as "-Y AXIS", and "+Axis 5" as "+5 AXIS".
                s = s.Substring(0, 1) + "X AXIS";
            }
            else if (s.Substring(6) == "2")
            {
                s = s.Substring(0, 1) + "Y AXIS";
            }
            else
            {
                s = s.Substring(0, 1) + s.Substring(6) + " AXIS";
            }
        }


        // An empty slot shows as nothing. Everything else gets the centre-alignment tag used by
        // the text display.
        if (s == "none")
            s = "";
        else
        {
            //Align center and set caps
            s = "{align=center}" + s.ToUpper();
        }

        //Red color indicates that we are currently mapping this button
        if(changeMapping == position)
        {
            // While this slot is being remapped it is shown in red, and an empty slot shows "?" so
            // the player can see which one is waiting.
            s = s == "" ? "?" : s;
            s = "{color=*/Red}" + s;
        }

        return s;
    }


    public static void ChangeMapping(Vector2 position)
    {
        // Starts a remap. Update then binds the next new input it detects while this is set.
        changeMapping = position;
    }


    //Button simulation
    public static bool GetButtonDown(string s)
    {
        // Lower-casing lets callers pass "Jump" or "jump".
        s = s.ToLower();

        //FOR MOBILE (CUSTOM FUNC)
        switch (s)
        {
            case "jump":
                // When mobile controls exist, a button in the Pressed state counts first.
                // Otherwise, or if it is not pressed, the mapped inputs decide.
                if (MobileControls.instance != null)
                    if (MobileControls.instance.aButton.state == MobileButton.ButtonState.Pressed)
                        return true;
                return GetButtonDownCase(jumpInputs);

            case "fire1":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.bButton.state == MobileButton.ButtonState.Pressed)
                        return true;
                return GetButtonDownCase(fire1Inputs);

            case "fire2":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.zButton.state == MobileButton.ButtonState.Pressed)
                        return true;
                return GetButtonDownCase(fire2Inputs);


            case "up":
                // For directions the mobile test needs the joystick's VerticalF or HorizontalF to
                // equal exactly ±1.
                if (MobileControls.instance != null)
                    if (MobileControls.instance.joystick.VerticalF == 1)
                        return true;
                return GetButtonDownCase(upInputs);

            case "down":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.joystick.VerticalF == -1)
                        return true;
                return GetButtonDownCase(downInputs);

            case "left":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.joystick.HorizontalF == -1)
                        return true;
                return GetButtonDownCase(leftInputs);

            case "right":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.joystick.HorizontalF == 1)
                        return true;
                return GetButtonDownCase(rightInputs);


            case "pause":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.pauseButton.state == MobileButton.ButtonState.Pressed)
                        return true;
                return GetButtonDownCase(pauseInputs);

            case "item":
                // Item has no mobile button, so only the mapped inputs are checked.
                return GetButtonDownCase(itemInputs);

            default:
                // Unknown action names return false instead of failing.
                return false;
        }
    }

    public static bool GetButton(string s)
    {
        // Same dispatch as GetButtonDown, but any mobile button state above its zero value counts
        // as held.
        s = s.ToLower();

        //FOR MOBILE (CUSTOM FUNC)
        switch (s)
        {
            case "jump":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.aButton.state > 0)
                        return true;
                return GetButtonCase(jumpInputs);

            case "fire1":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.bButton.state > 0)
                        return true;
                return GetButtonCase(fire1Inputs);

            case "fire2":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.zButton.state > 0)
                        return true;
                return GetButtonCase(fire2Inputs);


            case "up":
                // Any non-zero mobile stick deflection in the asked direction counts as held,
                // unlike GetButtonDown's exact ±1 test.
                if (MobileControls.instance != null)
                    if (MobileControls.instance.joystick.Vertical > 0)
                        return true;
                return GetButtonCase(upInputs);

            case "down":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.joystick.Vertical < 0)
                        return true;
                return GetButtonCase(downInputs);

            case "left":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.joystick.Horizontal < 0)
                        return true;
                return GetButtonCase(leftInputs);

            case "right":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.joystick.Horizontal > 0)
                        return true;
                return GetButtonCase(rightInputs);


            case "pause":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.pauseButton.state > 0)
                        return true;
                return GetButtonCase(pauseInputs);

            case "item":
                return GetButtonDownCase(itemInputs);

            default:
                return false;
        }
    }


    //-1 to 1
    public static float GetAxis(string axis)
    {
        // A non-zero mobile stick value wins outright. Otherwise the mapped bindings decide, with
        // left and down on the negative side.
        switch(axis.ToLower())
        {
            //FOR MOBILE (CUSTOM FUNC)
            case "horizontal":
                if(MobileControls.instance != null)
                    if (MobileControls.instance.joystick.Horizontal != 0)
                        return MobileControls.instance.joystick.Horizontal;
                return GetAxisCase(leftInputs, rightInputs);

            case "vertical":
                if (MobileControls.instance != null)
                    if (MobileControls.instance.joystick.Vertical != 0)
                        return MobileControls.instance.joystick.Vertical;
                return GetAxisCase(downInputs, upInputs);

            default:
                // Unknown axis names give 0.
                return 0;
        }
    }

    //Handle axis inputs
    static bool GetButtonDownCase(List<string> inputs)
    {
        //CHECK INPUTS
        foreach (string s in inputs)
        {
            // Axis bindings look like "+Axis 3": characters 1-4 spell "Axis" and Substring(6) is
            // the number, which maps to axisStates[2]. Down means the state is exactly ±1, a
            // crossing made this frame.
            if (s.Length > 6 && s.Substring(1, 4) == "Axis")
            {
                if (s.StartsWith("+") && axisStates[int.Parse(s.Substring(6)) - 1] == 1)
                    return true;
                else if (s.StartsWith("-") && axisStates[int.Parse(s.Substring(6)) - 1] == -1)
                    return true;
            }
            else
            {
                // The Contains check means names outside the list, such as "none", are never
                // passed to Input.GetKeyDown.
                if(allMappableInputs.Contains(s) && Input.GetKeyDown(s))
                    return true;
                // "mouse 1" is read as mouse button 1.
                if(s.Length >= 6 && s.Substring(0,5) == "mouse" && Input.GetMouseButtonDown(int.Parse(s.Substring(6))))
                    return true;
            }
        }
        // Returns true on the first matching binding; false when none of the slots fire.
        return false;
    }
    static bool GetButtonCase(List<string> inputs)
    {
        //CHECK INPUTS
        foreach (string s in inputs)
        {
            if (s.Length > 6 && s.Substring(1, 4) == "Axis")
            {
                // Held covers both the crossing frame and later frames, so any state of ±1 or
                // beyond counts.
                if (s.StartsWith("+") && axisStates[int.Parse(s.Substring(6)) - 1] >= 1)
                    return true;
                else if (s.StartsWith("-") && axisStates[int.Parse(s.Substring(6)) - 1] <= -1)
                    return true;
            }
            else
            {
                if (allMappableInputs.Contains(s) && Input.GetKey(s))
                    return true;
                if (s.Length >= 6 && s.Substring(0, 5) == "mouse" && Input.GetMouseButton(int.Parse(s.Substring(6))))
                    return true;
            }
        }
        return false;
    }
    static float GetAxisCase(List<string> neg, List<string> pos)
    {
        // Takes the first active binding on the negative list and subtracts its raw magnitude.
        // "-Axis 1" at -0.7 gives a = -0.7, and the Abs lets a "+Axis" bound here still push
        // negative.
        float a = 0;
        //GET NEGATIVE INPUT
        foreach(string s in neg)
        {
            if (s.Length > 6 && s.Substring(1, 4) == "Axis")
            {
                if (s.StartsWith("+") && axisStates[int.Parse(s.Substring(6)) - 1] >= 1)
                {
                    a -= Mathf.Abs(Input.GetAxisRaw(s.Substring(1)));
                    break;
                }
                else if (s.StartsWith("-") && axisStates[int.Parse(s.Substring(6)) - 1] <= -1)
                {
                    a -= Mathf.Abs(Input.GetAxisRaw(s.Substring(1)));
                    break;
                }
            }
        }
        // Anything weaker than 0.25 is dropped. If no axis gave a value, any held binding in the
        // list, whether key, mouse or axis, then counts as a full -1.
        if (a > -.25f)
            a = 0;
        //Backup button input
        if (a == 0 && InputController.GetButtonCase(neg))
            a = -1;

        //GET POSITIVE INPUT
        float b = 0;
        foreach (string s in pos)
        {
            if (s.Length > 6 && s.Substring(1, 4) == "Axis")
            {
                if (s.StartsWith("+") && axisStates[int.Parse(s.Substring(6)) - 1] >= 1)
                {
                    b += Mathf.Abs(Input.GetAxisRaw(s.Substring(1)));
                    break;
                }
                else if (s.StartsWith("-") && axisStates[int.Parse(s.Substring(6)) - 1] <= -1)
                {
                    b += Mathf.Abs(Input.GetAxisRaw(s.Substring(1)));
                    break;
                }
            }
        }
        // Mirrors the negative side: a positive axis value of at least 0.25, or otherwise +1 from
        // any held binding.
        if (b < .25f)
            b = 0;
        //Backup button input
        if (b == 0 && InputController.GetButtonCase(pos))
            b = 1;

        // The two sides are summed, so opposing inputs cancel. Left held (-1) plus a stick right
        // at 0.8 gives -0.2.
        return a + b;
    }
}
