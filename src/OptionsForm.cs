/*
 * Edits display options in a dialog of check boxes split into two groups, Visibility and Settings,
 * and moves their state to and from two IConfiguration sections with the same names. The
 * constructor builds the controls and applies built-in defaults, with every visibility box and
 * Sort checked. It then lets LoadSettings overwrite those defaults from any stored section.
 * SaveSettings writes a "true" entry only for checked boxes, and LoadSettings reads any value
 * other than the exact string "true" as unchecked. The form never calls SaveSettings itself, so
 * stored options change only when its owner calls it.
 */
using System;
using System.Windows.Forms;

using Reflector.Configuration;

internal class OptionsForm : BaseForm
{
	/// <summary>
	/// The source for LoadSettings and the target for SaveSettings, held for the form's lifetime.
	/// </summary>
	private IConfigurationManager configurationManager;
	/// <summary>
	/// One box per access level. The configuration keys use other names: protectedCheck is Family,
	/// internalCheck is Assembly, privateProtectedCheck is FamilyAndAssembly and
	/// protectedInternalCheck is FamilyOrAssembly.
	/// </summary>
	private CheckBox publicCheck;
	private CheckBox protectedCheck;
	private CheckBox privateCheck;
	private CheckBox internalCheck;
	private CheckBox protectedInternalCheck;
	private CheckBox privateProtectedCheck;
	private CheckBox customAttributesCheck;
	private CheckBox sortCheck;
	private CheckBox flattenNamespacesCheck;
	private CheckBox showInheritedMembersCheck;

	public OptionsForm(IConfigurationManager configurationManager)
	{
		this.configurationManager = configurationManager;

		this.Text = "Options";
		this.ClientSize = new System.Drawing.Size(344, 259);

		// Button - OK
		Button okButton = new Button();
		okButton.FlatStyle = FlatStyle.Flat;
		okButton.Location = new System.Drawing.Point(177, 224);
		okButton.Size = new System.Drawing.Size(75, 23);
		okButton.Text = "OK";
		// OK and Cancel only set DialogResult and close the form; neither one saves.
		okButton.DialogResult = DialogResult.OK;
		this.Controls.Add(okButton);
		this.AcceptButton = okButton;

		// Button - Cancel
		Button cancelButton = new Button();
		cancelButton.FlatStyle = FlatStyle.Flat;
		cancelButton.Location = new System.Drawing.Point(257, 224);
		cancelButton.Size = new System.Drawing.Size(75, 23);
		cancelButton.Text = "Cancel";
		cancelButton.DialogResult = DialogResult.Cancel;
		this.Controls.Add(cancelButton);
		this.CancelButton = cancelButton;

		// Group - Visibility
		GroupBox visibilityGroup = new GroupBox();
		visibilityGroup.FlatStyle = FlatStyle.Flat;
		// With TabStop false, focus skips the frame and lands on the boxes inside it.
		visibilityGroup.TabStop = false;
		visibilityGroup.Location = new System.Drawing.Point(12, 12);
		visibilityGroup.Size = new System.Drawing.Size(320, 120);
		visibilityGroup.Text = "Visibility";
		this.Controls.Add(visibilityGroup);

		// Check - Public
		this.publicCheck = new CheckBox();
		this.publicCheck.FlatStyle = FlatStyle.Flat;
		// Locations are relative to the group box: the left column is at x 16 and the right column
		// at x 164, with rows 24 apart.
		this.publicCheck.Location = new System.Drawing.Point(16, 16);
		this.publicCheck.Size = new System.Drawing.Size(120, 24);
		// An ampersand marks the next letter as the Alt access key, for example Alt+P for Public;
		// each letter used in this form is distinct.
		this.publicCheck.Text = "&Public";
        visibilityGroup.Controls.Add(this.publicCheck);

		// Check - Prtected
		this.protectedCheck = new CheckBox();
		this.protectedCheck.FlatStyle = FlatStyle.Flat;
		this.protectedCheck.Location = new System.Drawing.Point(16, 40);
		this.protectedCheck.Size = new System.Drawing.Size(120, 24);
		this.protectedCheck.Text = "&Family (Protected)";
        visibilityGroup.Controls.Add(this.protectedCheck);

		// Check - Internal
		this.internalCheck = new CheckBox();
		this.internalCheck.FlatStyle = FlatStyle.Flat;
		this.internalCheck.Location = new System.Drawing.Point(16, 64);
		this.internalCheck.Size = new System.Drawing.Size(120, 24);
		this.internalCheck.Text = @"Assembly (&Internal)";
        visibilityGroup.Controls.Add(this.internalCheck);

		// Check - Private
		this.privateCheck = new CheckBox();
		this.privateCheck.FlatStyle = FlatStyle.Flat;
		this.privateCheck.Location = new System.Drawing.Point(16, 88);
		this.privateCheck.Size = new System.Drawing.Size(120, 24);
		this.privateCheck.Text = "Pri&vate";
        visibilityGroup.Controls.Add(this.privateCheck);

		// Check - PrivateProtected
		this.privateProtectedCheck = new CheckBox();
		this.privateProtectedCheck.FlatStyle = FlatStyle.Flat;
		this.privateProtectedCheck.Location = new System.Drawing.Point(164, 16);
		this.privateProtectedCheck.Size = new System.Drawing.Size(128, 24);
		this.privateProtectedCheck.Text = "Family a&nd Assembly";
        visibilityGroup.Controls.Add(this.privateProtectedCheck);

		// Check - ProtectedInternal
		this.protectedInternalCheck = new CheckBox();
		this.protectedInternalCheck.FlatStyle = FlatStyle.Flat;
		this.protectedInternalCheck.Location = new System.Drawing.Point(164, 40);
		this.protectedInternalCheck.Size = new System.Drawing.Size(128, 24);
		this.protectedInternalCheck.Text = "Family &or Assembly";
        visibilityGroup.Controls.Add(this.protectedInternalCheck);

		// Button - Default
		Button defaultButton = new Button();
		defaultButton.FlatStyle = FlatStyle.Flat;
		defaultButton.Location = new System.Drawing.Point(156, 88);
		defaultButton.Size = new System.Drawing.Size(75, 23);
		defaultButton.Text = "&Default";
		// Default checks Public and Family only, while All checks all six visibility boxes. Both
		// buttons only set boxes and do not save.
		defaultButton.Click += new EventHandler(OnDefaultButtonClick);
		visibilityGroup.Controls.Add(defaultButton);

		// Button - All
		Button allButton = new Button();
		allButton.FlatStyle = FlatStyle.Flat;
		allButton.Location = new System.Drawing.Point(234, 88);
		allButton.Size = new System.Drawing.Size(75, 23);
		allButton.Text = "&All";
		allButton.Click += new EventHandler(OnAllButtonClick);
        visibilityGroup.Controls.Add(allButton);

		// Group - Settings
		GroupBox settingsGroup = new GroupBox();
		settingsGroup.FlatStyle = FlatStyle.Flat;
		settingsGroup.TabStop = false;
		settingsGroup.Location = new System.Drawing.Point(12, 140);
		settingsGroup.Size = new System.Drawing.Size(320, 72);
		settingsGroup.Text = "Settings";
		this.Controls.Add(settingsGroup);

		// Check - CustomAttributeCheck
		this.customAttributesCheck = new CheckBox();
		this.customAttributesCheck.FlatStyle = FlatStyle.Flat;
		this.customAttributesCheck.Location = new System.Drawing.Point(16, 16);
		this.customAttributesCheck.Size = new System.Drawing.Size(140, 24);
		this.customAttributesCheck.Text = "&Custom Attributes";
        settingsGroup.Controls.Add(this.customAttributesCheck);

        // Check - Flatten Namespaces
        this.flattenNamespacesCheck = new CheckBox();
        this.flattenNamespacesCheck.FlatStyle = FlatStyle.Flat;
        this.flattenNamespacesCheck.Location = new System.Drawing.Point(16, 40);
        this.flattenNamespacesCheck.Size = new System.Drawing.Size(140, 24);
        this.flattenNamespacesCheck.Text = "Fla&tten Namespaces";
        settingsGroup.Controls.Add(this.flattenNamespacesCheck);

		// Check - Show Inherited Members
		this.showInheritedMembersCheck = new CheckBox();
		this.showInheritedMembersCheck.FlatStyle = FlatStyle.Flat;
		this.showInheritedMembersCheck.Location = new System.Drawing.Point(164, 16);
		this.showInheritedMembersCheck.Size = new System.Drawing.Size(140, 24);
		this.showInheritedMembersCheck.Text = "Show Inherited &Members";
        settingsGroup.Controls.Add(this.showInheritedMembersCheck);

		// Check - Sort
        this.sortCheck = new CheckBox();
        this.sortCheck.FlatStyle = FlatStyle.Flat;
        this.sortCheck.Location = new System.Drawing.Point(164, 40);
        this.sortCheck.Size = new System.Drawing.Size(140, 24);
        this.sortCheck.Text = "&Sort";
        settingsGroup.Controls.Add(this.sortCheck);

        // Defaults are applied before loading. OnAllButtonClick is reused with null event args,
        // which it never reads. Boxes in a section that LoadSettings finds are overwritten, and
        // boxes in a missing section keep these defaults; the other Settings boxes default to
        // unchecked.
        this.OnAllButtonClick(this, null);
        this.sortCheck.Checked = true;
        this.LoadSettings();
	}

	private void OnAllButtonClick(object sender, EventArgs e)
	{
		this.publicCheck.Checked = true;
		this.protectedCheck.Checked = true;
		this.privateCheck.Checked = true;
		this.internalCheck.Checked = true;
		this.protectedInternalCheck.Checked = true;
		this.privateProtectedCheck.Checked = true;
	}

	private void OnDefaultButtonClick(object sender, EventArgs e)
	{
		this.publicCheck.Checked = true;
		this.protectedCheck.Checked = true;
		this.privateCheck.Checked = false;
		this.internalCheck.Checked = false;
		this.protectedInternalCheck.Checked = false;
		this.privateProtectedCheck.Checked = false;
	}

	public void LoadSettings()
	{
		// A null section leaves the current boxes untouched, so without stored settings the
		// constructor's defaults remain.
		IConfiguration configuration = this.configurationManager.Open(@"Visibility");
		if (configuration != null)
		{
			// The comparison is exact and case-sensitive, so any other string, such as "True",
			// reads as unchecked.
			this.publicCheck.Checked = (configuration.GetProperty(@"Public") == @"true");
			this.privateCheck.Checked = (configuration.GetProperty(@"Private") == @"true");
			this.protectedCheck.Checked = (configuration.GetProperty(@"Family") == @"true");
			this.internalCheck.Checked = (configuration.GetProperty(@"Assembly") == @"true");
			this.privateProtectedCheck.Checked = (configuration.GetProperty(@"FamilyAndAssembly") == @"true");
			this.protectedInternalCheck.Checked = (configuration.GetProperty(@"FamilyOrAssembly") == @"true");
		}

		// The Settings section is read independently, so one section can be present without the
		// other.
		configuration = this.configurationManager.Open(@"Settings");
		if (configuration != null)
		{
			this.customAttributesCheck.Checked = (configuration.GetProperty(@"CustomAttributes") == @"true");
			this.flattenNamespacesCheck.Checked = (configuration.GetProperty(@"FlattenNamespaces") == @"true");
			this.showInheritedMembersCheck.Checked = (configuration.GetProperty(@"ShowInheritedMembers") == @"true");
			this.sortCheck.Checked = (configuration.GetProperty(@"Sort") == @"true");
		}
	}
	
	public void SaveSettings()
	{
		// For example, with only Public and Family checked, the Visibility section receives
		// exactly two entries, Public and Family; Create is still called when no box is checked.
		IConfiguration configuration = this.configurationManager.Create(@"Visibility");
		if (this.publicCheck.Checked)
		{
			configuration.SetProperty(@"Public", @"true");
		}
		if (this.privateCheck.Checked)
		{
			configuration.SetProperty(@"Private", @"true");
		}
		if (this.protectedCheck.Checked)
		{
			configuration.SetProperty(@"Family", @"true");
		}
		if (this.internalCheck.Checked)
		{
			configuration.SetProperty(@"Assembly", @"true");
		}
		if (this.privateProtectedCheck.Checked)
		{
			configuration.SetProperty(@"FamilyAndAssembly", @"true");
		}
		if (this.protectedInternalCheck.Checked)
		{
			configuration.SetProperty(@"FamilyOrAssembly", @"true");
		}

		// The Settings section uses the same scheme; with the defaults it receives only the Sort
		// entry.
		configuration = this.configurationManager.Create(@"Settings");
		if (this.customAttributesCheck.Checked)
		{
			configuration.SetProperty(@"CustomAttributes", @"true");
		}
		if (this.flattenNamespacesCheck.Checked)
		{
			configuration.SetProperty(@"FlattenNamespaces", @"true");
		}
		if (this.showInheritedMembersCheck.Checked)
		{
			configuration.SetProperty(@"ShowInheritedMembers", @"true");
		}
		if (this.sortCheck.Checked)
		{
			configuration.SetProperty(@"Sort", @"true");
		}
	}
}
