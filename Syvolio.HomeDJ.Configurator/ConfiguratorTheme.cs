/*
 * Applies a dark colour scheme to a Windows Forms UI by sweeping each open form's control tree
 * whenever the application goes idle. Apply records each control in a weak table so it is styled
 * only once. It then gives the control its parent's back colour and adjusts it by type, name and
 * original foreground colour. Finally it hooks ControlAdded and recurses, so children added later
 * are styled too. Check boxes, disabled buttons, drop-down lists and list-view headers get
 * painting handlers that read the palette when they paint. Under high contrast nothing is
 * restyled, and DPI access goes through wrappers that avoid members Mono lacks.
 */
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Syvolio.HomeDJ.Configurator;

internal static class ConfiguratorTheme
{
	[DllImport("dwmapi.dll", PreserveSig = true)]
	private static extern int DwmSetWindowAttribute(nint window, int attribute, ref int value, int size);

	/// <summary>
	/// Marks controls already themed; a ConditionalWeakTable does not keep its keys alive, so
	/// disposed controls can still be collected.
	/// </summary>
	private static readonly ConditionalWeakTable<Control, object> themed = new();

	/// <summary>
	/// Each colour is computed on every read, so the high-contrast check inside it is made at the
	/// moment a handler paints, not when the control was themed.
	/// </summary>
	internal static Color Background => SystemInformation.HighContrast ? SystemColors.Control : ColorTranslator.FromHtml("#0b1017");
	internal static Color Surface => ColorTranslator.FromHtml("#141b24");
	internal static Color Elevated => ColorTranslator.FromHtml("#1b2531");
	internal static Color Border => ColorTranslator.FromHtml("#2a394a");
	internal static Color Accent => SystemInformation.HighContrast ? SystemColors.Highlight : ColorTranslator.FromHtml("#69b8ff");
	internal static Color Text => SystemInformation.HighContrast ? SystemColors.ControlText : ColorTranslator.FromHtml("#f4f7fb");
	internal static Color Muted => ColorTranslator.FromHtml("#9eadbd");
	internal static Color Danger => SystemInformation.HighContrast ? Color.Red : ColorTranslator.FromHtml("#f0b8b8");
	internal static Color Success => SystemInformation.HighContrast ? Color.Green : ColorTranslator.FromHtml("#82d6ac");

	// Mono's WinForms has no Control.DeviceDpi nor DpiChanged* (MissingMethodException): it lays out at 96 dpi.
	internal static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;
	/// <summary>
	/// The Control.DeviceDpi reference sits in its own non-inlined method, so it is compiled only
	/// when that method is called, which happens only off Mono.
	/// </summary>
	internal static int DeviceDpi(Control control) => IsMono ? 96 : WindowsDpi(control);
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static int WindowsDpi(Control control) => control.DeviceDpi;
	internal static void DpiChangedAfterParent(Control control, EventHandler handler) { if (!IsMono) Subscribe(control, handler); }
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static void Subscribe(Control control, EventHandler handler) => control.DpiChangedAfterParent += handler;

	internal static void Initialize()
	{
		// Each open form is swept whenever the application goes idle; every
		// control is themed only once.
		Application.Idle += (_, _) =>
		{
			// Mono's message box is a Form of its own that draws its text in black: it keeps its system colours.
			foreach (Form form in Application.OpenForms)
				if (!(IsMono && form.GetType().Name == "MessageBoxForm"))
					Apply(form);
		};
	}

	internal static void Apply(Control control)
	{
		// Under high contrast Apply does nothing and records nothing, so if high contrast is later
		// switched off, the next idle sweep themes the controls then.
		if (SystemInformation.HighContrast || themed.TryGetValue(control, out _))
			return;

		themed.Add(control, new object());
		// Red or DarkRed maps to Danger, Green or DarkGreen to Success, and any other colour to
		// Text.
		Color foreColor = control.ForeColor;
		control.ForeColor = foreColor == Color.Red || foreColor == Color.DarkRed
			? Danger
			: foreColor == Color.Green || foreColor == Color.DarkGreen
				? Success
				: Text;
		// Apply reaches a parent before its children, so the parent's colour here is already
		// themed; the switch below may still override it.
		control.BackColor = control.Parent?.BackColor ?? Background;

		switch (control)
		{
			case Form form:
				form.BackColor = Background;
				// The handler also covers a handle created later or recreated, because DWM
				// attributes belong to the window handle.
				form.HandleCreated += (_, _) => DarkTitleBar(form);
				if (form.IsHandleCreated)
					DarkTitleBar(form);
				break;
			case TabControl tabs:
				tabs.BackColor = Background;
				break;
			// TabPage derives from Panel, so this case must stay above the Panel case or pages
			// would take the Surface colour.
			case TabPage page:
				page.UseVisualStyleBackColor = false;
				page.BackColor = Background;
				break;
			case Syvolio.HomeDJ.Configurator.Wizard.Header header:
				header.BackColor = Surface;
				break;
			case GroupBox group:
				group.BackColor = Surface;
				group.FlatStyle = FlatStyle.Flat;
				break;
			// A borderless panel keeps its parent's colour from above, except the two named cards.
			// A bordered panel gets the Surface fill.
			case Panel panel:
				if (panel.BorderStyle == BorderStyle.None)
				{
					if (panel is TableLayoutPanel card && (card.Name == "MyPrivelixCard" || card.Name == "UpdateAvailableCard"))
					{
						card.BackColor = Elevated;
						if (card.Name == "UpdateAvailableCard")
							card.Paint += (_, args) =>
							{
								using Pen border = new Pen(Accent);
								// Width - 1 and Height - 1 keep the right and bottom edges inside
								// the client area.
								args.Graphics.DrawRectangle(border, 0, 0, card.Width - 1, card.Height - 1);
							};
					}
					break;
				}

				panel.BackColor = Surface;
				break;
			// LinkLabel derives from Label, so it must be matched before the Label case.
			case LinkLabel link:
				// This link sits on the card's Elevated fill, not the page
				// background, so it needs its own backdrop.
				if (link.Name == "MyPrivelixLink")
					link.BackColor = Elevated;
				// A link with an empty LinkArea has no clickable part, so it is shown as muted
				// plain text.
				if (link.LinkArea.Length == 0)
					link.ForeColor = Muted;
				link.LinkColor = Accent;
				link.ActiveLinkColor = Text;
				link.VisitedLinkColor = Accent;
				link.DisabledLinkColor = Muted;
				if (IsMono) link.TextAlign = ContentAlignment.MiddleLeft; // Mono draws a centred or right-aligned link only in part
				break;
			case Label label when IsMono && !label.AutoSize && label.Height < label.Font.Height:
				label.MinimumSize = new Size(0, label.Font.Height + 4); // Mono draws nothing in a label lower than its text
				break;
			case Button button:
				// The two scan buttons get their own blue or red palettes; every other button
				// falls back to Elevated, Border and Muted.
				bool startScan = button.Name == "_scanStart";
				bool stopScan = button.Name == "_scanStop" || button.Name == "_stopScan";
				Color enabledSurface = startScan ? ColorTranslator.FromHtml("#183a56") : stopScan ? ColorTranslator.FromHtml("#4a2730") : Elevated;
				Color enabledBorder = startScan ? ColorTranslator.FromHtml("#407aa4") : stopScan ? ColorTranslator.FromHtml("#a05d6a") : Border;
				Color disabledSurface = startScan ? ColorTranslator.FromHtml("#182a39") : stopScan ? ColorTranslator.FromHtml("#30232b") : Elevated;
				Color disabledText = startScan ? ColorTranslator.FromHtml("#8aa5ba") : stopScan ? ColorTranslator.FromHtml("#b599a0") : Muted;
				button.UseVisualStyleBackColor = false;
				button.FlatStyle = FlatStyle.Flat;
				button.BackColor = enabledSurface;
				// Other buttons keep the foreground already chosen above.
				button.ForeColor = startScan ? ColorTranslator.FromHtml("#b9e0ff") : stopScan ? ColorTranslator.FromHtml("#ffd0d5") : button.ForeColor;
				button.FlatAppearance.BorderColor = enabledBorder;
				button.FlatAppearance.MouseOverBackColor = ColorTranslator.FromHtml(startScan ? "#244f70" : stopScan ? "#60333d" : "#2a394a");
				button.FlatAppearance.MouseDownBackColor = ColorTranslator.FromHtml(startScan ? "#306384" : stopScan ? "#76404b" : "#354b63");
				// Paint runs after the button draws itself, so this handler covers the whole
				// client area when the button is disabled.
				button.Paint += (_, args) =>
				{
					// Disabled buttons are painted by hand so their text stays
					// readable on the dark fill.
					if (button.Enabled
						|| SystemInformation.HighContrast)
						return;
					using (SolidBrush fill = new SolidBrush(disabledSurface))
					{
						args.Graphics.FillRectangle(fill, button.ClientRectangle);
					}
					using (Pen border = new Pen(startScan ? ColorTranslator.FromHtml("#304958") : stopScan ? ColorTranslator.FromHtml("#584049") : Border))
					{
						args.Graphics.DrawRectangle(border, 0, 0, button.Width - 1, button.Height - 1);
					}
					TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak;
					if (!button.UseMnemonic)
					{
						flags |= TextFormatFlags.NoPrefix;
					}
					TextRenderer.DrawText(args.Graphics, button.Text, button.Font,
						Rectangle.Inflate(button.ClientRectangle, -4, -2), disabledText, flags);
				};
				break;
			// Example at 144 dpi: the glyph is 51 px wide with a 12 px gap, giving a left padding
			// of 63. The minimum height is the larger of the font height plus 4 and 36. These
			// sizes are fixed when the control is themed.
			case CheckBox check:
				check.UseVisualStyleBackColor = false;
				// Check boxes are drawn as toggle switches by PaintSwitch.
				check.Appearance = Appearance.Button;
				check.FlatStyle = FlatStyle.Flat;
				check.FlatAppearance.BorderSize = 0;
				check.AutoSize = true;
				int glyphWidth = (int)Math.Round(34d * DeviceDpi(check) / 96d);
				int glyphGap = (int)Math.Round(8d * DeviceDpi(check) / 96d);
				check.Padding = new Padding(glyphWidth + glyphGap, 2, 4, 2);
				check.MinimumSize = new Size(
					glyphWidth + glyphGap + TextRenderer.MeasureText(check.Text, check.Font).Width + 8,
					Math.Max(check.Font.Height + 4, (int)Math.Round(24d * DeviceDpi(check) / 96d)));
				check.Paint += (_, args) => PaintSwitch(check, args.Graphics);
				// PaintSwitch depends on Checked, Enabled and focus, so each change forces a
				// repaint.
				check.CheckedChanged += (_, _) => check.Invalidate();
				check.EnabledChanged += (_, _) => check.Invalidate();
				check.GotFocus += (_, _) => check.Invalidate();
				check.LostFocus += (_, _) => check.Invalidate();
				break;
			case RadioButton radio:
				radio.UseVisualStyleBackColor = false;
				radio.FlatStyle = FlatStyle.Flat;
				break;
			case TextBoxBase textBox:
				textBox.BackColor = Surface;
				textBox.BorderStyle = BorderStyle.FixedSingle;
				break;
			case ComboBox combo:
				combo.BackColor = Elevated;
				combo.FlatStyle = FlatStyle.Flat;
				// Only drop-down lists are owner-drawn, so editable combo boxes keep their normal
				// drawing.
				if (combo.DropDownStyle == ComboBoxStyle.DropDownList)
				{
					combo.DrawMode = DrawMode.OwnerDrawFixed;
					combo.ItemHeight = Math.Max(combo.ItemHeight, combo.Font.Height + 4);
					combo.DrawItem += (_, args) =>
					{
						using (SolidBrush fill = new SolidBrush(combo.Enabled && (args.State & DrawItemState.Selected) != 0
							? Border : Elevated))
						{
							args.Graphics.FillRectangle(fill, args.Bounds);
						}
						// Index -1 is the closed box with no item selected, so the combo's own
						// Text is drawn.
						string text = args.Index >= 0 ? combo.GetItemText(combo.Items[args.Index]) : combo.Text;
						TextRenderer.DrawText(args.Graphics, text, combo.Font,
							Rectangle.Inflate(args.Bounds, -3, 0), combo.Enabled ? Text : Muted,
							TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
						if (combo.Enabled) args.DrawFocusRectangle();
					};
					combo.EnabledChanged += (_, _) => combo.Invalidate();
				}
				break;
			case ListBox listBox:
				listBox.BackColor = listBox.Name == "PageNavigation" ? Background : Surface;
				break;
			case ListView listView:
				listView.BackColor = Surface;
				// Items and sub-items fall back to default drawing, so only column headers, and
				// items in Details view, lose their default drawing.
				listView.OwnerDraw = true;
				listView.DrawColumnHeader += (_, args) =>
				{
					using (SolidBrush fill = new SolidBrush(Elevated)) args.Graphics.FillRectangle(fill, args.Bounds);
					TextRenderer.DrawText(args.Graphics, args.Header!.Text, listView.Font, Rectangle.Inflate(args.Bounds, -4, 0), Text, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
				};
				listView.DrawItem += (_, args) => { if (listView.View != View.Details) args.DrawDefault = true; };
				listView.DrawSubItem += (_, args) => args.DrawDefault = true;
				break;
			case DataGridView grid:
				grid.BackgroundColor = Surface;
				grid.GridColor = Border;
				// Header colour styles take effect only once header visual styles are turned off.
				grid.EnableHeadersVisualStyles = false;
				grid.BorderStyle = BorderStyle.None;
				grid.DefaultCellStyle.BackColor = Surface;
				grid.DefaultCellStyle.ForeColor = Text;
				grid.DefaultCellStyle.SelectionBackColor = Elevated;
				grid.DefaultCellStyle.SelectionForeColor = Accent;
				grid.AlternatingRowsDefaultCellStyle.BackColor = Background;
				grid.ColumnHeadersDefaultCellStyle.BackColor = Elevated;
				grid.ColumnHeadersDefaultCellStyle.ForeColor = Text;
				grid.ColumnHeadersDefaultCellStyle.SelectionBackColor = Elevated;
				grid.RowHeadersDefaultCellStyle.BackColor = Elevated;
				grid.RowHeadersDefaultCellStyle.ForeColor = Text;
				break;
		}

		// Controls added later are themed through this handler. Children already present are
		// reached by the loop below, and the weak table stops a control from being styled twice.
		control.ControlAdded += (_, args) => Apply(args.Control!);
		foreach (Control child in control.Controls)
			Apply(child);
	}

	private static void DarkTitleBar(Form form)
	{
		if (Environment.OSVersion.Platform != PlatformID.Win32NT) return; // no dwmapi elsewhere
		int enabled = 1;
		DwmSetWindowAttribute(form.Handle, 20, ref enabled, sizeof(int));
	}

	/// <summary>
	/// At 96 dpi with a 24 px tall control, the track is 34 × 18 with top 3. The knob is 14 px
	/// across, at x 18 when checked or x 2 when unchecked, and its top is 5.
	/// </summary>
	private static void PaintSwitch(CheckBox check, Graphics graphics)
	{
		// The check box has already drawn itself as a flat button, so the whole surface is wiped
		// before the switch is drawn.
		graphics.Clear(check.Parent?.BackColor ?? Background);
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		float scale = DeviceDpi(check) / 96f;
		float width = 34f * scale;
		float height = 18f * scale;
		float top = (check.Height - height) / 2f;
		Color track = check.Checked ? (check.Enabled ? Accent : Muted) : Border;
		using (GraphicsPath path = new GraphicsPath())
		using (SolidBrush fill = new SolidBrush(track))
		{
			// Two half-circle arcs with a diameter equal to the track height, closed together,
			// form the rounded track.
			path.AddArc(0, top, height, height, 90, 180);
			path.AddArc(width - height, top, height, height, 270, 180);
			path.CloseFigure();
			graphics.FillPath(fill, path);
		}
		float knob = height - 4f * scale;
		float knobX = check.Checked ? width - knob - 2f * scale : 2f * scale;
		using (SolidBrush fill = new SolidBrush(check.Checked ? Background : Text))
			graphics.FillEllipse(fill, knobX, top + 2f * scale, knob, knob);
		// The text starts at the left padding, so it sits to the right of the switch glyph.
		Rectangle bounds = new Rectangle(check.Padding.Left, 0,
			Math.Max(0, check.Width - check.Padding.Horizontal), check.Height);
		TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak;
		if (!check.UseMnemonic)
			flags |= TextFormatFlags.NoPrefix;
		TextRenderer.DrawText(graphics, check.Text, check.Font, bounds,
			check.Enabled ? Text : Muted, flags);
		if (check.Focused)
			ControlPaint.DrawFocusRectangle(graphics, Rectangle.Inflate(check.ClientRectangle, -1, -1),
				Text, check.Parent?.BackColor ?? Background);
	}
}
