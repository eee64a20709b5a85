/*
 * Groups syntax nodes as a tuple-typed binary expression and expands nested groups into one flat
 * list on demand. FlatChildren builds that list on first read by recursing through Nodes and
 * caches it. DisplayName joins the flat entries' display names between two fetched strings, with a
 * separator between entries.
 */
using System;
using System.Text;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;

internal class FlattenedNodeGroup : BinaryExpression
{
	
    internal SyntaxNodeCollection Nodes;
    
    private SyntaxNodeCollection flatChildren;

    internal FlattenedNodeGroup()
        : base(null, GalreTo.Model.Code.ExpressionType.Tuple, null)
    {
        Nodes = new SyntaxNodeCollection();
    }
    
    public SyntaxNodeCollection FlatChildren
    {
        get
        {
            // The list is built only once. Nodes added later, to this group or to a nested one,
            // never show up in it.
            if ((flatChildren == null))
            {
                flatChildren = new SyntaxNodeCollection();
                Flatten(flatChildren);
            }
            return flatChildren;
        }
    }
    
    private void Flatten(SyntaxNodeCollection target)
    {
        FlattenedNodeGroup group;
        foreach (SyntaxNode node in Nodes)
        {
            group = node as FlattenedNodeGroup;
            // Nested groups are expanded in place and order is kept, so Nodes [x, group[y, z], w]
            // flattens to x, y, z, w.
            if ((group != null))
            {
                group.Flatten(target);
            }
            else
            {
                target.Add(node);
            }
        }
    }
    
    public override string DisplayName
    {
        get
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(SytaRa.License.Handler.GetValue<string>(141, System.Reflection.Assembly.GetExecutingAssembly()));
            bool first = true;
            // Each flat entry is cast to BinaryExpression, so a leaf of any other SyntaxNode type
            // throws InvalidCastException here.
            foreach (BinaryExpression child in FlatChildren)
            {
                if ((first == false))
                {
                    builder.Append(SytaRa.License.Handler.GetValue<string>(2564, System.Reflection.Assembly.GetExecutingAssembly()));
                }
                else
                {
                    first = false;
                }
                builder.Append(child.DisplayName);
            }
            builder.Append(SytaRa.License.Handler.GetValue<string>(2090, System.Reflection.Assembly.GetExecutingAssembly()));
            return builder.ToString();
        }
    }
}
