/// <summary>
/// A status bar that hosts a progress bar, which starts hidden, and exposes the bar's visibility,
/// range and value as its own properties. Each resize lays the progress bar out to fill the status
/// bar's height and leave a square gap at the right end.
/// </summary>
internal sealed class StatusBarProgress : System.Windows.Forms.StatusBar, Reflector.IStatusBar {
    private System.Windows.Forms.ProgressBar progressBar = new System.Windows.Forms.ProgressBar();
    
    public StatusBarProgress() {
        base.Controls.Add(this.progressBar);
        ShowProgressBar = false;
    }
    
    public bool ShowProgressBar {
        get { return this.progressBar.Visible; }
        set { this.progressBar.Visible = value; }
    }
    
    public int Minimum {
        get { return this.progressBar.Minimum; }
        set { this.progressBar.Minimum = value; }
    }
    
    public int Maximum {
        get { return this.progressBar.Maximum; }
        set { this.progressBar.Maximum = value; }
    }
    
    public int Value {
        get { return this.progressBar.Value; }
        set {
            // Skips the assignment when the value is unchanged; the progress bar itself throws for
            // values outside Minimum to Maximum.
            if (value != this.progressBar.Value) {
                this.progressBar.Value = value;
            }
        }
    }
    
    protected override void OnResize(System.EventArgs e) {
        base.OnResize(e);
        this.progressBar.Location = new System.Drawing.Point(4, 4);
        // The width leaves room equal to the client height plus 8 pixels; a 400 by 22 client gives
        // a 370 by 16 bar at (4, 4).
        this.progressBar.Size = new System.Drawing.Size(base.ClientSize.Width - base.ClientSize.Height - 8, base.ClientSize.Height - 6);
        this.Refresh();
    }
}
