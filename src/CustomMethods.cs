/*
 * Static helpers for Unity gameplay code: integer and vector arithmetic, in-place shuffles, array
 * edits that return new arrays, layer-mask bit tests, projectile launch formulas, file logging,
 * string filtering, keyed hashing, AES string encryption and culture lookups, plus a generic
 * enum-name parser. None of the methods needs a call order, and the only shared state is the
 * encryptKey array that Encrypt draws from. Several build on one another: the shuffles swap
 * through SwapListIndex and SwapArrayIndex, the polygon sampler tests candidates with
 * ContainsPointXZ, LerpF clamps through ClampF, and the short WriteLog fills in a default path for
 * the long one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using PlayFab.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

public static class CustomMethods
{
    /// <summary>
    /// Adds i*i for i from 1 to x, so x = 3 gives 1 + 4 + 9 = 14. An x of zero or below returns 0,
    /// and a large x wraps silently in C#'s default unchecked arithmetic.
    /// </summary>
    public static int SquareSumFromOne(int x)
    {
        int result = 0;
        for (int i = 1; i <= x; i++)
        {
            result += i * i;
        }
        return result;
    }

    /// <summary>
    /// Triangular number by loop: x = 4 gives 1+2+3+4 = 10, and x &lt;= 0 gives 0.
    /// </summary>
    public static int SumFromOne(int x)
    {
        int result = 0;
        for (int i = 1; i <= x; i++)
        {
            result += i;
        }
        return result;
    }

    /// <summary>
    ///  Distance of two vectors without square and root operation. 
    /// </summary>
    public static float VectorDistanceRaw(Vector3 v1, Vector3 v2)
    {
        // Sums the absolute per-axis differences, which is Manhattan distance and can order points
        // differently from Euclidean distance: (0,0,0) to (3,4,0) gives 7 rather than 5.
        return Mathf.Abs(v1.x - v2.x) + Mathf.Abs(v1.y - v2.y) + Mathf.Abs(v1.z - v2.z);
    }

    /// <summary>
    /// Euclidean distance on the X-Z plane with y ignored: (0,5,0) to (3,0,4) gives 5.
    /// </summary>
    public static float GetHorizontalDistance(this Vector3 v1, Vector3 v2)
    {
        float xDistance = v1.x - v2.x;
        float zDistance = v1.z - v2.z;
        return Mathf.Sqrt(xDistance * xDistance + zDistance * zDistance);
    }

    /// <summary>
    /// Same X-Z distance without the square root, so the pair above gives 25. Compare the result
    /// against a squared threshold.
    /// </summary>
    public static float GetSquaredHorizontalDistance(Vector3 v1, Vector3 v2)
    {
        float xDistance = v1.x - v2.x;
        float zDistance = v1.z - v2.z;
        return xDistance * xDistance + zDistance * zDistance;
    }

    /// <summary>
    /// C# % keeps the sign of the dividend, so -3 % 2 is -1 and reports odd, while -4 gives 0 and
    /// reports even.
    /// </summary>
    public static bool IsEven(int i)
    {
        return i % 2 == 0;
    }

    /// <summary>
    /// float.Epsilon is the smallest positive float, so the test passes only when the difference is
    /// exactly zero.
    /// </summary>
    public static bool CompareFloat(this float f1, float f2)
    {
        return Mathf.Abs(f1 - f2) < float.Epsilon;
    }

    /// <summary>
    /// Steps currentValue up toward a higher target in discrete jumps paced by unscaled time. The
    /// caller must store the returned value and keep timer between frames, and a target at or below
    /// the current value is returned at once with timer reset. Example with speed 10 and
    /// minDeltaTime 0.1, going from 0 toward 25 with timer 0: the first call returns 10 and sets
    /// timer to 0.1. After 0.1 unscaled seconds it returns 20, then min(10, 5) brings it to 25.
    /// </summary>
    public static int SmoothDampInt(int currentValue, int targetValue, int incrementSpeed, ref float timer, float minDeltaTime = 0.1f)
    {
        if (targetValue <= currentValue)
        {
            currentValue = targetValue;
            timer = 0;
            return currentValue;
        }
        int distance = targetValue - currentValue;
        // Capping the step at the remaining distance keeps the value from passing the target.
        incrementSpeed = Mathf.Min(incrementSpeed, distance);
        int direction = targetValue - currentValue < 0 ? -1 : 1;
        if (timer > 0)
        {
            timer -= Time.unscaledDeltaTime;
        }

        if (timer <= 0)
        {
            timer = minDeltaTime;
            currentValue += Mathf.RoundToInt(incrementSpeed * direction);
        }
        return currentValue;
    }

    /// <summary>
    /// Replaces value with min when its magnitude is below |min|, and with max when its magnitude
    /// is above |max|. The sign of value is not carried over: with min 1 and max 5, -0.5 returns 1,
    /// while -3 passes through unchanged.
    /// </summary>
    public static float ClampToAbs(float value, float min, float max)
    {
        float absValue = Mathf.Abs(value);
        if (absValue < Mathf.Abs(min))
        {
            value = min;
        }
        else if (absValue > Mathf.Abs(max))
        {
            value = max;
        }
        return value;
    }

    /// <param name="height">for compare convenient</param>
    public static Vector3 RandomHorizontalPointInsideUnit(this Vector3 center, float radius = 1f, float height = 0f)
    {
        // Scales insideUnitCircle by radius around center on X-Z. The y value is set to height
        // rather than taken from center.
        Vector2 randomVec = UnityEngine.Random.insideUnitCircle;
        return new Vector3(center.x + randomVec.x * radius, height, center.z + randomVec.y * radius);
    }

    public static int RandomSignValue()
    {
        // The integer Range excludes its upper bound, so sign is 0 or 1 with equal odds.
        int sign = UnityEngine.Random.Range(0, 2);
        return (sign == 1) ? 1 : -1;
    }

    /// <summary>
    /// Swaps two entries in place. For a null list or an index at or past Count it returns false
    /// and touches nothing. temp only serves as a scratch slot, and because it is passed by value
    /// the caller's variable is not changed.
    /// </summary>
    public static bool SwapListIndex<T>(List<T> list, int a, int b, T temp = default(T))
    {
        if (list == null || a >= list.Count || b >= list.Count)
        {
            return false;
        }

        temp = list[a];
        list[a] = list[b];
        list[b] = temp;

        return true;
    }

    /// <summary>
    /// Array counterpart of SwapListIndex with the same checks. temp must be supplied but only
    /// serves as scratch space.
    /// </summary>
    public static bool SwapArrayIndex<T>(T[] list, int a, int b, T temp)
    {
        if (list == null || a >= list.Length || b >= list.Length)
        {
            return false;
        }

        temp = list[a];
        list[a] = list[b];
        list[b] = temp;

        return true;
    }

    /// <summary>
    /// this will effect origin list.
    /// </summary>
    public static bool ShuffleList<T>(List<T> list)
    {
        if (list == null)
        {
            return false;
        }

        if (list.Count <= 1)
        {
            return true;
        }

        int a = 0;
        int b = 0;
        // Any value works here, because SwapListIndex overwrites its own copy of temp.
        T temp = list[0];

        // Fisher-Yates: each position a receives an element picked uniformly from the
        // not-yet-fixed tail [a, Count), so every ordering is equally likely. With 3 items, a = 0
        // picks among indices 0-2, a = 1 among 1-2, and a = 2 only itself.
        for (; a < list.Count; a++)
        {
            b = UnityEngine.Random.Range(a, list.Count);
            SwapListIndex(list, a, b, temp);
        }

        return true;
    }

    /// <summary>
    /// Replaces the contents of the extension target with the items of targetList, then shuffles
    /// that copy the same way ShuffleList does. targetList keeps its order. The copy is shallow, so
    /// reference items are shared between the two lists.
    /// </summary>
    public static bool CopyAndShuffle<T>(this List<T> list, List<T> targetList)
    {
        if (list == null || targetList == null)
        {
            return false;
        }

        list.Clear();
        for (int i = 0 ; i < targetList.Count; i++)
        {
            list.Add(targetList[i]);
        }

        if (list.Count <= 1)
        {
            return true;
        }

        int m = 0;
        int n = 0;
        T temp = list[0];

        for (; m < list.Count; m++)
        {
            n = UnityEngine.Random.Range(m, list.Count);
            SwapListIndex(list, m, n, temp);
        }

        return true;
    }

    /// <summary>
    /// Whole-array Fisher-Yates shuffle through SwapArrayIndex. A null array returns false, and a
    /// length of 0 or 1 returns true without changes.
    /// </summary>
    public static bool ShuffleArray<T>(T[] array)
    {
        if (array == null)
        {
            return false;
        }

        if (array.Length <= 1)
        {
            return true;
        }

        int a = 0;
        int b = 0;
        T temp = array[0];

        for (; a < array.Length; a++)
        {
            b = UnityEngine.Random.Range(a, array.Length);
            SwapArrayIndex(array, a, b, temp);
        }

        return true;
    }


    public static bool ShuffleArray<T>(this T[] array, int start, int length)
    {
        if (array == null)
        {
            return false;
        }

        if (array.Length <= 1)
        {
            return true;
        }

        // Clamps the window into the array: with Length 10, start 8 and length 5, start stays 8
        // and length becomes 2, so only indices 8 and 9 are shuffled. A negative start becomes 0,
        // and a length of zero or less leaves the array as it is.
        start = Mathf.Clamp(start, 0, array.Length - 1);
        length = Mathf.Min(length, array.Length - start);

        int a = 0;
        int b = start;
        T temp = array[b];

        for (; b < start + length; b++)
        {
            a = UnityEngine.Random.Range(b, start + length);
            SwapArrayIndex(array, b, a, temp);
        }

        return true;
    }

    /// <summary>
    /// Counts occurrences of each string: ["a", "b", "a"] gives {a: 2, b: 1}. Keys use the default
    /// case-sensitive ordinal string equality.
    /// </summary>
    public static Dictionary<string, int> CombineStringListToDictionary(List<string> list)
    {
        Dictionary<string, int> combinedDictionary = new Dictionary<string, int>();
        for (int i = 0; i < list.Count; i++)
        {
            if (combinedDictionary.ContainsKey(list[i]))
            {
                combinedDictionary[list[i]]++;
            }
            else
            {
                combinedDictionary.Add(list[i], 1);
            }
        }

        return combinedDictionary;
    }

    /// <summary>
    /// Returns the first index whose element Equals the given one, or -1. Equals is called on each
    /// array entry, so entries must be non-null.
    /// </summary>
    public static int FindIndexInArray<T>(this T[] array, T element)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i].Equals(element))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns false instead of throwing when either string is null. An empty toCheck matches any
    /// non-null source at index 0.
    /// </summary>
    public static bool ContainsString(this string source, string toCheck, StringComparison comp = StringComparison.Ordinal)
    {
        return source != null && toCheck != null && source.IndexOf(toCheck, comp) >= 0;
    }

    /// <summary>
    /// Same scan driven by a predicate, returning -1 when nothing matches.
    /// </summary>
    public static int FindIndexInArray<T>(this T[] array, Predicate<T> match)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (match(array[i]))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Arrays cannot grow, so a new array of Length + 1 is built and returned. The input array is
    /// unchanged, so callers must assign the result, as in arr = arr.AddElement(x). A null array
    /// comes back as null.
    /// </summary>
    public static T[] AddElement<T>(this T[] array, T element)
    {
        if (array == null)
        {
            return array;
        }

        T[] temp = array;
        array = new T[array.Length + 1];
        for (int i = 0; i < temp.Length; i++)
        {
            array[i] = temp[i];
        }
        array[array.Length - 1] = element;
        return array;
    }

    /// <summary>
    /// Returns a new array with range copies of element appended. A range of zero or less yields an
    /// unchanged copy.
    /// </summary>
    public static T[] AddMultipleElements<T>(this T[] array, T element, int range)
    {
        if (array == null)
        {
            return array;
        }

        List<T> list = array.ToList();
        for (int i = 0; i < range; i++)
        {
            list.Add(element);
        }
        return list.ToArray();
    }

    /// <summary>
    /// Accepts only indices 0 to Length - 1, so index Length cannot append and an empty array never
    /// changes. A rejected call returns the same array instance; otherwise a new array is returned.
    /// </summary>
    public static T[] Insert<T>(this T[] array, T element, int index)
    {
        if (array == null || index < 0 || index > array.Length - 1)
        {
            return array;
        }

        List<T> list = array.ToList();
        list.Insert(index, element);
        return list.ToArray();
    }

    /// <summary>
    /// Returns a new array without the entry at index. When index is out of range or the array is
    /// null, it returns the same instance.
    /// </summary>
    public static T[] RemoveAt<T>(this T[] array, int index)
    {
        if (array == null || index < 0 || index > array.Length - 1)
        {
            return array;
        }

        List<T> list = array.ToList();
        list.RemoveAt(index);
        return list.ToArray();
    }

    /// <summary>
    /// Both arguments are bit masks, and the result is true when they share a set bit, as 0b0110
    /// and 0b0100 do.
    /// </summary>
    public static bool HasLayer(this int layer1, int layer2)
    {
        return (layer1 & layer2) > 0;
    }

    public static bool HasLayer(this GameObject target, int layer2)
    {
        // target.layer is an index, so it is turned into a mask bit before the test: layer 8
        // becomes 256. Shift binds tighter than &, so this reads (1 << layer) & mask. A null
        // target gives false.
        return target == null ? false : (1 << target.layer & layer2) > 0;
    }

    /// <summary>
    /// Takes two layer indices, not masks. The XOR of their bits is zero only when the indices are
    /// equal; 3 and 5 give 8 ^ 32 = 40.
    /// </summary>
    public static bool HasDifferentLayer(int layer1, int layer2)
    {
        return ((1 << layer1) ^ (1 << layer2)) > 0;
    }

    public static int AddLayer(int layer1, int layer2)
    {
        layer1 |= layer2;
        return layer1;
    }

    /// <summary>
    /// Clears the bits of layer2 from mask layer1: 0b1110 with 0b0100 gives 0b1010.
    /// </summary>
    public static int RemoveLayer(int layer1, int layer2)
    {
        layer1 &= ~layer2;
        return layer1;
    }

    /// <summary>
    /// Calculate a normal vector which perpendicular with input vector on horizontal, if the input vector is a directional unitvector
    /// </summary>
    /// <param name="dir">1 means clockwise, -1 counterclockwise</param>
    public static Vector3 HorizontalNormalVecotr(this Vector3 vector, int dir = 1)
    {
        // Rotates a quarter turn about the y axis and drops y. Forward (0,0,1) with dir 1 gives
        // (1,0,0), which is clockwise seen from above, and dir -1 gives (-1,0,0). The result keeps
        // the horizontal length of the input.
        return new Vector3(vector.z * dir, 0f, vector.x * (-dir));
    }

    /// <summary>
    /// Uniform pick. An empty list returns default(T), and a null list throws.
    /// </summary>
    public static T GetRandomItemFromList<T>(this List<T> list)
    {
        if (list.Count == 0)
        {
            return default(T);
        }
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// do match until find the satisfied element.
    /// </summary>
    public static T GetRandomItemFromList<T>(List<T> list, Predicate<T> match)
    {
        if (list.Count == 0)
        {
            return default(T);
        }

        // Starts at a random index and checks every element once, wrapping around, so a match is
        // always found if the list holds one.
        int start = UnityEngine.Random.Range(0, list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            T result = list[(start + i) % list.Count];
            if (match(result))
            {
                return result;
            }
        }

        return default(T);
    }

    /// <summary>
    /// Array version of the uniform pick, returning default(T) when the array is empty.
    /// </summary>
    public static T GetRandomItemFromArray<T>(this T[] array)
    {
        if (array.Length == 0)
        {
            return default(T);
        }
        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    /// <summary>
    /// dependency caution: it will be weird when we change height of orignal point and target in runtime.
    /// </summary>
    public static float CalculateProjectileMovementTime(float acceleration, float accelerationTime, float shootAngle, float gravityMultiplier, float initHeight)
    {
        // Solves initHeight + a·t + b·t² = 0 for the landing time. Here a is the vertical part of
        // the launch speed and b is half the scaled gravity. Example: a = 10, gravity -10,
        // multiplier 1 and initHeight 0 give b = -5, d = 10 and roots 0 and 2, so 2 is returned. A
        // negative discriminant makes Sqrt return NaN.
        float angle = shootAngle * Mathf.Deg2Rad;
        float a = acceleration * accelerationTime * Mathf.Sin(angle);
        float b = 0.5f * Physics.gravity.y * gravityMultiplier;
        float c = initHeight;

        float d = Mathf.Sqrt(a * a - 4 * b * c);
        float x1 = (-a + d) / (2 * b);
        float x2 = (-a - d) / (2 * b);

        return Mathf.Max(x1, x2);
    }

    /// input distance is horizontal distance
    public static float CalculateProjectileMovementTimeByHorizontalVelocity(float acceleration, float accelerationTime, float shootAngle, float distance)
    {
        // Time to cover distance at the horizontal part of the launch speed: speed 10 at 60° gives
        // 5 per second, so distance 20 takes 4 seconds.
        float angle = shootAngle * Mathf.Deg2Rad;
        float horizontalVelocity = acceleration * accelerationTime * Mathf.Cos(angle);
        float time = distance / horizontalVelocity;
        return time;
    }

    /// input distance is horizontal distance
    /// while update speed constantly, this method will have weird behavior after first shoot.
    /// one solution to fix is calculate by time of flying.
    public static float CalculatgeProjectileForce(float accelerationTime, float shootAngle, float gravityMultiplier, float initHeight, float distance)
    {
        // Solves x·tanθ − g·x²/(2v²cos²θ) = initHeight at x = distance for the launch speed v,
        // then divides by accelerationTime to get the acceleration that reaches v in that time.
        // Example: 45°, g 10, initHeight 0 and distance 10 give v = 10, so accelerationTime 1
        // returns 10.
        float angle = shootAngle * Mathf.Deg2Rad;
        float absGravity = Mathf.Abs(Physics.gravity.y * gravityMultiplier);
        float v = distance / (Mathf.Cos(angle) * accelerationTime) * Mathf.Sqrt(0.5f * absGravity / Mathf.Abs(distance * Mathf.Tan(angle) - initHeight));
        return v;
    }

    /// <summary>
    /// Shoot from center
    /// dependency caution: it will be weird when we change height of orignal point and target in runtime.
    /// </summary>
    public static float CalculateProjectileVelocity(float shootAngle, float gravityMultiplier, float initHeight, float distance)
    {
        // With initHeight 0 the result squares to 2·g·distance/sin(2θ), so 45°, g 10 and distance
        // 10 return about 14.14. A non-zero initHeight adds g·initHeight/(2·distance) to the
        // 2·tanθ term under the last root.
        float angle = shootAngle * Mathf.Deg2Rad;
        float absGravity = Mathf.Abs(Physics.gravity.y * gravityMultiplier);

        float a = 2 * distance;
        float c = -(initHeight / 2);
        return Mathf.Sqrt(absGravity) * Mathf.Sqrt(a) * Mathf.Sqrt(Mathf.Tan(angle) * Mathf.Tan(angle) + 1f) / Mathf.Sqrt(2 * Mathf.Tan(angle) - 2f * absGravity * c / a);
    }

    /// <summary>
    /// Floored modulo whose result takes the sign of f2: FloatModulus(-1, 3) floors -0.33 to -1 and
    /// returns 2, where -1 % 3 would give -1.
    /// </summary>
    public static float FloatModulus(float f1, float f2)
    {
        int q = Mathf.FloorToInt(f1 / f2);
        return f1 - f2 * q;
    }

    /// <summary>
    /// get scene index by name
    /// </summary>
    /// <param name="name">scene name</param>
    /// <returns>if not found, return -1</returns>
    public static int GetSceneIndexInRuntime(string name)
    {
        // Walks only the scenes currently loaded, so the returned index is a position for
        // SceneManager.GetSceneAt, not a build index. The name match is exact and case-sensitive.
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            if (SceneManager.GetSceneAt(i).name.Equals(name))
            {
                return i;
            }
        }
        return -1;
    }

    public static void WriteLog(string content, bool containTime = true, bool containTrace = true)
    {
        string file = string.Empty;
        file = Application.persistentDataPath + "/ZombieRollerzLogs.txt";
        WriteLog(content, containTime, containTrace, file);
    }

    /// <summary>
    /// Opens the file in append mode, creating it if it does not exist, and writes one entry per
    /// call. The entry can start with the local time and can end with the current stack trace on a
    /// new line. The writer is closed before returning, so each entry reaches the file.
    /// </summary>
    public static void WriteLog(string content, bool containTime, bool containTrace, string path)
    {
        StreamWriter sw = new StreamWriter(path, true);
        using (sw)
        {
#pragma warning disable
            sw.WriteLine((!containTime ? string.Empty : DateTime.Now + " ") + content + (!containTrace ? string.Empty : Environment.NewLine + "Stack Trace: " + Environment.StackTrace));
#pragma warning restore
        }
        sw.Dispose();
        sw.Close();
    }

    public static void ClearTransformChildren(this Transform transfom)
    {
        // Iterates from the last child down. Destroy takes effect at the end of the frame, so the
        // children are still counted while the loop runs.
        for (int i = transfom.childCount - 1; i >= 0; i--)
        {
            GameObject.Destroy(transfom.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// only keep alphabetical character.
    /// </summary>
    public static string KeepAlphabeticalAndTransToLower(this string str)
    {
        // 'Hello, World 2!' becomes 'helloworld'.
        return Regex.Replace(str, "[^a-zA-Z]", string.Empty).ToLower();
    }

    /// <summary>
    /// only keep alphanumeric character.
    /// </summary>
    public static string KeepAlphabeticalNumberAndTransToLower(string str)
    {
        // 'Hello, World 2!' becomes 'helloworld2'.
        return Regex.Replace(str, "[^a-zA-Z0-9]", string.Empty).ToLower();
    }

    /// <summary>
    /// only keep alphanumeric and Chinese character.
    /// </summary>
    public static string KeepAlphabeticalNumberChineseAndTransToLower(string str)
    {
        return Regex.Replace(str, "[^a-zA-Z0-9⺀-⺙⺛-⻳⼀-⿕々〇〡-〩〸-〺〻㐀-䶵一-鿃豈-鶴侮-頻並-龎]", string.Empty).ToLower();
    }

    /// <summary>
    /// Call once per frame. While timer is above zero, each call subtracts that frame's time and
    /// returns false; once timer reaches zero or below, every call returns true until the caller
    /// sets timer again. A 0.5 timer at 60 frames per second gives true after about 30 calls.
    /// </summary>
    public static bool WaitForTimer(ref float timer, bool ignoreTimeScale = true)
    {
        if (timer > 0)
        {
            if (ignoreTimeScale)
            {
                timer -= Time.unscaledDeltaTime;
            }
            else
            {
                timer -= Time.deltaTime;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Gives the same result for the same input. The HMAC-SHA256 digest is 32 bytes and its Base64
    /// form is 44 characters, and Min(20, 32) keeps the first 20 characters. ASCIIEncoding turns
    /// any non-ASCII character into '?', so inputs that differ only in such characters map to the
    /// same name.
    /// </summary>
    public static string GenerateDisplayName(string input)
    {
        string key = "YOUR_DISPLAY_NAME_HMAC_KEY";
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] keyBytes = encoding.GetBytes(key);
        byte[] inputBytes = encoding.GetBytes(input);
        using (var hmacsha256 = new HMACSHA256(keyBytes))
        {
            byte[] hashmessage = hmacsha256.ComputeHash(inputBytes);
            string result = Convert.ToBase64String(hashmessage).Substring(0, Mathf.Min(20, hashmessage.Length));

            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
            {
                Debug.Log("generated display name: " + result);
            }

            return result;
        }
    }


    /// <summary>
    /// Encrypt picks one of these entries at random on each call.
    /// </summary>
    private static string[] encryptKey = new string[] { "YOUR_ENCRYPT_KEY_1", "YOUR_ENCRYPT_KEY_2", "YOUR_ENCRYPT_KEY_3" };
    /// <summary>
    /// Returns the first 20 Base64 characters of an HMAC-SHA256 digest, as GenerateDisplayName
    /// does, keyed with a randomly chosen encryptKey entry. The same input can therefore give any
    /// of three results, and no result can be turned back into the input.
    /// </summary>
    public static string Encrypt(string input)
    {
        string key = GetRandomItemFromArray(encryptKey);
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] keyBytes = encoding.GetBytes(key);
        byte[] inputBytes = encoding.GetBytes(input);
        using (var hmacsha256 = new HMACSHA256(keyBytes))
        {
            byte[] hashmessage = hmacsha256.ComputeHash(inputBytes);
            string result = Convert.ToBase64String(hashmessage).Substring(0, Mathf.Min(20, hashmessage.Length));

            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
            {
                Debug.Log("generated encrypted value: " + result);
            }

            return result;
        }
    }


    /// <summary>
    /// Pads single digits for date and time display: 7 gives "07", and 12 gives "12".
    /// </summary>
    public static string DecorateDateValue(int value)
    {
        if (value < 10)
        {
            return "0" + value;
        }
        else
        {
            return value.ToString();
        }
    }

    /// <summary>
    /// time is clamped to [0, 1], so the result stays between the endpoints: (10, 20, 0.25) gives
    /// 12.5, and time 2 gives 20.
    /// </summary>
    public static float LerpF(float initial, float final, float time)
    {
        return initial * (1f - ClampF(time, 0f, 1f)) + final * ClampF(time, 0f, 1f);
    }

    public static float ClampF(float value, float min, float max)
    {
        if (value < min)
        {
            return min;
        }
        if (value > max)
        {
            return max;
        }
        return value;
    }

    /// <summary>
    /// Must be consistent orientation of the polygon.
    /// </summary>
    public static bool ContainsPointXZ(List<Vector3> polyPoints, Vector3 p)
    {
        // Even-odd ray cast on the X-Z plane with y ignored. Each edge from vertex j to vertex i
        // that straddles p.z and lies to the right of p at that height flips inside. The half-open
        // z test counts a vertex shared by two edges only once, and it makes the edge's two z
        // values differ, so the division is never by zero. Starting j at the last index closes the
        // polygon.
        int j = polyPoints.Count - 1;
        bool inside = false;
        for (int i = 0; i < polyPoints.Count; j = i++)
        {
            if (((polyPoints[i].z <= p.z) && (p.z < polyPoints[j].z)) ||
                ((polyPoints[j].z <= p.z) && (p.z < polyPoints[i].z)))
            {
                if (p.x < (polyPoints[j].x - polyPoints[i].x) * (p.z - polyPoints[i].z) / (polyPoints[j].z - polyPoints[i].z) + polyPoints[i].x)
                {
                    inside = !inside;
                }
            }
        }
        return inside;
    }

    public static Vector3 GetARandomPointInsideAPolygonXZ(List<Vector3> polyPoints)
    {
        // Rejection sampling inside the X-Z bounding box of the polygon.
        float minX = float.MaxValue;
        float minZ = float.MaxValue;
        float maxX = float.MinValue;
        float maxZ = float.MinValue;
        Vector3 arbitraryPoint;
        foreach (Vector3 polyPoint in polyPoints)
        {
            if (polyPoint.x < minX)
            {
                minX = polyPoint.x;
            }
            if (polyPoint.x > maxX)
            {
                maxX = polyPoint.x;
            }

            if (polyPoint.z < minZ)
            {
                minZ = polyPoint.z;
            }
            if (polyPoint.z > maxZ)
            {
                maxZ = polyPoint.z;
            }
        }

        // An empty list returns this marker point instead of sampling.
        if (polyPoints.Count == 0)
        {
            return new Vector3(-1f, -1f, -1f);
        }

        arbitraryPoint = new Vector3(UnityEngine.Random.Range(minX, maxX), 0f, UnityEngine.Random.Range(minZ, maxZ));

        // Up to 20 redraws follow the first sample, 21 samples in all. If none lands inside, the
        // last sample is returned even though it lies outside the polygon. The returned y is
        // always 0.
        int counter = 0;
        while (!CustomMethods.ContainsPointXZ(polyPoints, arbitraryPoint) && counter < 20)
        {
            arbitraryPoint = new Vector3(UnityEngine.Random.Range(minX, maxX), 0f, UnityEngine.Random.Range(minZ, maxZ));
            counter++;
        }

        return arbitraryPoint;
    }


    /// <summary>
    /// Signs a request object. Every public property with a non-null value is written as
    /// name=JSON&amp; in name order, then timestamp= and the Unix time in milliseconds are
    /// appended, and the HMAC-SHA1 of that string becomes lowercase hex with no dashes. Example:
    /// properties B = 2 and A = "x" give A="x"&amp;B=2&amp;timestamp=&lt;ms&gt;. The returned
    /// dictionary carries every property, nulls included, plus timestamp and signature.
    /// </summary>
    public static object DecorateRequestParameter(object rawData, DateTime now)
    {
        string hashString = string.Empty;
        List<PropertyInfo> properties = new List<PropertyInfo>(rawData.GetType().GetProperties());
        // Sorting fixes the order, so the same data always builds the same string.
        // string.CompareTo orders by the current culture.
        properties.Sort((x, y) => { return x.Name.CompareTo(y.Name); });
        foreach (PropertyInfo property in properties)
        {
            if (property.GetValue(rawData, null) != null)
            {
                hashString += property.Name + "=" + PlayFab.Json.PlayFabSimpleJson.SerializeObject(property.GetValue(rawData, null)) + "&";
            }
        }

        string timestamp;
        // DateTime subtraction ignores Kind, so a local now gives local wall-clock milliseconds
        // since the epoch.
        TimeSpan unixEpoch = now - new DateTime(1970, 1, 1);
        long unixTime = (long)unixEpoch.TotalMilliseconds;
        timestamp = unixTime.ToString();

        hashString += "timestamp=" + timestamp;

        string key = "YOUR_REQUEST_SIGNING_KEY";
        string sign = string.Empty;
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] keyBytes = encoding.GetBytes(key);
        byte[] hashStringBytes = encoding.GetBytes(hashString);

        using (var hmacsha1 = new HMACSHA1(keyBytes))
        {
            byte[] hashmessage = hmacsha1.ComputeHash(hashStringBytes);
            sign = BitConverter.ToString(hashmessage).Replace("-", string.Empty).ToLower();
        }

        Dictionary<string, object> content = new Dictionary<string, object>();
        foreach (PropertyInfo property in properties)
        {
            content[property.Name] = property.GetValue(rawData, null);
        }

        content["timestamp"] = timestamp;
        content["signature"] = sign;

        return content;
    }


    /// <summary>
    /// Uses the Aes.Create defaults of CBC mode and PKCS7 padding with the given Key and IV. Key
    /// must be 16, 24 or 32 bytes and IV 16 bytes, or the setters throw. An empty plainText is
    /// rejected like a null one, and the text is written as UTF-8 through StreamWriter.
    /// </summary>
    public static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
    {
        if (plainText == null || plainText.Length <= 0)
        {
            throw new ArgumentNullException("plainText");
        }
        if (Key == null || Key.Length <= 0)
        {
            throw new ArgumentNullException("Key");
        }
        if (IV == null || IV.Length <= 0)
        {
            throw new ArgumentNullException("IV");
        }
        byte[] encrypted;

        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = Key;
            aesAlg.IV = IV;

            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }
                    // ToArray comes after the StreamWriter is disposed, because disposing it
                    // closes the CryptoStream, which writes the final padded block. Reading
                    // earlier would miss that block.
                    encrypted = msEncrypt.ToArray();
                }
            }
        }

        return encrypted;
    }


    /// <summary>
    /// Reverses EncryptStringToBytes_Aes and needs the same Key and IV. A wrong key, a wrong IV or
    /// altered data usually fails the padding check with a CryptographicException, or else yields
    /// garbled text.
    /// </summary>
    public static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
    {
        if (cipherText == null || cipherText.Length <= 0)
        {
            throw new ArgumentNullException("cipherText");
        }
        if (Key == null || Key.Length <= 0)
        {
            throw new ArgumentNullException("Key");
        }
        if (IV == null || IV.Length <= 0)
        {
            throw new ArgumentNullException("IV");
        }
        string plaintext = null;

        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = Key;
            aesAlg.IV = IV;

            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msDecrypt = new MemoryStream(cipherText))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }
        }

        return plaintext;
    }

    /// <summary>
    /// Scans every specific culture and builds a RegionInfo from its LCID; a culture whose region
    /// cannot be built becomes null and is skipped. It returns the symbol of the first region whose
    /// ISO code matches, compared case-sensitively. When several regions share a code, the order in
    /// which cultures are enumerated decides the symbol.
    /// </summary>
    public static bool TryGetCurrencySymbol(string ISOCurrencySymbol, out string symbol)
    {
        symbol = CultureInfo.GetCultures(CultureTypes.AllCultures)
               .Where(c => !c.IsNeutralCulture)
               .Select(culture =>
               {
                   try
                   {
                       return new RegionInfo(culture.LCID);
                   }
                   catch
                   {
                       return null;
                   }
               })
               .Where(ri => ri != null && ri.ISOCurrencySymbol == ISOCurrencySymbol)
               .Select(ri => ri.CurrencySymbol)
               .FirstOrDefault();
        return symbol != null;
    }

    public static int GetWeekOfTheYear(DateTime dateTime)
    {
        int weekOfYear = 1;

        CultureInfo ci = new CultureInfo("en-US");
        Calendar cal = ci.Calendar;
        CalendarWeekRule cwr = CalendarWeekRule.FirstFourDayWeek;
        DayOfWeek firstDayOfWeek = DayOfWeek.Monday; /*look ISO 8601*/

        DayOfWeek dayOfWeek = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(dateTime);
        // Moving Monday to Wednesday forward three days lands them on Thursday to Saturday of the
        // same Monday-based week. Each week's number is then taken from its Thursday, as ISO 8601
        // does. The logged date is the shifted one.
        if (dayOfWeek >= DayOfWeek.Monday && dayOfWeek <= DayOfWeek.Wednesday)
        {
            dateTime = dateTime.AddDays(3);
        }

        weekOfYear = cal.GetWeekOfYear(dateTime, cwr, firstDayOfWeek);
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TEST, DebugLogUtility.Degree.LOW))
        {

            Debug.LogFormat("Today {0} is in the {1} week of the year {2}", dateTime, weekOfYear, dateTime.Year);
        }
        return weekOfYear;
    }

    /// <summary>
    /// Integer division truncates before the float division, so one decimal is kept for thousands
    /// and three for millions. 12345 gives 12345/100 = 123, then 12.3K; 1234567 gives 1234/1000 =
    /// 1.234M. Values below 10000, negatives included, return as plain digits. The decimal
    /// separator follows the current culture.
    /// </summary>
    public static string valueCompacter(int iValue)
    {
        if (iValue < 10000)
        {
            return iValue.ToString();
        }
        else if (iValue >= 10000 && iValue < 1000000)
        {
            float fValue = iValue / 100 / 10f;
            return fValue.ToString() + "K";
        }
        else if (iValue >= 1000000)
        {
            float fValue = iValue / 1000 / 1000f;
            return fValue.ToString() + "M";
        }
        else
        {
            return iValue.ToString();
        }

    }
}

/// <summary>
/// From https://stackoverflow.com/questions/24865714/how-to-test-if-enum-type-contains-string-value
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// Enum.IsDefined accepts only names defined in T, matched case-sensitively, and a name that
    /// passes is converted through the TypeConverter of T. Any other string leaves returnValue at
    /// default(T) and returns false. T must be an enum type, or IsDefined throws.
    /// </summary>
    public static bool TryParseEnum<T>(this System.Enum theEnum, string valueToParse,
    out T returnValue)
    {
        returnValue = default(T);
        if (System.Enum.IsDefined(typeof(T), valueToParse))
        {
            System.ComponentModel.TypeConverter converter =
            System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
            returnValue = (T)converter.ConvertFromString(valueToParse);
            return true;
        }
        return false;
    }
}
