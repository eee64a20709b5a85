/*
 * Holds two node collections, parameters and items, and renders them as multi-line display text.
 * DisplayName starts with one fetched string. When there are parameters, it adds a parameter list
 * wrapped in two more fetched strings. It then writes each item's display name, with a separator
 * and line break between items. Both collections are set once in the constructor and cannot be
 * replaced afterwards.
 */
using System;
using System.Text;
using System.ComponentModel;

internal class DisplayGroup : ViewBoundElement
{
	
    private SyntaxNodeCollection parameters;
    
    private SyntaxNodeCollection items;

    /// <summary>
    /// Both collections are stored as given. If either is null, DisplayName throws a
    /// NullReferenceException when it reads Count or enumerates that collection.
    /// </summary>
    internal DisplayGroup(SyntaxNodeCollection parameters, SyntaxNodeCollection items)
        : base(false, null, null)
    {
        Parameters = parameters;
        Items = items;
    }
    
    public SyntaxNodeCollection Parameters
    {
        get
        {
            return parameters;
        }
		private set
        {
            parameters = value;
        }
    }
    
    public SyntaxNodeCollection Items
    {
        get
        {
            return items;
        }
		private set
        {
            items = value;
        }
    }
    
    public override string DisplayName
    {
        get
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(SytaRa.License.Handler.GetValue<string>(1446, System.Reflection.Assembly.GetExecutingAssembly()));
            bool first = true;
            // With no parameters, the whole parameter section is skipped, including its opening
            // and closing strings.
            if ((Parameters.Count > 0))
            {
                builder.Append(SytaRa.License.Handler.GetValue<string>(141, System.Reflection.Assembly.GetExecutingAssembly()));
                // foreach casts each element to ParameterNode, so an element of any other type
                // throws InvalidCastException.
                foreach (ParameterNode parameter in Parameters)
                {
                    // The separator goes before every parameter but the first, so a, b, c render
                    // as a, sep, b, sep, c.
                    if ((first == false))
                    {
                        builder.Append(SytaRa.License.Handler.GetValue<string>(2564, System.Reflection.Assembly.GetExecutingAssembly()));
                    }
                    else
                    {
                        first = false;
                    }
                    builder.Append(parameter.DisplayName);
                }
                builder.Append(SytaRa.License.Handler.GetValue<string>(2090, System.Reflection.Assembly.GetExecutingAssembly()));
            }
            // Resetting first gives the item loop its own skip of the leading separator. The line
            // break is added even when Items is empty.
            first = true;
            builder.Append(Environment.NewLine);
            foreach (ExpressionItem item in Items)
            {
                // After the first item, each separator is followed by a newline, so every item
                // starts a new line.
                if ((first == false))
                {
                    builder.Append(SytaRa.License.Handler.GetValue<string>(2564, System.Reflection.Assembly.GetExecutingAssembly()));
                    builder.Append(Environment.NewLine);
                }
                else
                {
                    first = false;
                }
                builder.Append(item.DisplayName);
            }
            return builder.ToString();
        }
    }
}
