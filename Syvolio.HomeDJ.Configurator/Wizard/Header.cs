/*
 * Owner-drawn heading with an optional image at the top left and, to its right, a bold title above
 * a word-wrapped description. TextHeights measures both texts at the width left beside the image.
 * GetPreferredSize and OnPaint both use it, so the layout size and the drawing agree, and each
 * setter repaints.
 */
namespace Syvolio.HomeDJ.Configurator.Wizard;

/// <summary>A page heading: an image, a bold title and a wrapped description.</summary>
public class Header : Control
{
    private string _title = "";
    private string _description = "";
    private Image _image;
    private const TextFormatFlags Flags = TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix;

    public Header()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
    }

    public string Title { get => _title; set { _title = value ?? ""; Invalidate(); } }
    public string Description { get => _description; set { _description = value ?? ""; Invalidate(); } }
    public Image Image { get => _image; set { _image = value; Invalidate(); } }

    /// <summary>
    /// An 8-pixel margin without an image; with one, its width plus 8 pixels on each side.
    /// </summary>
    private int TextLeft => _image == null ? 8 : _image.Width + 16;

    private (int Title, int Description) TextHeights(int width)
    {
        using var bold = new Font(Font, FontStyle.Bold);
        var size = new Size(Math.Max(1, width - TextLeft - 8), 0);
        return (TextRenderer.MeasureText(_title, bold, size, Flags).Height,
            _description.Length == 0 ? 0 : TextRenderer.MeasureText(_description, Font, size, Flags).Height);
    }

    public override Size GetPreferredSize(Size proposedSize)
    {
        // A width of 0, 1 or int.MaxValue is not a real constraint, so the current width is
        // measured instead.
        int width = proposedSize.Width > 1 && proposedSize.Width < int.MaxValue ? proposedSize.Width : Width;
        var heights = TextHeights(width);
        // The 20 covers the 8-pixel top, the 4-pixel gap and the 8-pixel bottom. For example, a
        // title of 16 and a description of 30 give 66, against 64 for a 48-pixel image, so the
        // height is 66.
        return new Size(width, Math.Max(heights.Title + heights.Description + 20, (_image?.Height ?? 0) + 16));
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (_image != null)
            e.Graphics.DrawImage(_image, 8, 8, _image.Width, _image.Height);
        var heights = TextHeights(Width);
        int width = Math.Max(1, Width - TextLeft - 8);
        using (var bold = new Font(Font, FontStyle.Bold))
            TextRenderer.DrawText(e.Graphics, _title, bold, new Rectangle(TextLeft, 8, width, heights.Title), ForeColor, Flags);
        TextRenderer.DrawText(e.Graphics, _description, Font, new Rectangle(TextLeft, 12 + heights.Title, width, Math.Max(0, Height - 12 - heights.Title)), ForeColor, Flags);
    }
}
