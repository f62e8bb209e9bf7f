/*
 * Draws a vector scope. On each frame it clears the panel, draws a ring of tick marks and places a
 * square target for each of twelve reference colours. It then traces the scan line's samples as a
 * closed path in the Cb/Cr plane, with Cb along X and Cr increasing upward. ScalePoint shrinks
 * both the targets and the trace by 0.7 toward (256, 256), so they share one layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ISoftScopePlugin;

public class VectorYUV : ISoftScopePlugin.ISoftScopePlugin
{
	public VectorYUV()
	{
	}

	public String Name
	{
		get
		{
			return "Vector Scope (YCbCr) v1.0";
		}

	}

	public void OnLoad()
	{
	}

	public void OnUnload()
	{
	}
	
	/// <summary>
	/// Draws 180 radial ticks, one every 2 degrees, from radius r out to r + 10 around the fixed
	/// centre (256, 256). Y is negated so angles run counterclockwise on screen: at i = 90 with r =
	/// 215, the tick runs from (256, 31) to (256, 41).
	/// </summary>
	private void DrawTics(Graphics g, int r)
	{
		double a, x, y;
		int i;
		
		Pen pen = new Pen(Color.Green);
		Point p0 = new Point(), p1 = new Point();

		for (i = 0; i < 360; i += 2)
		{
			a = Convert.ToDouble(i);
			a = a * Math.PI / 180.0;
			
			x = ((r + 10) * Math.Cos(a));
			y = -((r + 10) * Math.Sin(a));
			p1.X = Convert.ToInt32(x) + 256;
			p1.Y = Convert.ToInt32(y) + 256;
			
			x = (r * Math.Cos(a));
			y = -(r * Math.Sin(a));
			p0.X = Convert.ToInt32(x) + 256;
			p0.Y = Convert.ToInt32(y) + 256;
			g.DrawLine(pen, p1, p0);
		}
		pen.Dispose();
	}
	
	/// <summary>
	/// Scales p about (origin, origin) by f on both axes. Point is a value type, so the caller sees
	/// the change only through the return value: with origin 256 and f 0.7, (456, 256) becomes
	/// (396, 256).
	/// </summary>
	private Point ScalePoint(Point p, int origin, float f)
	{
		p.X = p.X - origin;
		p.X = Convert.ToInt32(p.X * f);
		p.X = p.X + origin;
		
		p.Y = p.Y - origin;
		p.Y = Convert.ToInt32(p.Y * f);
		p.Y = p.Y + origin;
		
		return p;
	}
	
	/// <summary>
	/// Converts c to studio-range YCbCr and draws a 16 by 16 square centred on its Cb/Cr position.
	/// Cb is doubled, and Cr is doubled and flipped about 512, so Cb = Cr = 128 maps to (256, 256),
	/// which ScalePoint leaves unchanged.
	/// </summary>
	private void DrawTarget(Graphics g, Color c, ColorSpace cs)
	{
		Point p = new Point();
		float scale = 2.0f;
		Pen pen = new Pen(c);
		AYUV ayuv = AYUV.FromColor(c, cs, NominalRange.Range16to235);
		
		p.X = (int)(ayuv.Cb * scale);
		p.Y = (int)(-(ayuv.Cr * scale)) + 512;
		p = ScalePoint(p, 256, 0.7f);

		pen.Color = c;
		g.DrawRectangle(pen, p.X - 8, p.Y - 8, 16, 16);
		pen.Dispose();
	}
	
	public void OnFrame(ARGBImageInfo argb, AYUVImageInfo ayuv, ColorSpace colorSpace, Panel scopePanel, int scopeWidth, int scopeHeight, Graphics scopeGraphics)
	{
		int i;
		Pen pen = new Pen(Color.Green);
		Point p0 = new Point();
		Point p1 = new Point();
		
		// When scopeHeight is 512 this is 2.0, which matches the fixed scale and offset in
		// DrawTarget, so the trace lines up with the targets.
		float scale = ((float)scopeHeight / 256.0f);
		
		scopeGraphics.Clear(Color.Black);
		
		DrawTics(scopeGraphics, 215);
		
		Font stringFont = new Font("Arial", 8);
		SolidBrush stringBrush = new SolidBrush(Color.Green);
		
		pen.Color = Color.Red;

		// Each pair places one primary or secondary colour at levels 235 and 180, over a floor of
		// 16.
		DrawTarget(scopeGraphics, Color.FromArgb(235, 16, 16), colorSpace);
		DrawTarget(scopeGraphics, Color.FromArgb(180, 16, 16), colorSpace);
		
		DrawTarget(scopeGraphics, Color.FromArgb(16, 235, 16), colorSpace);
		DrawTarget(scopeGraphics, Color.FromArgb(16, 180, 16), colorSpace);
	
		DrawTarget(scopeGraphics, Color.FromArgb(16, 16, 235), colorSpace);
		DrawTarget(scopeGraphics, Color.FromArgb(16, 16, 180), colorSpace);	
		
		DrawTarget(scopeGraphics, Color.FromArgb(235, 235, 16), colorSpace);
		DrawTarget(scopeGraphics, Color.FromArgb(180, 180, 16), colorSpace);	
		
		DrawTarget(scopeGraphics, Color.FromArgb(16, 235, 235), colorSpace);
		DrawTarget(scopeGraphics, Color.FromArgb(16, 180, 180), colorSpace);
	
		DrawTarget(scopeGraphics, Color.FromArgb(235, 16, 235), colorSpace);
		DrawTarget(scopeGraphics, Color.FromArgb(180, 16, 180), colorSpace);			
		
		pen.Color = Color.Green;			
		// The scan line needs at least one sample, because the closing segment below reads index
		// Length - 1.
		for (i = 0; i < ayuv.ScanLine.Length - 1; i++)
		{
			p0.X = (int)((ayuv.ScanLine[i+0].Cb) * scale);
			p0.Y = (int)(-(ayuv.ScanLine[i+0].Cr) * scale) + scopeHeight;
			
			p1.X = (int)((ayuv.ScanLine[i+1].Cb) * scale);
			p1.Y = (int)(-(ayuv.ScanLine[i+1].Cr) * scale) + scopeHeight;

			p0 = ScalePoint(p0, 256, 0.7f);
			p1 = ScalePoint(p1, 256, 0.7f);

			scopeGraphics.DrawLine(pen, p0, p1);
		}
		
		// Closes the path by joining the last sample back to the first.
		p0.X = (int)(ayuv.ScanLine[ayuv.ScanLine.Length - 1].Cb * scale);
		p0.Y = (int)(-(ayuv.ScanLine[ayuv.ScanLine.Length - 1].Cr) * scale) + scopeHeight;
		p1.X = (int)(ayuv.ScanLine[0].Cb * scale);
		p1.Y = (int)(-(ayuv.ScanLine[0].Cr) * scale) + scopeHeight;
	
		p0 = ScalePoint(p0, 256, 0.7f);
		p1 = ScalePoint(p1, 256, 0.7f);
		scopeGraphics.DrawLine(pen, p0, p1);	
		pen.Dispose();
		stringFont.Dispose();
		stringBrush.Dispose();
	}
}
