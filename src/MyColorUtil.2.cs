using System;

public static class MyColorUtil
{
	private static readonly System.Random RAND = new System.Random();

	private static readonly int[] RainbowColors = new int[] { -65536, -33024, -256, -16711936, -16776961, -11861886, -7667457 };

	public static int GetRainbowColor(int step, bool shouldExtend)
	{
		int index = step / (shouldExtend ? 10 : 1) % RainbowColors.Length;
		return RainbowColors[index];
	}

	public static int ConfettiColor()
	{
		return HsvToArgb(RAND.NextDouble() * 360.0, 1.0, 1.0);
	}

	private static int HsvToArgb(double hue, double saturation, double value)
	{
		int sector = Convert.ToInt32(Math.Floor(hue / 60.0)) % 6;
		double fraction = hue / 60.0 - Math.Floor(hue / 60.0);
		value *= 255.0;
		int v = (int)value;
		int p = (int)(value * (1.0 - saturation));
		int q = (int)(value * (1.0 - fraction * saturation));
		int t = (int)(value * (1.0 - (1.0 - fraction) * saturation));
		int red;
		int green;
		int blue;
		switch (sector)
		{
		case 0:
			red = v;
			green = t;
			blue = p;
			break;
		case 1:
			red = q;
			green = v;
			blue = p;
			break;
		case 2:
			red = p;
			green = v;
			blue = t;
			break;
		case 3:
			red = p;
			green = q;
			blue = v;
			break;
		case 4:
			red = t;
			green = p;
			blue = v;
			break;
		default:
			red = v;
			green = p;
			blue = q;
			break;
		}
		return (255 << 24) | (red << 16) | (green << 8) | blue;
	}
}
