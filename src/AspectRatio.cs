using UnityEngine;
using System;

public static class AspectRatio
{
	// Simply gives a "formal" 16:9, 18:9, 4:3 etc ratio based off of width and height
	public static Vector2 GetAspectRatio(int x, int y)
	{
		float ratio = (float)x / y;
		int height = 0;
		do
		{
			height++;
		}
		while (Math.Round(ratio * height, 2) != Mathf.RoundToInt(ratio * height));
		return new Vector2((float)Math.Round(ratio * height, 2), height);
	}

	/// <summary>
	/// Same search as the int overload, with width and height taken from a Vector2.
	/// </summary>
	public static Vector2 GetAspectRatio( Vector2 xy )
	{
		float ratio = xy.x / xy.y;
		int height = 0;
		do
		{
			height++;
		}
		while (Math.Round(ratio * height, 2) != Mathf.RoundToInt(ratio * height));
		return new Vector2((float)Math.Round(ratio * height, 2), height);

	}


	// The same as above but with a debug option (that basically just logs everything to save the trouble of logging yourself)
	// debug: it logs the aspect ratio and the resolution, if true
	public static Vector2 GetAspectRatio(int x, int y, bool debug)
	{
		float ratio = (float)x / y;
		int height = 0;
		do
		{
			height++;
		}
		while (Math.Round(ratio * height, 2) != Mathf.RoundToInt(ratio * height));
		// The log shows the unrounded width, while the return value is rounded to two decimals.
		if (debug) Debug.Log("Aspect ratio is " + (ratio * height) + ":" + height + " (Resolution: " + x + "x" + y + ")");
		return new Vector2((float)Math.Round(ratio * height, 2), height);
	}

	public static Vector2 GetAspectRatio(Vector2 xy, bool debug)
	{
		float ratio = xy.x / xy.y;
		int height = 0;
		do
		{
			height++;
		}
		while (Math.Round(ratio * height, 2) != Mathf.RoundToInt(ratio * height));
		if (debug) Debug.Log("Aspect ratio is " + (ratio * height) + ":" + height + " (Resolution: " + xy.x + "x" + xy.y + ")");
		return new Vector2((float)Math.Round(ratio * height, 2), height);
	}
}
