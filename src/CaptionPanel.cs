/// <summary>
/// Draws a panel with a caption strip across its top, as tall as the system tool-window caption.
/// The strip uses active caption colors while focus is anywhere inside the control, and inactive
/// ones otherwise. DisplayRectangle leaves out that strip plus one pixel, so docked children are
/// laid out below it. Entering, leaving and text changes repaint only the strip, because only the
/// strip depends on focus or text. A mouse press takes focus, and that in turn triggers the
/// repaint.
/// </summary>
internal class CaptionPanel : System.Windows.Forms.Control {
    public CaptionPanel() {
        base.TabStop = false;
        base.Width = 480;
    }
    
    private System.Drawing.Rectangle GetCaptionRectangle() {
        return new System.Drawing.Rectangle(0, 0, base.ClientRectangle.Width, System.Windows.Forms.SystemInformation.ToolWindowCaptionHeight);
    }
    
    public override System.Drawing.Rectangle DisplayRectangle {
        get {
            System.Drawing.Rectangle clientRectangle = base.ClientRectangle;
            int captionHeight = System.Windows.Forms.SystemInformation.ToolWindowCaptionHeight;
            // Content starts one pixel below the caption; with a caption height of 18 and a client
            // height of 300, children get y = 19 and height 281.
            return new System.Drawing.Rectangle(0, captionHeight + 1, clientRectangle.Width, clientRectangle.Height - captionHeight - 1);
        }
    }
    
    protected override void OnEnter(System.EventArgs e) {
        base.OnEnter(e);
        base.Invalidate(this.GetCaptionRectangle());
    }
    
    protected override void OnLeave(System.EventArgs e) {
        base.OnLeave(e);
        base.Invalidate(this.GetCaptionRectangle());
    }
    
    protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
        base.OnMouseDown(e);
        base.Focus();
    }
    
    protected override void OnTextChanged(System.EventArgs e) {
        base.OnTextChanged(e);
        base.Invalidate(this.GetCaptionRectangle());
    }
    
    /// <summary>
    /// Left empty because OnPaint fills the whole clip rectangle itself, so no separate erase is
    /// needed.
    /// </summary>
    protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent) {
    }
    
    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
        System.Drawing.Graphics graphics = e.Graphics;
        System.Drawing.Rectangle captionRectangle = this.GetCaptionRectangle();
        // The clip area is filled with the plain control color first, then the caption is painted
        // over it.
        graphics.FillRectangle(System.Drawing.SystemBrushes.Control, e.ClipRectangle);
        System.Drawing.Brush captionBrush = System.Drawing.SystemBrushes.InactiveCaption;
        System.Drawing.Color textColor = System.Drawing.SystemColors.InactiveCaptionText;
        // ContainsFocus is also true when a child control holds focus, so the caption stays active
        // while the user works in the content.
        if (base.ContainsFocus) {
            captionBrush = System.Drawing.SystemBrushes.ActiveCaption;
            textColor = System.Drawing.SystemColors.ActiveCaptionText;
        }
        graphics.FillRectangle(captionBrush, captionRectangle);
        if (Text.Length != 0) {
            using (GdiTextRenderer renderer = new GdiTextRenderer(graphics)) {
                System.Drawing.Size textSize = renderer.MeasureText(Text, Font);
                // Text starts 3 pixels from the left and is centered by integer division; a
                // caption of 18 and a measured height of 13 put it at y = 2.
                System.Drawing.Point location = new System.Drawing.Point(3, captionRectangle.Top + (captionRectangle.Height - textSize.Height) / 2);
                renderer.DrawText(Text, location, Font, textColor);
            }
        }
    }
}
