/*
 * Shows a stream's content in a pale yellow scrolling area and picks the view from the extension
 * of a name. Images, icons and cursors become a framed picture, listed text and markup extensions
 * become read-only text, and anything else becomes a hex dump. Icons and cursors are first turned
 * into bitmaps and then go through ShowImage, while text and hex dumps share ShowTextBox. Each new
 * view replaces the previous one through ClearContent.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

internal sealed class PreviewPanel : Panel {
    private Panel contentPanel = new Panel();
    
    public PreviewPanel() {
        this.Initialize();
    }
    
    public void ShowStream(string name, Stream stream) {
        // Lowercased with the invariant culture so ".PNG" matches; a name without an extension
        // gives an empty string and falls through to the hex dump.
        string extension = Path.GetExtension(name).ToLower(CultureInfo.InvariantCulture);
        switch (extension) {
            case ".bmp":
            case ".emf":
            case ".exif":
            case ".gif":
            case ".jpeg":
            case ".jpg":
            case ".png":
            case ".tif":
            case ".tiff":
            case ".wmf":
                // The bitmap is not disposed here because the picture box keeps displaying it.
                this.ShowImage(new Bitmap(stream));
                return;
            case ".ico":
                // The icon can be disposed right after ShowIcon, since ShowIcon has already copied
                // it into a bitmap.
                using (Icon icon = new Icon(stream)) {
                    this.ShowIcon(icon);
                }
                return;
            case ".cur":
                using (Cursor cursor = new Cursor(stream)) {
                    this.ShowCursor(cursor);
                }
                return;
            case ".txt":
            case ".xml":
            case ".xsl":
            case ".xsd":
            case ".css":
            case ".htm":
            case ".html":
            case ".asp":
            case ".aspx":
                // Reads from the stream's current position to its end.
                this.ShowText(new StreamReader(stream).ReadToEnd());
                return;
        }
        // The byte count comes from Length, so the stream must support it; ReadBytes returns fewer
        // bytes if the position is not at the start.
        this.ShowBytes(new BinaryReader(stream).ReadBytes((int)stream.Length));
    }
    
    private void Initialize() {
        this.Dock = DockStyle.Fill;
        contentPanel.BackColor = Color.FromArgb(255, 255, 225);
        contentPanel.TabStop = false;
        contentPanel.Dock = DockStyle.Fill;
        contentPanel.AutoScroll = true;
        base.Controls.Add(contentPanel);
    }
    
    public void ShowImage(Image image) {
        PictureBox pictureBox = new PictureBox();
        pictureBox.Image = image;
        pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
        Size margin = new Size(0, 0);
        // With AutoSize the picture box already matches the image, so this is the spare width; a
        // 200-pixel image in a 600-pixel panel leaves 400, which places the frame at x = 200,
        // centered.
        int horizontalSpace = contentPanel.Size.Width - pictureBox.Size.Width;
        int verticalSpace = contentPanel.Size.Height - pictureBox.Size.Height;
        // When the image nearly fills or exceeds the panel, the gap is fixed at 80 so the frame
        // starts 40 pixels in, and the 40-pixel scroll margin keeps the same gap past the far
        // edge.
        if (horizontalSpace < 80) {
            horizontalSpace = 80;
            margin.Width = 40;
        }
        if (verticalSpace < 80) {
            verticalSpace = 80;
            margin.Height = 40;
        }
        contentPanel.AutoScrollMargin = margin;
        Panel frame = new Panel();
        frame.BorderStyle = BorderStyle.FixedSingle;
        frame.Location = new Point(horizontalSpace / 2, verticalSpace / 2);
        // Two extra pixels make room for the one-pixel FixedSingle border on each side.
        frame.Size = new Size(pictureBox.Size.Width + 2, pictureBox.Size.Height + 2);
        frame.Controls.Add(pictureBox);
        this.ClearContent();
        contentPanel.Controls.Add(frame);
    }
    
    public void ShowIcon(Icon icon) {
        this.ShowImage(icon.ToBitmap());
    }
    
    public void ShowCursor(Cursor cursor) {
        Bitmap bitmap = new Bitmap(cursor.Size.Width, cursor.Size.Height);
        using (Graphics graphics = Graphics.FromImage(bitmap))
        using (SolidBrush brush = new SolidBrush(Color.DarkCyan)) {
            graphics.FillRectangle(brush, 0, 0, bitmap.Width, bitmap.Height);
            cursor.Draw(graphics, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
        }
        this.ShowImage(bitmap);
    }
    
    public void ShowText(string text) {
        this.ShowTextBox(text);
    }
    
    public void ShowBytes(byte[] bytes) {
        StringBuilder builder = new StringBuilder();
        ASCIIEncoding encoding = new ASCIIEncoding();
        for (int offset = 0; offset < bytes.Length; offset += 16) {
            // Each row holds a six-digit hex offset (offset 32 prints as 000020), then 16 byte
            // columns padded with blanks on a short last row so the character column lines up,
            // then the characters.
            builder.Append(offset.ToString("X6", CultureInfo.InvariantCulture));
            builder.Append(": ");
            for (int i = offset; i < offset + 16; i++) {
                builder.Append(i < bytes.Length ? bytes[i].ToString("X2", CultureInfo.InvariantCulture) : "  ");
                builder.Append(" ");
            }
            builder.Append(" ");
            for (int i = offset; i < offset + 16 && i < bytes.Length; i++) {
                // ASCIIEncoding turns bytes above 0x7F into '?', and control characters are shown
                // as dots so the row stays on one line.
                char character = encoding.GetChars(new byte[] { bytes[i] })[0];
                builder.Append(char.IsControl(character) ? '.' : character);
            }
            builder.Append(Environment.NewLine);
        }
        this.ShowTextBox(builder.ToString());
    }
    
    private void ShowTextBox(string text) {
        TextBox textBox = new TextBox();
        textBox.ReadOnly = true;
        textBox.Multiline = true;
        textBox.WordWrap = false;
        textBox.ScrollBars = ScrollBars.Both;
        textBox.Font = new Font("Courier New", 8.25f);
        textBox.BackColor = Color.FromArgb(255, 255, 225);
        textBox.Dock = DockStyle.Fill;
        this.ClearContent();
        contentPanel.Controls.Add(textBox);
        textBox.Text = text;
        // Puts the caret at the start and scrolls there, so long text opens at its top.
        textBox.Select(0, 0);
        textBox.ScrollToCaret();
        textBox.Focus();
    }
    
    /// <summary>
    /// Disposes the views shown before, which frees their window handles. A shown image stays
    /// with its caller, which may show it again.
    /// </summary>
    private void ClearContent() {
        // Walks backwards because disposing a control removes it from its parent's collection,
        // which would shift the indices of a forward loop.
        for (int i = contentPanel.Controls.Count - 1; i >= 0; i--) {
            contentPanel.Controls[i].Dispose();
        }
        contentPanel.Controls.Clear();
    }
}
