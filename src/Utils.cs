/*
 * Holds the powerup enum and text codec helpers built on a 64-digit alphabet of 0-9, @-Z and `-z.
 * Numbers are written most significant digit first, signed values in a two's-complement style, six
 * bools in one digit, and strings as a bit-width digit, two zero digits, the packed character bits
 * and a terminating '='. Each encoder has a matching decoder that reverses it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class Utils : MonoBehaviour
{
    public enum Powerup { Small, Super, Fire, Blade, Ice, Raccoon, Hammer, Turbo, Propeller, Mini }
    
    public const string MAKERCODE_CHARS = "0123456789=?@ABCDEFGHIJKLMNOPQRSTUVWXYZ`abcdefghijklmnopqrstuvwxyz";
    public const char STRING_TERM = '=';
    public const char METADATA_TERM = '?';

    public static bool isBig(int p) {
        // Every powerup except Small and Mini counts as big.
        return p != (int)Powerup.Small && p != (int)Powerup.Mini;
    }

    static int base64ToInt(char digit) { 
        int n = digit;

        // Digit values: '0'-'9' give 0-9, '@'-'Z' give 10-36, '`'-'z' give 37-63; anything else
        // logs an error and decodes as 0.
        if (48 <= n && n <= 57) 
            return n-48;
        //A through Z
        if (64 <= n && n <= 90) 
            return n-64 + 10;
        //a through z
        if (96 <= n && n <= 122) 
            return n-96 + 37;
        Debug.LogError("Received invalid input");
        return 0;

    }

    //Format: Most significant digits first
    public static int base64ToInt(string num64) {
        int num = 0;
        foreach (char digit in num64) {
            num *= 64;
            num += base64ToInt(digit);
        }
    
        return num;
    }

    public static int base64ToSInt(string num64) {
        int num = base64ToInt(num64);
        // Values in the upper half of the digit range are negative: "zz" is 4095 of 4096, so it
        // becomes -1.
        int max64 = (int)Mathf.Pow(64, num64.Length);
        if (num >= max64/2) {
            num -= max64;
        }
        return num;
    }

    public static string intToBase64(int num, int digits = 1) {
        int max64 = (int)Mathf.Pow(64, digits);
        // The value is wrapped into the digits' range first, so -1 with two digits becomes 4095
        // and encodes as "zz".
        num %= max64;
        if (num < 0) {
            num += max64;
        }
        
        //0 through 9
        if (digits <= 1 && 0 <= num && num < 10)
            return ((char)(num+48)).ToString();
        //A through Z
        else if (digits <= 1 && 10 <= num && num < 37)
            return ((char)(num-10+64)).ToString();
        //a through z
        else if (digits <= 1 && 37 <= num && num < 64)
            return ((char)(num-37+96)).ToString();

        string output = "";

        // Builds from the least significant digit, prepending each, so the result reads most
        // significant first.
        for (int i = 0; i < digits; i++) {
            output = intToBase64(num%64, 1) + output;
            num /= 64;
        }

        return output;
    }

    //Format: 6 bits, first bit is first bool
    public static string boolpackToBase64(bool[] boolpack) {
        int num = 0;
        int bit = 0;
        foreach (bool b in boolpack) {
            // Bool i sets bit i, so {true, false, true} gives 5, digit '5'; bools past the sixth
            // are dropped by the wrap in intToBase64.
            num += b ? 1<<bit : 0;
            bit++;
        }
        return intToBase64(num);
    }

    public static bool[] base64ToBoolpack(string num64) {
        int num = base64ToInt(num64);
        bool[] boolpack = new bool[6];
        for (int i = 0; i < 6; i++) {
            boolpack[i] = (num % 2) == 1;
            num >>= 1;
        }
        return boolpack;
    }

    //Offset of characters
    const int STRING_OFFSET = '០';

    static int charToBytes(char c, int OFFSET=0) {
        if (c == STRING_OFFSET) {
            return 0;
        }

        return c-OFFSET;
    }

    static char bytesToChar(int b, int OFFSET=0) {
        if (b == 0) {
            return (char)STRING_OFFSET;
        }
        return (char)(b+OFFSET);
    }

    static byte getMinCharSize(string s) {
        int max = 0;
        foreach (char c in s) {
            max = Mathf.Max(c, max);
        }
        // Bits needed for the largest code unit: for "AB" the largest is 66, and ceil(log2 67) is
        // 7.
        return (byte)Mathf.CeilToInt(Mathf.Log(max+1, 2));
    }

    //Format: First char is the bit size of each string character, then the string data packed into blocks of 6 bits
    public static string stringToBase64(string s) {
        byte minBitSize = getMinCharSize(s);

        string output = "";
        output += intToBase64(minBitSize);
        //Deleted MinChar prefix as a waste of data
        output += intToBase64(0);
        output += intToBase64(0);
        

        // bits holds pending bits not yet written and d how many; each full six at the top becomes
        // one digit and is masked off. "AB" at 7 bits yields V, k, then V padded from the last 2
        // bits, so the result is "700VkV=".
        int bits = 0;
        byte d = 0;
        foreach (char c in s) {
            bits <<= minBitSize;
            bits += charToBytes(c);
            d += minBitSize;

            while (d >= 6) {
                d -= 6;
                int num = (bits >> d) % (int)Mathf.Pow(2, 6);
                output += intToBase64(num);
                if (bits > 0) {
                    bits %= (int)Mathf.Pow(2, d);
                }
                else {
                    bits = 0;
                }
            }

        }

        if (d > 0) {
            for (; d < 6; d++) {
                bits <<= 1;
            }
            output += intToBase64(bits);
        }


        return output + STRING_TERM;
    }

    public static string base64ToString(string num64) {
        // Reads the bit width from the first digit and skips the two zero digits after it.
        byte minBitSize = (byte)base64ToInt(num64[0]);
        int bits = 0;
        byte d = 0;
        string output = "";

        foreach (char digit in num64.Substring(3)) {
            if (digit == STRING_TERM) {
                return output;
            }
            bits <<= 6;
            bits += base64ToInt(digit);
            d += 6;

            while (d >= minBitSize) {
                d -= minBitSize;
                int num = (bits >> d) % (int)Mathf.Pow(2, minBitSize);
                // Zero groups, such as end padding, are dropped rather than emitted as characters.
                if (num > 0) {
                    output += bytesToChar(num).ToString();
                }
                if (bits > 0) {
                    bits %= (int)Mathf.Pow(2, d);
                }
                else {
                    bits = 0;
                }
            }
        }

        // Reached only when no '=' ends the input.
        return "ERROR: String with no terminator";
    }
}
