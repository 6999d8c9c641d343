/*
 * Holds the application's commands as components of a container and keeps one toolbar button per
 * added command, with each button linked back to its command. Adding a command sites it in this
 * container, so the command's service lookups pass through GetService here, which asks the host
 * provider first. UpdateCommandItems copies each command's IsEnabled onto its button.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Reflector.ComponentModel;
using Reflector.UserInterface;

internal class CommandManager : Container, ICommandManager
{
	IServiceProvider serviceProvider;
	ArrayList list = new ArrayList();

	public CommandManager(IServiceProvider serviceProvider)
	{
		this.serviceProvider = serviceProvider;
	}

	public void AddCommand(ICommand command, string text, Image image, Keys shortcut)
	{
		// Container.Add gives the command a site, which is how commands reach the browser, tool
		// window and other services.
		this.Add(command);

		CommandBarButton button = new CommandBarCommandItem(command, text);
		button.Image = image;
		button.Shortcut = shortcut;

		this.list.Add(button);
	}

	public void RemoveCommand(ICommand command)
	{
		this.Remove(command);

		// Walks backwards so RemoveAt does not shift entries not yet visited; every button for the
		// command is removed, not just the first.
		for(int i = this.list.Count - 1; i >= 0; i--)
		{
			CommandBarCommandItem button = (CommandBarCommandItem) this.list[i];
			if (button.GetCommand() == command)
			{
				this.list.RemoveAt(i);
			}
		}
	}

	public ICommand FindCommand(Type type)
	{
		foreach(ICommand command in this.Components)
		{
			// Exact type match: a subclass of the requested type is not found, and the first match
			// wins.
			if (type == command.GetType())
			{
				return command;
			}
		}
		return null;
	}

	public CommandBarItem[] GetEnabledCommandItems(bool enabled)
	{
		ArrayList list = new ArrayList();
		foreach(CommandBarCommandItem button in this.list)
		{
			// With enabled false every button is returned, enabled or not.
			if (enabled == false || button.GetCommand().IsEnabled)
			{
				list.Add(button);
			}
		}

		CommandBarItem[] array = new CommandBarItem[list.Count];
		list.CopyTo(array, 0);

		return array;
	}

	protected override object GetService(Type serviceType)
	{
		object service = this.serviceProvider.GetService(serviceType);
		// Services the host does not offer fall back to the container's own, such as its
		// IContainer.
		if (service == null)
		{
			return base.GetService(serviceType);
		}

		return service;
	}

	public void UpdateCommandItems()
	{
		foreach(CommandBarCommandItem button in this.list)
		{
			button.UpdateEnabled();
		}
	}

	class CommandBarCommandItem : CommandBarButton
	{
		ICommand command;

		public CommandBarCommandItem(ICommand command, string text) : base(text)
		{
			this.command = command;
		}

		protected override void OnClick(EventArgs e)
		{
			// Checked again at click time, because the button's enabled state changes only when
			// UpdateEnabled runs.
			if (this.command.IsEnabled == true)
			{
				this.command.Execute();
			}

			base.OnClick (e);
		}

		public void UpdateEnabled()
		{
			this.IsEnabled = this.command.IsEnabled;
		}

		public ICommand GetCommand()
		{
			return this.command;
		}
	}
}
