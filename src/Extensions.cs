using System.Collections.Generic;
using UnityEngine;

public static class Extensions
{
    /// <summary>
    /// The Rigidbody2Ds on t and below it, leaving out those on objects named name.
    /// </summary>
    public static Rigidbody2D[] GetComponentsInChildrenWithoutName(this Transform t, string name)
    {
        List<Rigidbody2D> result = new List<Rigidbody2D>();

        foreach (Rigidbody2D rb in t.GetComponentsInChildren<Rigidbody2D>())
        {
            if (rb.gameObject.name != name)
            {
                result.Add(rb);
            }
        }

        return result.ToArray();
    }

    public static T GetLastElement<T>(this T[] array)
    {
        return array[array.Length - 1];
    }

    public static void DeleteAllChilds(this Transform t)
    {
        // Backwards, so the loop holds whether a destroyed child leaves the list now or later.
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            Object.Destroy(t.GetChild(i).gameObject);
        }
    }

    public static Color SetAlpha(this Color c, float a)
    {
        c.a = a;
        return c;
    }
}
