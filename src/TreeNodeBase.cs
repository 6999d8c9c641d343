/*
 * Common base for all browser tree nodes: keeps the payload in the WinForms Tag, reaches services
 * through the owning tree view, which must be an IBrowser, and gives empty defaults for
 * formatting, menus, activation and the Expandable/Populate protocol for lazily built children
 * that subclasses override.
 */
using System;
using System.Windows.Forms;

using Reflector.Browser;
using Reflector.ComponentModel;
using Reflector.Library;
using Reflector.UserInterface;

internal class TreeNodeBase : TreeNode, IBrowserNode
{
    public object Value
    {
        get
        {
            return this.Tag;
        }
        set
        {
            this.Tag = value;
        }
    }

    public virtual void Format(IFormatter formatter, ILanguage language)
    {
    }

    public virtual CommandBarItem[] GetContextMenu()
    {
        return null;
    }

    public IBrowser GetBrowser()
    {
        return (IBrowser) this.TreeView;
    }

    public IServiceProvider GetServiceProvider()
    {
        return this.GetBrowser().ServiceProvider;
    }

    public virtual void Activate()
    {
    }

    public virtual void OnCollapse()
    {
    }

    public virtual void OnExpand()
    {
    }

    public virtual void Expandable()
    {
        this.needsPopulate = false;
    }

    public virtual void Populate()
    {
        this.needsPopulate = true;
    }

    /// <summary>
    /// Subclasses set it in Expandable and clear it at the start of Populate, so placeholder
    /// children are replaced only once per Expandable call.
    /// </summary>
    protected bool needsPopulate = true;
}
