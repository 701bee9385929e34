/*
 * Turns a list into one separator-joined string and parses such a string back into a list.
 */
using UnityEngine;
using System.Collections.Generic;

public static class MyUtils 
{
	public static string ListToStringSeperateBy<T>(this List<T> list, char charToSeperate = ',')
	{
        string result = string.Empty;

		for (int i = 0; i<list.Count; i++)
		{
			if (i < list.Count - 1)
			{
				result += System.Convert.ToString(list[i], System.Globalization.CultureInfo.InvariantCulture) + charToSeperate;
			}
			else
			{
				result += System.Convert.ToString(list[i], System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		return result;
	}

	public static void StringToListSeperateBy<T>(ref List<T> list, string stringToSplit, char charToSeperate = ',')
	{
        list.Clear();
        if (stringToSplit.Length == 0)
            return;

        string[] parsedString = stringToSplit.Split(charToSeperate);

		foreach (var item in parsedString)
		{
			// Each piece is converted with Convert.ChangeType, so '1,2,3' read into a List<int>
			// yields 1, 2, 3, and a piece that cannot convert throws.
			list.Add((T)System.Convert.ChangeType(item, typeof(T), System.Globalization.CultureInfo.InvariantCulture));
		}
	}
}
