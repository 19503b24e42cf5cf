using UnityEngine;
using System;

public static class AspectRatio
{
	// Simply gives a "formal" 16:9, 18:9, 4:3 etc ratio based off of width and height
	public static Vector2 GetAspectRatio(int x, int y)
	{
		float i = (float)x / (float)y;
		int a = 0;
		do
		{
			a++;
		}
		while (Math.Round(i * (float)a, 2) != (double)Mathf.RoundToInt(i * (float)a));
		return new Vector2((float)Math.Round((double)(i * (float)a), 2), (float)a);
	}

	/// <summary>
	/// Same search as the int overload, with width and height taken from a Vector2.
	/// </summary>
	public static Vector2 GetAspectRatio( Vector2 xy )
	{
		float i = (float)xy.x / (float)xy.y;
		int a = 0;
		do
		{
			a++;
		}
		while (Math.Round(i * (float)a, 2) != (double)Mathf.RoundToInt(i * (float)a));
		return new Vector2((float)Math.Round((double)(i * (float)a), 2), (float)a);

	}


	// The same as above but with a debug option (that basically just logs everything to save the trouble of logging yourself)
	// debug: it logs the aspect ratio and the resolution, if true
	public static Vector2 GetAspectRatio(int x, int y, bool debug)
	{
		float i = (float)x / (float)y;
		int a = 0;
		do
		{
			a++;
		}
		while (Math.Round(i * (float)a, 2) != (double)Mathf.RoundToInt(i * (float)a));
		// The log shows the unrounded width, while the return value is rounded to two decimals.
		if (debug) Debug.Log("Aspect ratio is " + (i * (float)a) + ":" + a + " (Resolution: " + x + "x" + y + ")");
		return new Vector2((float)Math.Round((double)(i * (float)a), 2), (float)a);
	}

	public static Vector2 GetAspectRatio(Vector2 xy, bool debug)
	{
		float i = (float)xy.x / (float)xy.y;
		int a = 0;
		do
		{
			a++;
		}
		while (Math.Round(i * (float)a, 2) != (double)Mathf.RoundToInt(i * (float)a));
		if (debug) Debug.Log("Aspect ratio is " + (i * (float)a) + ":" + a + " (Resolution: " + xy.x + "x" + xy.y + ")");
		return new Vector2((float)Math.Round((double)(i * (float)a), 2), (float)a);
	}
}
