/*
 * Plots one component of the scan line (Y, Cb or Cr) against horizontal position, with one class
 * per component and otherwise the same code. On each frame a class clears the panel and draws red
 * reference lines with labels: one at 16 and one at the component's upper studio limit, which is
 * 235 for Y and 240 for Cb and Cr. It then joins consecutive samples in green. Values from 0 to
 * 255 map onto the full panel height, with 0 at the bottom edge.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ISoftScopePlugin;

public class WaveFormY : ISoftScopePlugin.ISoftScopePlugin
{
	public WaveFormY()
	{
	}

	public String Name
	{
		get
		{
			return "Waveform Monitor (Y) v1.0";
		}

	}

	public void OnLoad()
	{
	}

	public void OnUnload()
	{
	}

	public void OnFrame(ARGBImageInfo argb, AYUVImageInfo ayuv, ColorSpace colorSpace, Panel scopePanel, int scopeWidth, int scopeHeight, Graphics scopeGraphics)
	{
		int i, y0, y1;
		Pen pen = new Pen(Color.Green);
		Point p0 = new Point(), p1 = new Point();
		
		// With scopeHeight 512, hfactor is 2, so Y = 16 draws at pixel row 480 and Y = 235 at row
		// 42.
		float hfactor = ((float)scopeHeight / 256.0f);
		// Spreads the samples across the panel width: with scopeWidth 512 and 720 samples, sample
		// 360 lands at X = 256.
		float wfactor = (float)scopeWidth / (float)argb.ScanLine.Length;
		
		scopeGraphics.Clear(Color.Black);
		
		Font stringFont = new Font("Arial", 8);
		SolidBrush stringBrush = new SolidBrush(Color.Green);

		pen.Color = Color.Red;
		p0.X = 0;
		p0.Y = scopeHeight - (int)(16.0f * hfactor);
		p1.X = scopeWidth;
		p1.Y = scopeHeight - (int)(16.0f * hfactor);
		scopeGraphics.DrawLine(pen, p0, p1);
		// The lower label sits at the fixed X position 472, with its top edge on the line, so the
		// text shows just below it.
		p0.X = 472;
		scopeGraphics.DrawString("16 Y", stringFont, stringBrush, p0);
		p0.X = 0;
		p0.Y = scopeHeight - (int)(235.0f * hfactor);
		p1.Y = scopeHeight - (int)(235.0f * hfactor);
		scopeGraphics.DrawLine(pen, p0, p1);
		// Raises the upper label 13 pixels so it sits above its line at the left edge.
		p0.Y -= 13;
		scopeGraphics.DrawString("235 Y", stringFont, stringBrush, p0);
		
		pen.Color = Color.Green;			
		// Each segment joins sample i to sample i + 1, so a scan line with fewer than two samples
		// draws no trace.
		for (i = 0; i < ayuv.ScanLine.Length - 1; i++)
		{
			y0 = ayuv.ScanLine[i+0].Y;
			y1 = ayuv.ScanLine[i+1].Y;
			
			p0.X = (int)((i+0)*wfactor);
			p0.Y = scopeHeight - (int)(y0 * hfactor);
			p1.X = (int)((i+1)*wfactor);
			p1.Y = scopeHeight - (int)(y1 * hfactor);
			scopeGraphics.DrawLine(pen, p0, p1);
		}	
		pen.Dispose();
		stringFont.Dispose();
		stringBrush.Dispose();
	}
}

/// <summary>
/// Draws the same way as WaveFormY but plots Cb, with its upper reference line at 240.
/// </summary>
public class WaveFormCb : ISoftScopePlugin.ISoftScopePlugin
{
	public WaveFormCb()
	{
	}

	public String Name
	{
		get
		{
			return "Waveform Monitor (Cb) v1.0";
		}

	}

	public void OnLoad()
	{
	}

	public void OnUnload()
	{
	}

	public void OnFrame(ARGBImageInfo argb, AYUVImageInfo ayuv, ColorSpace colorSpace, Panel scopePanel, int scopeWidth, int scopeHeight, Graphics scopeGraphics)
	{
		int i, y0, y1;
		Pen pen = new Pen(Color.Green);
		Point p0 = new Point(), p1 = new Point();
		
		float hfactor = ((float)scopeHeight / 256.0f);
		float wfactor = (float)scopeWidth / (float)argb.ScanLine.Length;
		
		scopeGraphics.Clear(Color.Black);
		
		Font stringFont = new Font("Arial", 8);
		SolidBrush stringBrush = new SolidBrush(Color.Green);

		pen.Color = Color.Red;
		p0.X = 0;
		p0.Y = scopeHeight - (int)(16.0f * hfactor);
		p1.X = scopeWidth;
		p1.Y = scopeHeight - (int)(16.0f * hfactor);
		scopeGraphics.DrawLine(pen, p0, p1);
		p0.X = 472;
		scopeGraphics.DrawString("16 Cb", stringFont, stringBrush, p0);
		p0.X = 0;
		// Cb uses 240 as its upper limit, where Y uses 235.
		p0.Y = scopeHeight - (int)(240.0f * hfactor);
		p1.Y = scopeHeight - (int)(240.0f * hfactor);
		scopeGraphics.DrawLine(pen, p0, p1);
		p0.Y -= 13;
		scopeGraphics.DrawString("240 Cb", stringFont, stringBrush, p0);
		
		pen.Color = Color.Green;			
		for (i = 0; i < ayuv.ScanLine.Length - 1; i++)
		{
			// Here y0 and y1 hold Cb values.
			y0 = ayuv.ScanLine[i+0].Cb;
			y1 = ayuv.ScanLine[i+1].Cb;
			
			p0.X = (int)((i+0)*wfactor);
			p0.Y = scopeHeight - (int)(y0 * hfactor);
			p1.X = (int)((i+1)*wfactor);
			p1.Y = scopeHeight - (int)(y1 * hfactor);
			scopeGraphics.DrawLine(pen, p0, p1);
		}	
		pen.Dispose();
		stringFont.Dispose();
		stringBrush.Dispose();
	}
}

/// <summary>
/// Draws the same way as WaveFormCb but plots the Cr component.
/// </summary>
public class WaveFormCr : ISoftScopePlugin.ISoftScopePlugin
{
	public WaveFormCr()
	{
	}

	public String Name
	{
		get
		{
			return "Waveform Monitor (Cr) v1.0";
		}

	}

	public void OnLoad()
	{
	}

	public void OnUnload()
	{
	}

	public void OnFrame(ARGBImageInfo argb, AYUVImageInfo ayuv, ColorSpace colorSpace, Panel scopePanel, int scopeWidth, int scopeHeight, Graphics scopeGraphics)
	{
		int i, y0, y1;
		Pen pen = new Pen(Color.Green);
		Point p0 = new Point(), p1 = new Point();
		
		float hfactor = ((float)scopeHeight / 256.0f);
		float wfactor = (float)scopeWidth / (float)argb.ScanLine.Length;
		
		scopeGraphics.Clear(Color.Black);
		
		Font stringFont = new Font("Arial", 8);
		SolidBrush stringBrush = new SolidBrush(Color.Green);

		pen.Color = Color.Red;
		p0.X = 0;
		p0.Y = scopeHeight - (int)(16.0f * hfactor);
		p1.X = scopeWidth;
		p1.Y = scopeHeight - (int)(16.0f * hfactor);
		scopeGraphics.DrawLine(pen, p0, p1);
		p0.X = 472;
		scopeGraphics.DrawString("16 Cr", stringFont, stringBrush, p0);
		p0.X = 0;
		p0.Y = scopeHeight - (int)(240.0f * hfactor);
		p1.Y = scopeHeight - (int)(240.0f * hfactor);
		scopeGraphics.DrawLine(pen, p0, p1);
		p0.Y -= 13;
		scopeGraphics.DrawString("240 Cr", stringFont, stringBrush, p0);
		
		pen.Color = Color.Green;			
		for (i = 0; i < ayuv.ScanLine.Length - 1; i++)
		{
			// Here y0 and y1 hold Cr values.
			y0 = ayuv.ScanLine[i+0].Cr;
			y1 = ayuv.ScanLine[i+1].Cr;
			
			p0.X = (int)((i+0)*wfactor);
			p0.Y = scopeHeight - (int)(y0 * hfactor);
			p1.X = (int)((i+1)*wfactor);
			p1.Y = scopeHeight - (int)(y1 * hfactor);
			scopeGraphics.DrawLine(pen, p0, p1);
		}	
		pen.Dispose();
		stringFont.Dispose();
		stringBrush.Dispose();
	}
}
