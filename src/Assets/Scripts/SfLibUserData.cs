/*
 * A static wrapper over PlayerPrefs. Every setter calls PlayerPrefs.Save right after writing, so
 * each value is flushed at once. Getters pass their defaults straight through.
 */
using UnityEngine;

public class SfLibUserData {

    public static string GetConfig (string name, string def) { return PlayerPrefs.GetString(name, def); }

    /// <summary>
    /// The integer is stored as text, with the default turned into a string as the fallback. Text
    /// that does not parse or overflows Int32, such as "abc", yields def.
    /// </summary>
    public static int GetConfigInt(string name, int def)
    {
        string c = SfLibUserData.GetConfig(name, "" + def);
        int res = def;

        try 
        {
            res = System.Convert.ToInt32(c);
        } 
        catch (System.OverflowException)
        {
            res = def;
        } 
        catch (System.FormatException)
        {
            res = def;
        }

        return res;
    }

    public static void SetConfig (string name, string val) 
    { 
	    PlayerPrefs.SetString(name, val);
	    PlayerPrefs.Save();      
	}

    public static void SetInt (string name, int val) 
    { 
	    PlayerPrefs.SetInt(name, val);
	    PlayerPrefs.Save();      
	}

	public static void SetFloat (string name, float val) 
    { 
	    PlayerPrefs.SetFloat(name, val);
	    PlayerPrefs.Save();      
	}

	public static void SetString(string name, string val) 
    { 
	    PlayerPrefs.SetString(name, val);
	    PlayerPrefs.Save();      
	}

	public static int GetInt (string name, int def) { return PlayerPrefs.GetInt(name, def); }
	public static int GetInt (string name) { return PlayerPrefs.GetInt(name); }

	public static float GetFloat(string name, float def) { return PlayerPrefs.GetFloat(name, def); }
	public static float GetFloat (string name) { return PlayerPrefs.GetFloat(name); }

	public static string GetString (string name, string def) { return PlayerPrefs.GetString(name, def); }
	public static string GetString (string name) { return PlayerPrefs.GetString(name); }

}
