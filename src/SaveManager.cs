/*
 * Saves, loads, erases, copies, imports and exports game progress, all stored in PlayerPrefs under
 * keys of the form "SaveFile" + file + "/field". SaveToFile packs globals from GameManager,
 * LevelManager and PlayerBehaviorWorldMap into short letter strings, and LoadSave resets those
 * globals and unpacks the same strings. ExportFile joins the stored fields with '_', puts a
 * CreateKey checksum in front and shrinks the result with CompressSaveCode. ImportFile reverses
 * those steps, checks the key and version, and writes the fields back. The "/exists" flag is
 * written last by every writer and is read first by LoadSave, CopyFile and ExportFile.
 */
using System.Collections.Generic;
using UnityEngine;

public class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Static, so it survives scene loads; Start uses it to autosave into the file last loaded.
    /// </summary>
    public static string currentSaveFile;

    public bool allowSaving = true;
    public string selectFileAction = "open";


    /// <summary>
    /// Clears currentSaveFile when saving is off, so later scenes have no file to autosave into
    /// until LoadSave sets one again.
    /// </summary>
    void Start()
    {
        selectFileAction = "open";
        if (allowSaving)
        {
            LevelData levelData = FindObjectOfType<LevelData>();
            // Saves only when the scene's LevelData has gamemode "reset" and a file was loaded
            // earlier.
            if (levelData != null && currentSaveFile != null && levelData.gamemode == "reset")
                SaveToFile(currentSaveFile);
        }
        else
            currentSaveFile = null;
    }

    /// <summary>
    /// Resets every saved global to new-game values first. If "/exists" is not 1, the method stops
    /// there, so a missing file loads as a fresh game.
    /// </summary>
    public void LoadSave(string file)
    {
        currentSaveFile = file;
        GameManager.powerupsHeld = new List<int>();
        GameManager.charactersUnlocked = new List<string>();
        GameManager.charactersUnlocked.Add("Mario");
        Settings.characterSelection[0] = "Mario";
        LevelManager.levels = null;
        GameManager.coins = 0;
        LevelManager.currentWorldMap = "World 1 Map";
        PlayerBehaviorWorldMap.spawnPos = Vector3.forward;
        GameManager.startingPowerup = new int[2];
        PopupMessage.showedTemplePopup = false;
        if (LevelManager.bonusLevels != null)
            foreach (LevelManager.BonusLevel b in LevelManager.bonusLevels)
                b.unlocked = false;
        if (PlayerPrefs.GetInt("SaveFile" + file + "/exists", 0) == 1)
        {
            string saveVersion = PlayerPrefs.GetString("SaveFile" + file + "/version", "v0.2.1");
            // Each character is parsed as one powerup id, which matches how SaveToFile
            // concatenates id.ToString().
            foreach (char p in PlayerPrefs.GetString("SaveFile" + file + "/powerupsHeld").ToCharArray())
                GameManager.powerupsHeld.Add(int.Parse(p.ToString()));
            foreach (char c in PlayerPrefs.GetString("SaveFile" + file + "/charactersUnlocked").ToCharArray())
            {
                switch (c)
                {
                    // Mario is already in the list from the reset above, so 'M' adds nothing.
                    case 'M': break;
                    case 'L':
                        GameManager.charactersUnlocked.Add("Luigi");
                        break;
                    case 't':
                        GameManager.charactersUnlocked.Add("Toad");
                        break;
                    case 'T':
                        GameManager.charactersUnlocked.Add("Toadette");
                        break;
                    case 'W':
                        GameManager.charactersUnlocked.Add("Wario");
                        break;
                    case 'w':
                        GameManager.charactersUnlocked.Add("Waluigi");
                        break;
                }
            }
            LevelManager.totalMoons = 0;
            // Rebuilds LevelManager.levels, which was set to null above, before statuses are
            // written into it.
            FindObjectOfType<LevelManager>().Initialize();
            string levelString = PlayerPrefs.GetString("SaveFile" + file + "/levelStatuses");
            string moonString = PlayerPrefs.GetString("SaveFile" + file + "/moonStatuses");
            int position = 0;
            int moonPosition = 0;

            // levelString holds one letter per entry of levelsToSave, in that order. moonString
            // holds one letter per moon, walked across the levels in the same order. For example,
            // "lc" with "ic" gives level 0 Locked with moon 0 uncollected, and level 1 Clear with
            // moon 0 collected.
            for (int l = 0; l < LevelManager.levelsToSave.Length; l++)
            {
                Level level = LevelManager.levels[LevelManager.levelsToSave[l]];
                if (levelString.Substring(position, 1) == "l")
                    level.status = Level.Status.Locked;
                else if (levelString.Substring(position, 1) == "i")
                    level.status = Level.Status.Incomplete;
                else if (levelString.Substring(position, 1) == "c")
                    level.status = Level.Status.Clear;
                else if (levelString.Substring(position, 1) == "u")
                    level.status = Level.Status.Used;
                else if (levelString.Substring(position, 1) == "r")
                    level.status = Level.Status.ReqMoons;
                position++;
                for (int m = 0; m < level.moons.Length; m++)
                {
                    level.moons[m] = moonString.Substring(moonPosition, 1) == "c";
                    moonPosition++;
                    // Any collected moon in a level whose scene name contains "Temple" marks the
                    // temple popup as already shown.
                    if (level.sceneName.Contains("Temple"))
                        if (!PopupMessage.showedTemplePopup && level.moons[m])
                            PopupMessage.showedTemplePopup = true;
                }
                // A status string shorter than levelsToSave leaves the remaining levels as
                // Initialize set them.
                if (position >= levelString.Length)
                    break;
            }

            GameManager.coins = PlayerPrefs.GetInt("SaveFile" + file + "/coins");
            GameManager.startingPowerup[0] = PlayerPrefs.GetInt("SaveFile" + file + "/p1Powerup");
            LevelManager.currentWorldMap = PlayerPrefs.GetString("SaveFile" + file + "/map", "World 1 Map");
            PlayerBehaviorWorldMap.spawnPos = new Vector3(PlayerPrefs.GetFloat("SaveFile" + file + "/mapX"), PlayerPrefs.GetFloat("SaveFile" + file + "/mapY"), PlayerPrefs.GetFloat("SaveFile" + file + "/mapZ"));

            // A missing key yields "l": the loop stops after the first bonus level, and every
            // bonus level stays locked as set above.
            string bonusLevelString = PlayerPrefs.GetString("SaveFile" + file + "/bonusLevelStatuses", "l");
            for (int l = 0; l < LevelManager.bonusLevels.Length; l++)
            {
                LevelManager.BonusLevel level = LevelManager.bonusLevels[l];
                if (bonusLevelString == "l" || bonusLevelString.Substring(l, 1) == "l")
                    level.unlocked = false;
                else
                {
                    level.unlocked = true;
                    if (bonusLevelString.Substring(l, 1) == "i")
                        level.type = ToadHouseController.Type.Mushroom;
                    else if (bonusLevelString.Substring(l, 1) == "c")
                        level.type = ToadHouseController.Type.OneUp;
                    else if (bonusLevelString.Substring(l, 1) == "u")
                        level.type = ToadHouseController.Type.Blade;
                    else if (bonusLevelString.Substring(l, 1) == "r")
                        level.type = ToadHouseController.Type.Mini;
                }
                // Stops when the string runs out, leaving later bonus levels locked.
                if (l + 1 >= bonusLevelString.Length)
                    break;
            }
        }
    }

    /// <summary>
    /// Writes every field and sets "/exists" to 1 last. LoadSave parses exactly these encodings.
    /// </summary>
    public void SaveToFile(string file)
    {
        PlayerPrefs.SetString("SaveFile" + file + "/version", "v0.2.1");
        string powerupsHeld = "";
        foreach (int id in GameManager.powerupsHeld)
            powerupsHeld += id.ToString();
        PlayerPrefs.SetString("SaveFile" + file + "/powerupsHeld", powerupsHeld);

        string charactersUnlocked = "";
        // Sorts the shared list in place with the default string comparer. Luigi, Mario, Toad,
        // Toadette, Waluigi and Wario all unlocked give "LMtTwW".
        GameManager.charactersUnlocked.Sort();
        foreach (string t in GameManager.charactersUnlocked)
        {
            if (t == "Mario")
                charactersUnlocked += "M";
            else if (t == "Luigi")
                charactersUnlocked += "L";
            else if (t == "Toad")
                charactersUnlocked += "t";
            else if (t == "Toadette")
                charactersUnlocked += "T";
            else if (t == "Wario")
                charactersUnlocked += "W";
            else if (t == "Waluigi")
                charactersUnlocked += "w";
        }
        PlayerPrefs.SetString("SaveFile" + file + "/charactersUnlocked", charactersUnlocked);

        string levelString = "";
        string moonString = "";
        // Example: a Locked level with no moons followed by a Clear level with moons [true, false]
        // gives levelString "lc" and moonString "ci".
        for (int l = 0; l < LevelManager.levelsToSave.Length; l++)
        {
            Level level = LevelManager.levels[LevelManager.levelsToSave[l]];
            Level.Status status = level.status;
            if (status == Level.Status.Locked)
                levelString += "l";
            else if (status == Level.Status.Incomplete)
                levelString += "i";
            else if (status == Level.Status.Clear)
                levelString += "c";
            else if (status == Level.Status.Used)
                levelString += "u";
            else if (status == Level.Status.ReqMoons)
                levelString += "r";
            foreach (bool moon in level.moons)
                moonString += moon ? "c" : "i";
        }
        PlayerPrefs.SetString("SaveFile" + file + "/levelStatuses", levelString);
        PlayerPrefs.SetString("SaveFile" + file + "/moonStatuses", moonString);

        PlayerPrefs.SetInt("SaveFile" + file + "/coins", GameManager.coins);
        PlayerPrefs.SetInt("SaveFile" + file + "/p1Powerup", GameManager.startingPowerup[0]);

        PlayerPrefs.SetString("SaveFile" + file + "/world", LevelManager.currentWorld);
        PlayerPrefs.SetString("SaveFile" + file + "/map", LevelManager.currentWorldMap);
        PlayerPrefs.SetFloat("SaveFile" + file + "/mapX", PlayerBehaviorWorldMap.spawnPos.x);
        PlayerPrefs.SetFloat("SaveFile" + file + "/mapY", PlayerBehaviorWorldMap.spawnPos.y);
        PlayerPrefs.SetFloat("SaveFile" + file + "/mapZ", PlayerBehaviorWorldMap.spawnPos.z);

        // Each unlocked bonus level is written as the letter of its type; each locked one as "l".
        // These letters overlap the level status letters but are read separately.
        string bonusLevelString = "";
        for (int l = 0; l < LevelManager.bonusLevels.Length; l++)
        {
            LevelManager.BonusLevel level = LevelManager.bonusLevels[l];
            if (level.unlocked)
            {
                switch (level.type)
                {
                    case ToadHouseController.Type.Mushroom:
                        bonusLevelString += "i";
                        break;
                    case ToadHouseController.Type.OneUp:
                        bonusLevelString += "c";
                        break;
                    case ToadHouseController.Type.Blade:
                        bonusLevelString += "u";
                        break;
                    case ToadHouseController.Type.Mini:
                        bonusLevelString += "r";
                        break;
                }
            }
            else
                bonusLevelString += "l";
        }
        PlayerPrefs.SetString("SaveFile" + file + "/bonusLevelStatuses", bonusLevelString);

        PlayerPrefs.SetInt("SaveFile" + file + "/exists", 1);
    }

    /// <summary>
    /// Sets "/exists" to 0 instead of deleting it, and LoadSave, CopyFile and ExportFile all treat
    /// 0 as no file.
    /// </summary>
    public void EraseFile(string file)
    {
        PlayerPrefs.DeleteKey("SaveFile" + file + "/version");
        PlayerPrefs.DeleteKey("SaveFile" + file + "/powerupsHeld");
        PlayerPrefs.DeleteKey("SaveFile" + file + "/charactersUnlocked");
        PlayerPrefs.DeleteKey("SaveFile" + file + "/levelStatuses");
        PlayerPrefs.DeleteKey("SaveFile" + file + "/moonStatuses");
        PlayerPrefs.DeleteKey("SaveFile" + file + "/coins");
        PlayerPrefs.DeleteKey("SaveFile" + file + "/p1Powerup");
        PlayerPrefs.DeleteKey("SaveFile" + file + "/world");
        PlayerPrefs.DeleteKey("SaveFile" + file + "/map");
        PlayerPrefs.DeleteKey("SaveFile" + file + "/mapX");
        PlayerPrefs.DeleteKey("SaveFile" + file + "/mapY");
        PlayerPrefs.DeleteKey("SaveFile" + file + "/mapZ");
        PlayerPrefs.DeleteKey("SaveFile" + file + "/bonusLevelStatuses");
        PlayerPrefs.SetInt("SaveFile" + file + "/exists", 0);
    }

    /// <summary>
    /// Copies raw stored values without parsing them. It does nothing when the source has no file,
    /// and it marks the destination as existing only after every field is written.
    /// </summary>
    public void CopyFile(string source, string destination)
    {
        if (PlayerPrefs.GetInt("SaveFile" + source + "/exists", 0) == 0)
            return;
        PlayerPrefs.SetString("SaveFile" + destination + "/version", PlayerPrefs.GetString("SaveFile" + source + "/version"));
        PlayerPrefs.SetString("SaveFile" + destination + "/powerupsHeld", PlayerPrefs.GetString("SaveFile" + source + "/powerupsHeld"));
        PlayerPrefs.SetString("SaveFile" + destination + "/charactersUnlocked", PlayerPrefs.GetString("SaveFile" + source + "/charactersUnlocked"));
        PlayerPrefs.SetString("SaveFile" + destination + "/levelStatuses", PlayerPrefs.GetString("SaveFile" + source + "/levelStatuses"));
        PlayerPrefs.SetString("SaveFile" + destination + "/moonStatuses", PlayerPrefs.GetString("SaveFile" + source + "/moonStatuses"));
        PlayerPrefs.SetInt("SaveFile" + destination + "/coins", PlayerPrefs.GetInt("SaveFile" + source + "/coins"));
        PlayerPrefs.SetInt("SaveFile" + destination + "/p1Powerup", PlayerPrefs.GetInt("SaveFile" + source + "/p1Powerup"));
        PlayerPrefs.SetString("SaveFile" + destination + "/world", PlayerPrefs.GetString("SaveFile" + source + "/world"));
        PlayerPrefs.SetString("SaveFile" + destination + "/map", PlayerPrefs.GetString("SaveFile" + source + "/map"));
        PlayerPrefs.SetFloat("SaveFile" + destination + "/mapX", PlayerPrefs.GetFloat("SaveFile" + source + "/mapX"));
        PlayerPrefs.SetFloat("SaveFile" + destination + "/mapY", PlayerPrefs.GetFloat("SaveFile" + source + "/mapY"));
        PlayerPrefs.SetFloat("SaveFile" + destination + "/mapZ", PlayerPrefs.GetFloat("SaveFile" + source + "/mapZ"));
        PlayerPrefs.SetString("SaveFile" + destination + "/bonusLevelStatuses", PlayerPrefs.GetString("SaveFile" + source + "/bonusLevelStatuses"));
        PlayerPrefs.SetInt("SaveFile" + destination + "/exists", 1);
    }

    /// <summary>
    /// Expected fields after decompressing and splitting on '_': 0 key, 1 version, 2 powerups, 3
    /// characters, 4 levels, 5 moons, 6 coins, 7 powerup, 8 map, 9 X, 10 Y or "i", and an optional
    /// 11 for bonus levels.
    /// </summary>
    public static void ImportFile(string import, string file)
    {
        import = UncompressSaveCode(import);
        string[] split = import.Split('_');
        // The key is checked against everything after it, starting at the first '_'. That is the
        // same text ExportFile hashed while field 0 was still empty. Only versions "020" and "021"
        // are accepted.
        if (CreateKey(import.Substring(split[0].Length)) != split[0] || (split[1] != "020" && split[1] != "021"))
            return;

        // Expands the "¢" prefix that ExportFile puts in place of "World ".
        if (split[8].Substring(0, 1) == "¢")
            split[8] = "World " + split[8].Substring(1);

        PlayerPrefs.SetString("SaveFile" + file + "/version", "v0.2.1");
        PlayerPrefs.SetString("SaveFile" + file + "/powerupsHeld", split[2]);
        PlayerPrefs.SetString("SaveFile" + file + "/charactersUnlocked", split[3]);
        PlayerPrefs.SetString("SaveFile" + file + "/levelStatuses", split[4]);
        PlayerPrefs.SetString("SaveFile" + file + "/moonStatuses", split[5]);
        PlayerPrefs.SetInt("SaveFile" + file + "/coins", int.Parse(split[6]));
        PlayerPrefs.SetInt("SaveFile" + file + "/p1Powerup", int.Parse(split[7]));
        PlayerPrefs.SetString("SaveFile" + file + "/map", split[8]);
        PlayerPrefs.SetFloat("SaveFile" + file + "/mapX", float.Parse(split[9]));
        // "i" stands for a spawn position with Z nonzero and is restored as Y 0, Z 1, which
        // matches Vector3.forward, the spawn LoadSave uses when nothing is saved.
        if (split[10] == "i")
        {
            PlayerPrefs.SetFloat("SaveFile" + file + "/mapY", 0f);
            PlayerPrefs.SetFloat("SaveFile" + file + "/mapZ", 1f);
        }
        else
        {
            PlayerPrefs.SetFloat("SaveFile" + file + "/mapY", float.Parse(split[10]));
            PlayerPrefs.SetFloat("SaveFile" + file + "/mapZ", 0f);
        }
        // Codes without field 11 get "l", which LoadSave reads as all bonus levels locked.
        PlayerPrefs.SetString("SaveFile" + file + "/bonusLevelStatuses", split.Length > 11 ? split[11] : "l");
        PlayerPrefs.SetInt("SaveFile" + file + "/exists", 1);
    }

    /// <summary>
    /// Returns null when the file does not exist.
    /// </summary>
    public static string ExportFile(string file)
    {
        if (PlayerPrefs.GetInt("SaveFile" + file + "/exists", 0) == 0)
            return null;

        List<string> export = new List<string>();
        // A placeholder for the key. It is filled only after the rest has been joined and hashed.
        export.Add("");
        export.Add("021");
        export.Add(PlayerPrefs.GetString("SaveFile" + file + "/powerupsHeld"));
        export.Add(PlayerPrefs.GetString("SaveFile" + file + "/charactersUnlocked"));
        export.Add(PlayerPrefs.GetString("SaveFile" + file + "/levelStatuses"));
        export.Add(PlayerPrefs.GetString("SaveFile" + file + "/moonStatuses"));
        export.Add(PlayerPrefs.GetInt("SaveFile" + file + "/coins").ToString());
        export.Add(PlayerPrefs.GetInt("SaveFile" + file + "/p1Powerup").ToString());
        export.Add(PlayerPrefs.GetString("SaveFile" + file + "/map"));
        export.Add(PlayerPrefs.GetFloat("SaveFile" + file + "/mapX").ToString());
        // Y is exported only when Z is 0; any other Z is written as "i", which ImportFile reads
        // back as Y 0, Z 1.
        if (PlayerPrefs.GetFloat("SaveFile" + file + "/mapZ", 0f) == 0f)
            export.Add(PlayerPrefs.GetFloat("SaveFile" + file + "/mapY").ToString());
        else
            export.Add("i");
        export.Add(PlayerPrefs.GetString("SaveFile" + file + "/bonusLevelStatuses"));
        if (export[8].Substring(0, 6) == "World ")
            export[8] = "¢" + export[8].Substring(6);

        string saveString = "";
        foreach (string s in export)
            saveString += s + "_";
        // Drops the trailing '_' added by the join loop.
        saveString = saveString.Substring(0, saveString.Length - 1);
        export[0] = CreateKey(saveString);

        saveString = "";
        foreach (string s in export)
            saveString += s + "_";
        saveString = saveString.Substring(0, saveString.Length - 1);
        return CompressSaveCode(saveString);
    }

    /// <summary>
    /// Produces six characters. The running hash is not reset between rounds, and p1, p2 and p3
    /// change after each round. Each step keeps the hash between 0 and p3 - 1, so the characters
    /// fall between code 33 and code 113.
    /// </summary>
    public static string CreateKey(string s)
    {
        int p1 = 1023;
        int p2 = 438;
        int p3 = 71;
        int hash = 0;
        string key = "";
        for (int a = 0; a < 6; a++)
        {
            foreach (char c in s)
            {
                hash += c * p1 + p2;
                hash %= p3;
            }
            // Character 95 is '_', the field separator, so it is swapped for "¢" to keep Split
            // from seeing an extra field.
            if (hash + 33 == 95)
                key += "¢";
            else
                key += ((char)(hash + 33)).ToString();
            p1 += 4;
            p2 -= 3;
            p3 += 2;
        }
        return key;
    }

    /// <summary>
    /// Two passes. First, each "ci" pair becomes "¡". Then each run of 2 to 33 equal characters
    /// becomes one marker character, code 190 + n, followed by the repeated character. For example,
    /// "iiii" becomes character 194 followed by 'i'. Runs longer than 33 are split into several
    /// runs.
    /// </summary>
    static string CompressSaveCode(string code)
    {
        string str = "";
        for (int a = 0; a < code.Length; a++)
        {
            if (a < code.Length - 1 && code[a] == 'c' && code[a + 1] == 'i')
            {
                str += "¡";
                a++;
            }
            else
                str += code[a];
        }
        code = str;

        str = "";
        for (int a = 0; a < code.Length; a++)
        {
            char c = code[a];
            int n = 1;
            while (a < code.Length - 1 && code[a + 1] == c && n < 33)
            {
                n++;
                a++;
            }
            if (n >= 2)
                str += ((char)(190 + n)).ToString();
            str += c;
        }
        return str;
    }

    /// <summary>
    /// Reverses CompressSaveCode. A character from 192 to 223 gives a count of code - 190, and the
    /// next character is repeated that many times. Then every code 161 ("¡") is expanded back to
    /// "ci".
    /// </summary>
    static string UncompressSaveCode(string code)
    {
        string str = "";
        for (int a = 0; a < code.Length; a++)
        {
            int n = 1;
            if (code[a] >= 192 && code[a] <= 223)
                n = code[a++] - 190;
            for (int b = 0; b < n; b++)
                str += code[a];
        }
        code = str;

        str = "";
        for (int a = 0; a < code.Length; a++)
            str += code[a] == 161 ? "ci" : code[a].ToString();
        return str;
    }
}
