/*
 * Keeps the loaded languages as container components, builds one check-box menu item per language,
 * and tracks which language is active. Changing ActiveLanguage raises ActiveLanguageChanged, which
 * every menu item listens to, so that only the item for the active language is checked. Clicking
 * an item sets the active language and so starts that cycle. The active language is saved and
 * restored as its type's full name in a top-level configuration named "LanguageManager".
 */
using System;
using System.Collections;
using System.ComponentModel;
using Reflector;
using Reflector.Configuration;
using Reflector.ComponentModel;
using Reflector.UserInterface;

internal class LanguageManager : Container, ILanguageManager
{
    public event EventHandler ActiveLanguageChanged;

    IServiceProvider serviceProvider;
    IConfigurationManager configurationManager;
    /// <summary>
    /// Stays null until a language is chosen or restored.
    /// </summary>
    ILanguage activeLanguage = null;
    ArrayList languageItems = new ArrayList();
    public LanguageManager(IConfigurationManager configurationManager, IServiceProvider serviceProvider)
    {
        this.configurationManager = configurationManager;
        this.serviceProvider = serviceProvider;
    }
    public ILanguage ActiveLanguage
    {
        get
        {
            return this.activeLanguage;
        }
        set
        {
            // This is a reference comparison, so assigning the current language again raises no
            // event.
            if (value != this.activeLanguage)
            {
                this.activeLanguage = value;
                this.OnActiveLanguageChanged(EventArgs.Empty);
            }
        }
    }
    protected virtual void OnActiveLanguageChanged(EventArgs e)
    {
        if (this.ActiveLanguageChanged != null)
        {
            this.ActiveLanguageChanged(this, e);
        }
    }
    protected override object GetService(Type serviceType)
    {
        // The outer provider is asked first; the container's own services are used only when it
        // returns null.
        object service = serviceProvider.GetService(serviceType);
        if (service == null)
        {
            return base.GetService(serviceType);
        }
        return service;
    }
    public void AddLanguage(ILanguage language, string name)
    {
        // Adding the language sites it in this container, so the GetService override above serves
        // it.
        Add(language);
        // The item subscribes itself to ActiveLanguageChanged in its constructor.
        LanguageMenuItem item = new LanguageMenuItem(language, this, name);
        languageItems.Add(item);
    }
    public void RemoveLanguage(ILanguage language)
    {
        Remove(language);
        // Walking backward keeps RemoveAt from skipping entries, so every item for the language is
        // removed.
        for (int i = languageItems.Count - 1; i >= 0; i--)
        {
            LanguageMenuItem item = (LanguageMenuItem)languageItems[i];
            if (item.Language() == language)
            {
                // The item no longer follows the active language once it leaves the list.
                this.ActiveLanguageChanged -= new EventHandler(item.ActiveLanguageChangedHandler);
                languageItems.RemoveAt(i);
            }
        }
    }
    public ILanguage FindLanguage(Type type)
    {
        foreach (ILanguage language in Components)
        {
            // Matches the exact runtime type only: a subclass of type does not match, and the
            // first match wins.
            if (type == language.GetType())
            {
                return language;
            }
        }
        return null;
    }
    public CommandBarItem[] GetLanguageMenuItems(bool enabledOnly)
    {
        ArrayList items = new ArrayList();
        foreach (CommandBarCheckBox languageItem in this.languageItems)
        {
            // With enabledOnly false, every item is returned.
            if (!enabledOnly || languageItem.IsEnabled)
            {
                items.Add(languageItem);
            }
        }
        {
            CommandBarItem[] item = new CommandBarItem[items.Count];
            items.CopyTo(item, 0);
            return item;
        }
    }
    public void RestoreActiveLanguage()
    {
        // Open gives null when no entry or several entries have this name, and then nothing is
        // restored.
        IConfiguration configuration = this.configurationManager.Open("LanguageManager");
        if (configuration != null && configuration.HasProperty("ActiveLanguage"))
        {
            string value = configuration.GetProperty("ActiveLanguage");
            foreach (LanguageMenuItem item in this.languageItems)
            {
                // If no registered language has the saved name, the active language stays as it
                // was.
                if (item.Language().GetType().FullName == value)
                {
                    // Setting through the property makes the event fire, so the menu checks
                    // update.
                    this.ActiveLanguage = item.Language();
                    return;
                }
            }
        }
    }
    public void SaveActiveLanguage()
    {
        // Deleting first means a null active language leaves no saved entry.
        this.configurationManager.Delete("LanguageManager");
        if (this.activeLanguage != null)
        {
            IConfiguration configuration = this.configurationManager.Create("LanguageManager");
            configuration.SetProperty("ActiveLanguage", this.activeLanguage.GetType().FullName);
        }
    }

    private class LanguageMenuItem : CommandBarCheckBox
    {
        private ILanguage language;
        private ILanguageManager languageManager;
        public LanguageMenuItem(ILanguage language, ILanguageManager languageManager, string name) 
            : base(name)
        {
            this.language = language;
            this.languageManager = languageManager;

            this.languageManager.ActiveLanguageChanged += new EventHandler(this.ActiveLanguageChangedHandler);
        }

        public ILanguage Language()
        {
            return this.language;
        }
        /// <summary>
        /// Base click handling runs before the active language changes.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            this.languageManager.ActiveLanguage = this.language;
        }
        internal void ActiveLanguageChangedHandler(object sender, EventArgs e)
        {
            // Compares as objects. With items for A and B, clicking B sets B active, the event
            // runs on both items, and A ends unchecked while B is checked.
            this.IsChecked = ((object)this.language == (object)this.languageManager.ActiveLanguage);
        }
    }
}
