/*
 * Parses an UpdateListItems batch into an ordered list of UpdateMethod objects, each holding the
 * method's ID text, its command and its field values keyed by name without regard to case. All
 * parsing happens in the constructor. The Methods and Results properties hand out the batch's own
 * lists, so whatever runs the methods can fill Results in place. UpdateResult pairs each outcome
 * with the method's ID, command and list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    /// <summary>
    /// The methods of an UpdateListItems Batch element and the results of running them on a list.
    /// </summary>
    /// <remarks>
    /// The batch reads as &lt;Batch OnError="Continue"&gt;&lt;Method ID="1" Cmd="New"&gt;&lt;Field Name="Title"&gt;value&lt;/Field&gt;&lt;/Method&gt;&lt;/Batch&gt;.
    /// </remarks>
    public class UpdateBatch
    {
        private readonly List<UpdateMethod> _methods = new List<UpdateMethod>();
        private readonly List<UpdateResult> _results = new List<UpdateResult>();

        /// <summary>
        /// Only a null list throws. A null updates, or one that holds no Batch element, leaves the
        /// batch with no methods and OnError at the enum's default value.
        /// </summary>
        public UpdateBatch(List list, XmlNode updates)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            List = list;
            if (updates == null)
                return;

            // A node that is not an XmlElement, such as a whole XmlDocument, becomes null here and
            // yields an empty batch.
            XmlElement batch = updates as XmlElement;
            // When the given element is not a Batch, the first Batch found anywhere beneath it is
            // used, so a wrapping element can be passed whole. Matching on local-name ignores
            // namespaces.
            if (batch != null && batch.LocalName != "Batch")
            {
                batch = batch.SelectSingleNode("descendant::*[local-name()='Batch']") as XmlElement;
            }
            if (batch == null)
                return;

            // Continue is passed to ChangeType as the fallback value.
            OnError = ConvertUtilities.ChangeType<OnErrorAction>(batch.GetAttribute("OnError"), OnErrorAction.Continue);
            // Only direct Method children are read, in document order. Text, comments and other
            // elements are skipped.
            foreach (XmlNode node in batch.ChildNodes)
            {
                XmlElement methodElement = node as XmlElement;
                if (methodElement == null || methodElement.LocalName != "Method")
                    continue;

                UpdateMethod method = new UpdateMethod();
                // GetAttribute gives an empty string when ID is absent, so Index is never null
                // here.
                method.Index = methodElement.GetAttribute("ID");
                method.Command = ConvertUtilities.ChangeType<MethodCommand>(methodElement.GetAttribute("Cmd"), MethodCommand.Undefined);
                foreach (XmlNode fieldNode in methodElement.ChildNodes)
                {
                    XmlElement fieldElement = fieldNode as XmlElement;
                    if (fieldElement != null && fieldElement.LocalName == "Field")
                    {
                        // Assigning through the indexer means a repeated Field name keeps its last
                        // value. Because the table ignores case, "Title" and "title" are the same
                        // key. InnerText flattens any child markup into plain text.
                        method.Fields[fieldElement.GetAttribute("Name")] = fieldElement.InnerText;
                    }
                }
                _methods.Add(method);
            }
        }

        public List List { get; private set; }

        public OnErrorAction OnError { get; set; }

        public IList<UpdateMethod> Methods
        {
            get
            {
                return _methods;
            }
        }

        public IList<UpdateResult> Results
        {
            get
            {
                return _results;
            }
        }
    }

    /// <summary>
    /// One Method element of a batch: a command and the field values it carries.
    /// </summary>
    public class UpdateMethod
    {
        private readonly Hashtable _fields = new Hashtable(StringComparer.OrdinalIgnoreCase);

        public string Index { get; set; }

        public MethodCommand Command { get; set; }

        public IDictionary Fields
        {
            get
            {
                return _fields;
            }
        }
    }

    /// <summary>
    /// The result of one method of a batch; ErrorCode is "0x00000000" on success.
    /// </summary>
    public class UpdateResult
    {
        public const string Success = "0x00000000";

        public string Index { get; set; }

        public MethodCommand Command { get; set; }

        public List List { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorText { get; set; }

        public Row Row { get; set; }
    }
}
