/*
 * Draws every reading passed to AddReading, repainting after each one. From field 3 on, each group
 * of three fields in the newest reading is a name, a value and a unit. Each group's values over
 * time become one coloured line, and its latest value goes in a legend row along the top.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Manta2_Control_Software
{
	/// <summary>Plots the readings received so far: one line a parameter, each scaled to its own range.</summary>
	public class Graphs : Form
	{
		/// <summary>
		/// Static, so readings survive MyForms building a new window after this one is disposed.
		/// </summary>
		private static readonly List<string[]> readings = new List<string[]>();
		private static readonly Color[] colors = { Color.Red, Color.Blue, Color.Green, Color.DarkOrange, Color.Purple, Color.Brown, Color.Black };

		public Graphs()
		{
			Text = "Graphs";
			ClientSize = new Size(780, 400);
			BackColor = Color.White;
			DoubleBuffered = true;
			ResizeRedraw = true;
			Paint += Graphs_Paint;
		}

		public bool IsGraphInitialized => readings.Count > 0;

		internal void AddReading(string[] parts)
		{
			readings.Add(parts);
			Invalidate();
		}

		private void Graphs_Paint(object sender, PaintEventArgs e)
		{
			if (readings.Count == 0)
			{
				return;
			}
			string[] last = readings[readings.Count - 1];
			float width = ClientSize.Width - 20, height = ClientSize.Height - 40;
			for (int column = 3; column < last.Length; column += 3)
			{
				// Only readings with the newest one's field count are plotted, so a change in
				// field count hides older rows. Values are parsed with '.' as the decimal point
				// whatever the machine's culture.
				double[] values = readings.Where(r => r.Length == last.Length).Select(r => double.Parse(r[column + 1], CultureInfo.InvariantCulture)).ToArray();
				// The span floor stops a constant series from dividing by zero; such a series
				// draws along the bottom.
				double min = values.Min(), span = Math.Max(values.Max() - min, 1e-9);
				// With ClientSize 780x400, the plot is 760 wide and 360 high: the minimum sits at
				// y 390, the maximum at y 30, and n points run from x 10 to x 770. A single point
				// stays at x 10.
				PointF[] points = values.Select((v, i) => new PointF(10 + width * i / Math.Max(values.Length - 1, 1), 30 + height - (float)((v - min) / span * height))).ToArray();
				using (Brush brush = new SolidBrush(colors[column / 3 % colors.Length]))
				using (Pen pen = new Pen(brush, 2))
				{
					// DrawLines needs at least two points.
					if (points.Length > 1)
					{
						e.Graphics.DrawLines(pen, points);
					}
					// Legend entries are 150 px apart: field 3 at x 10, field 6 at x 160.
					e.Graphics.DrawString(last[column] + " " + last[column + 1] + " " + last[column + 2], Font, brush, 10 + 150 * (column / 3 - 1), 6);
				}
			}
		}
	}
}
