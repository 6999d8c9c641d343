/// <summary>
/// Measures and draws text with GDI on the graphics it is given, as the caption of a panel.
/// </summary>
internal sealed class GdiTextRenderer : System.IDisposable {
    private System.Drawing.Graphics graphics;

    public GdiTextRenderer(System.Drawing.Graphics graphics) {
        this.graphics = graphics;
    }

    public System.Drawing.Size MeasureText(string text, System.Drawing.Font font) {
        return System.Windows.Forms.TextRenderer.MeasureText(this.graphics, text, font);
    }

    public void DrawText(string text, System.Drawing.Point location, System.Drawing.Font font, System.Drawing.Color color) {
        System.Windows.Forms.TextRenderer.DrawText(this.graphics, text, font, location, color);
    }

    /// <summary>
    /// Nothing to release: the graphics belongs to the caller.
    /// </summary>
    public void Dispose() {
    }
}
