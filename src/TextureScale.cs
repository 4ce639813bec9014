using UnityEngine;

/// <summary>
/// Resizes a texture in place, each new pixel blended from the four nearest source pixels.
/// </summary>
public static class TextureScale
{
	public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
	{
		Color[] src = tex.GetPixels();
		int w = tex.width, h = tex.height;
		Color[] dst = new Color[newWidth * newHeight];
		// Maps the corners onto the corners, so a 1-pixel side reads column or row 0 only.
		float xRatio = newWidth > 1 ? (w - 1) / (float)(newWidth - 1) : 0;
		float yRatio = newHeight > 1 ? (h - 1) / (float)(newHeight - 1) : 0;
		// An empty source leaves the new pixels clear.
		for (int y = 0; y < newHeight && w > 0 && h > 0; y++)
		{
			float fy = y * yRatio;
			int y0 = (int)fy, y1 = Mathf.Min(y0 + 1, h - 1);
			for (int x = 0; x < newWidth; x++)
			{
				float fx = x * xRatio;
				int x0 = (int)fx, x1 = Mathf.Min(x0 + 1, w - 1);
				Color top = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], fx - x0);
				Color bottom = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], fx - x0);
				dst[y * newWidth + x] = Color.Lerp(top, bottom, fy - y0);
			}
		}
		tex.Resize(newWidth, newHeight);
		tex.SetPixels(dst);
		tex.Apply();
	}
}
