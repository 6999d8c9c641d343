using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The Help menu's jobs and the bug report, their dialogs answered by the test; the feedback goes
/// to the loopback listener the proxy setting points at.
/// </summary>
public class HelpMenuTests
{
	/// <summary>
	/// Runs the action, which opens the feedback form; the test fills it and presses Send. Returns
	/// the request received. A message box (a failed send) is closed and fails the test.
	/// </summary>
	private static string Send(Action<FeedbackForm> fill, Action action)
	{
		Task<string> received = FeedbackSenderTests.Receive();
		bool failed = false;
		EventHandler idle = delegate
		{
			Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.Visible && open.GetType().Name == "MessageBoxForm");
			if (box != null)
			{
				failed = true;
				box.Close();
			}
		};
		Application.Idle += idle;
		try
		{
			new Driver().Then("Your Feedback", form => { fill((FeedbackForm) form); form.DialogResult = DialogResult.OK; return true; }).Run(action);
		}
		finally
		{
			Application.Idle -= idle;
		}
		Assert.False(failed);
		Assert.True(received.Wait(30000));
		return received.Result;
	}

	[Fact]
	public void YourFeedbackSendsTheFormsFields()
	{
		using (ProgramFixture program = new ProgramFixture())
		{
			string request = Send(form => { form.Email = "ann@example.org"; form.Subject = "Tree"; form.Message = "Works well"; }, Driver.Menu(program.Window, "&Help", "&Your Feedback").PerformClick);
			Assert.EndsWith("&email=ann%40example.org&subject=Tree&message=Works+well", request);
		}
	}

	[Fact]
	public void BugReportSendsTheExceptionText()
	{
		Exception exception = null;
		try
		{
			throw new InvalidOperationException("Broken on purpose");
		}
		catch (InvalidOperationException thrown)
		{
			exception = thrown;
		}
		// As at /exception, which throws before the program and its configuration exist.
		ErrorReporter.Configuration = null;
		string subject = null;
		string request = Send(form => subject = form.Subject, () => ErrorReporter.ReportException(exception));
		Assert.Equal("Bug Report", subject);
		Assert.Contains("&subject=Bug+Report&message=Broken+on+purpose%0A%0ASystem.InvalidOperationException%0A%0A++at+HelpMenuTests.BugReportSendsTheExceptionText+", request);
		Assert.Contains("%0A%0ASecurity+4.0.0.0%0A", request);
	}

	[Fact]
	public void AboutShowsVersionCopyrightAndHomepage()
	{
		using (ProgramFixture program = new ProgramFixture())
		{
			string[] shown = null;
			new Driver()
				.Then("About", form => { shown = form.Controls.OfType<Label>().Select(label => label.Text).ToArray(); form.DialogResult = DialogResult.OK; return true; })
				.Run(Driver.Menu(program.Window, "&Help", "&About ").PerformClick);
			Assert.Equal(new string[] { "Security, Version 4.0.0.0", "Copyright (C) Security developers", "http://www.security.example/" }, shown);
		}
	}
}
