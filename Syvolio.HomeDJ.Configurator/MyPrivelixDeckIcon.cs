/*
 * Draws a fixed boombox picture laid out on a 100 × 52 design grid, scaled evenly to fit the
 * control and centred in it. Rounded draws each rounded rectangle by filling it and then outlining
 * it.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace Syvolio.HomeDJ.Configurator;

/// <summary>
/// A small boombox glyph for the My Privelix card.
/// </summary>
internal sealed class MyPrivelixDeckIcon : Control
{
	internal MyPrivelixDeckIcon()
	{
		// All painting happens in OnPaint into a double buffer, with the background erase skipped,
		// so resizing does not flicker.
		SetStyle(ControlStyles.AllPaintingInWmPaint
			| ControlStyles.OptimizedDoubleBuffer
			| ControlStyles.UserPaint, true);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		Graphics g = e.Graphics;
		g.SmoothingMode = SmoothingMode.AntiAlias;
		// The smaller ratio keeps the aspect ratio. For a 50 × 52 control the scale is 0.5, so the
		// picture is 50 × 26 and is shifted down 13 px to centre it.
		float scale = Math.Min(Width / 100f, Height / 52f);
		// A zero-sized control gives scale 0, so nothing is drawn.
		if (scale <= 0f) return;
		g.TranslateTransform((Width - 100f * scale) / 2f, (Height - 52f * scale) / 2f);
		g.ScaleTransform(scale, scale);

		Color ink = ColorTranslator.FromHtml("#78858a");
		Color faint = ColorTranslator.FromHtml("#465155");
		Rounded(g, 1, 1, 98, 48, 5, faint, ink, 1.5f);
		using (Pen handle = new Pen(Color.FromArgb(128, ink), 0.5f))
		{
			g.DrawLine(handle, 5, 6, 95, 6);
			g.DrawLine(handle, 5, 45, 95, 45);
		}
		Rounded(g, 6, 10, 43, 30, 3, ColorTranslator.FromHtml("#0d161a"), ink, .5f);
		Rounded(g, 9, 13, 37, 22, 3, ColorTranslator.FromHtml("#566167"), ink, .5f);
		using (Pen silver = new Pen(Color.FromArgb(153, ColorTranslator.FromHtml("#bfc9cb")), 1))
		{
			g.DrawLine(silver, 13, 17, 42, 17);
		}
		using (SolidBrush fill = new SolidBrush(ColorTranslator.FromHtml("#121b20")))
		using (Pen rim = new Pen(ColorTranslator.FromHtml("#c8c9bf"), 1.5f))
		using (SolidBrush reel = new SolidBrush(ink))
		{
			// There are two reels, each a 12-unit circle with a rim and a 4-unit hub, centred at x
			// 19 and 36.
			foreach (int cx in new[] { 19, 36 })
			{
				g.FillEllipse(fill, cx - 6, 20, 12, 12);
				g.DrawEllipse(rim, cx - 6, 20, 12, 12);
				g.FillEllipse(reel, cx - 2, 24, 4, 4);
			}
		}
		Rounded(g, 54, 10, 40, 20, 2, ColorTranslator.FromHtml("#10191e"), ink, .5f);
		using (Pen speaker = new Pen(ColorTranslator.FromHtml("#bbc9b8"), 1))
		{
			g.DrawLines(speaker, new PointF[] { new PointF(58, 24), new PointF(58, 19), new PointF(68, 19), new PointF(68, 24) });
			g.DrawLines(speaker, new PointF[] { new PointF(77, 24), new PointF(77, 19), new PointF(87, 19), new PointF(87, 24) });
			g.DrawLine(speaker, 63, 24, 66, 20);
			g.DrawLine(speaker, 82, 24, 85, 20);
		}
		Rounded(g, 54, 34, 40, 7, 1, ColorTranslator.FromHtml("#758287"), ink, .5f);
		using (Pen notches = new Pen(faint, 1))
			foreach (float x in new[] { 62f, 70f, 78f, 86f }) g.DrawLine(notches, x, 34, x, 41);
	}

	private static void Rounded(Graphics g, float x, float y, float width, float height,
		float radius, Color fill, Color stroke, float line)
	{
		using (GraphicsPath path = new GraphicsPath())
		{
			float d = radius * 2;
			// The corners are added clockwise from top-left, each a 90° arc with a diameter of
			// twice the radius; CloseFigure joins the straight edges between them.
			path.AddArc(x, y, d, d, 180, 90); path.AddArc(x + width - d, y, d, d, 270, 90);
			path.AddArc(x + width - d, y + height - d, d, d, 0, 90); path.AddArc(x, y + height - d, d, d, 90, 90);
			path.CloseFigure();
			using (SolidBrush body = new SolidBrush(fill)) g.FillPath(body, path);
			using (Pen edge = new Pen(stroke, line)) g.DrawPath(edge, path);
		}
	}
}
