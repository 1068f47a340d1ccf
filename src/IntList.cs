/*
 * Growable int list: Add stores values in an array that doubles when full, and ToArray copies out
 * only the filled part.
 */
using System;

internal class IntList
{
	private int[] items;

	private int count;

	public int Count
	{
		get
		{
			return count;
		}
	}

	public int this[int index]
	{
		get
		{
			return items[index];
		}
	}

	public IntList()
	{
		items = new int[16];
	}

	public int Add(int value)
	{
		if (count == items.Length)
		{
			int[] array = new int[count * 2];
			Array.Copy(items, 0, array, 0, count);
			items = array;
		}
		items[count] = value;
		// Returns the slot just filled, then advances count.
		return count++;
	}

	public int[] ToArray()
	{
		int[] array = new int[count];
		Array.Copy(items, 0, array, 0, count);
		return array;
	}
}
