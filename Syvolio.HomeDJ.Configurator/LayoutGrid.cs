namespace Syvolio.HomeDJ.Configurator;

/// <summary>Builds the auto-sizing TableLayoutPanel grids the pages are laid out with.</summary>
internal static class LayoutGrid
{
    public static TableLayoutPanel Create(params ColumnStyle[] columns)
    {
        var grid = new TableLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Top, ColumnCount = columns.Length, Margin = Padding.Empty };
        foreach (var column in columns)
            grid.ColumnStyles.Add(column);
        return grid;
    }

    public static ColumnStyle Fill(float percent = 100f) => new(SizeType.Percent, percent);

    public static ColumnStyle Auto() => new(SizeType.AutoSize);

    /// <summary>Puts the control in the cell; fill docks it to the cell, else it keeps its size at the left.</summary>
    public static void Put(TableLayoutPanel grid, Control control, int row = 0, int column = 0, int columnSpan = 1, bool fill = true)
    {
        while (grid.RowStyles.Count <= row)
            grid.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        grid.RowCount = Math.Max(grid.RowCount, row + 1);
        if (fill)
            control.Dock = DockStyle.Fill;
        else
            control.Anchor = AnchorStyles.Left;
        grid.Controls.Add(control, column, row);
        if (columnSpan > 1)
            grid.SetColumnSpan(control, columnSpan);
    }

    /// <summary>Makes the form a fixed dialog that sizes itself around the returned grid.</summary>
    public static TableLayoutPanel Dialog(Form form, string title)
    {
        form.Text = title;
        form.FormBorderStyle = FormBorderStyle.FixedDialog;
        form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
        form.StartPosition = FormStartPosition.CenterParent;
        form.AutoSize = true;
        form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        var grid = Create(Fill());
        grid.Padding = new Padding(12);
        grid.Dock = DockStyle.None; // Mono leaves a top-docked grid out of the form's size (1 px wide)
        form.Controls.Add(grid);
        return grid;
    }

    public static void Group(GroupBox group, Control content)
    {
        content.Dock = DockStyle.Top;
        group.Controls.Add(content);
        group.AutoSize = true;
        group.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    }

    public static FlowLayoutPanel Commands(params Control[] commands)
    {
        var panel = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Fill, WrapContents = true, Margin = Padding.Empty };
        panel.Controls.AddRange(commands);
        return panel;
    }
}

/// <summary>The group box of the configurator's pages; ConfiguratorTheme colours it.</summary>
public class ThemeGroupBox : GroupBox
{
}

/// <summary>The progress bar of the configurator's pages; ConfiguratorTheme colours it.</summary>
public class ThemeProgressBar : ProgressBar
{
}
