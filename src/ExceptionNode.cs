/*
 * Displays an exception as a tree node titled with its message, building child nodes recursively
 * for the inner exception and, for a ReflectionTypeLoadException, for each loader exception.
 * Format writes the type name, the message and, when present, the stack trace.
 */
using System;

using Reflector.ComponentModel;
using Reflector.Library;

internal sealed class ExceptionNode : TreeNodeBase
{
    private Exception exception;

    public ExceptionNode(Exception exception)
    {
        this.exception = exception;
        this.Text = exception.Message;
        this.SelectedImageIndex = this.ImageIndex = 138;

        // Children are built eagerly here, so a chain of inner exceptions becomes nested nodes of
        // the same depth.
        if (exception.InnerException != null)
        {
            this.Nodes.Add(new ExceptionNode(exception.InnerException));
        }

        if (exception is System.Reflection.ReflectionTypeLoadException)
        {
            System.Reflection.ReflectionTypeLoadException e = exception as System.Reflection.ReflectionTypeLoadException; 
            foreach(Exception loaderException in e.LoaderExceptions)
            {
                // The list can hold empty entries, which are skipped.
                if (loaderException != null)
                {
                    this.Nodes.Add(new ExceptionNode(loaderException));
                }
            }
        }
    }

    public override void Format(IFormatter formatter, ILanguage language)
    {
        formatter.WriteBold(this.exception.GetType().FullName);
        formatter.WriteProperty("Message", this.exception.Message);

        if (this.exception.StackTrace != null)
        {
            formatter.WriteProperty("Stack", this.exception.StackTrace);
        }
    }
}
