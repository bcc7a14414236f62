using System.Drawing.Drawing2D;

namespace Syvolio.HomeDJ.Configurator.Controls;

/// <summary>A panel filled with a vertical gradient from StartColor to EndColor (StartColor alone when EndColor is empty).</summary>
public class GradientPanel : Panel
{
    public Color StartColor { get; set; }
    public Color EndColor { get; set; }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        base.OnPaintBackground(e);
        if (StartColor.IsEmpty || BackgroundImage != null || Width == 0 || Height == 0)
            return;
        using var brush = new LinearGradientBrush(ClientRectangle, StartColor, EndColor.IsEmpty ? StartColor : EndColor, LinearGradientMode.Vertical);
        e.Graphics.FillRectangle(brush, ClientRectangle);
    }
}
