/*
 * Turns an XML rules element into a script that builds a string in the _cf_res variable, and wraps
 * that script in a ScriptEvaluator. ConvertElement first renames the clones of elements that carry
 * _foreach or _condition to unique temporary tags. It then serializes the clone and splits its
 * text into quoted literals and raw {expression} appends. Each marked group is then cut out of
 * that script by its temporary tags and rewrapped as for loops over collections or as if/else-if
 * chains. The conditions are read from the untouched original elements.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.Documentation.Resources;

namespace GalreTo.Producers.Documentation
{
	internal class RulesCompiler
	{
		public const string RuleNodeName = "rule";
		public const string ConditionAttributeName = "_condition";
		public const string ForeachAttributeName = "_foreach";

		/// <summary>
		/// This must match the literal _cf_res written directly in Compile and
		/// TransformConditional, which do not go through this constant.
		/// </summary>
		private const string _resultVariableName = "_cf_res";

		/// <summary>
		/// GetUniqueVariableName increments this and it is never reset, so every loop index in
		/// every script built by this instance gets a fresh name.
		/// </summary>
		private int _variableCounter;
		private DocumentationProducer _producer;
		/// <summary>
		/// Used only to name the file in invalid-rules error messages.
		/// </summary>
		private string _configurationPath;

        public RulesCompiler(DocumentationProducer producer, string configurationPath)
        {
            _producer = producer;
            _configurationPath = configurationPath;
        }

		/// <summary>
		/// Compiles all rules.
		/// </summary>
		/// <param name="rules">The rules to compile.</param>
		/// <param name="dumpScriptPath">Debug path location to dump this script to (if not null or empty).</param>
		/// <param name="argumentNames">Argument names to use.</param>
		public ScriptEvaluator Compile(XmlElement rules, string dumpScriptPath, int scriptTimeout, params string[] argumentNames)
		{
			if (rules == null) throw new ArgumentNullException("rules");

			// The script declares the accumulator, appends every generated statement, then returns
			// the accumulated text; argumentNames are passed on to the evaluator.
			StringBuilder scriptBuilder = new StringBuilder();
			scriptBuilder.AppendLine("var _cf_res = '';");
			scriptBuilder.AppendLine(ConvertElement(rules));
			scriptBuilder.AppendLine("return _cf_res;");

			ScriptEvaluator script;
			try
			{
                script = new ScriptEvaluator(scriptBuilder.ToString(), true, null, false, scriptTimeout, argumentNames);
			}
			catch (Exception)
			{
				// When the evaluator cannot be built, the raw generated text is dumped before
				// rethrowing so the failing script can be inspected; on success the evaluator's
				// own Code is dumped instead.
				if (!string.IsNullOrEmpty(dumpScriptPath))
					System.IO.File.WriteAllText(dumpScriptPath, scriptBuilder.ToString());
				throw;
			}

			if (!string.IsNullOrEmpty(dumpScriptPath))
				System.IO.File.WriteAllText(dumpScriptPath, script.Code);

			return script;
		}

		/// <summary>
		/// Converts an element into generated script.
		/// </summary>
		private string ConvertElement(XmlElement rulesElement)
		{
			// Renaming and attribute removal happen on a deep clone, so the original elements keep
			// their _condition and _foreach values, which later steps read.
			XmlElement clone = (XmlElement)rulesElement.CloneNode(true);
			Dictionary<string, List<XmlNode>> unconditionalScriptableNodes = new Dictionary<string, List<XmlNode>>();
			Dictionary<string, List<XmlNode>> unconditionalOutputRuleNodes = new Dictionary<string, List<XmlNode>>();
			Dictionary<string, List<XmlNode>> conditionalNodes = new Dictionary<string, List<XmlNode>>();

			// The same XPath run on the original and on the clone yields nodes in the same
			// document order, so index i pairs each original with its clone.
			XmlNodeList originalNodesList = rulesElement.SelectNodes(".//*[@" + ForeachAttributeName + "]");
			XmlNodeList cloneNodeList = clone.SelectNodes(".//*[@" + ForeachAttributeName + "]");

			if (originalNodesList == null)
				throw new CodeFluentDocumentationProducerException(SR.GetString("invalidRulesFile2", _configurationPath, "Missing '" + ForeachAttributeName + "' attributes."));
			if (cloneNodeList == null)
				throw new CodeFluentDocumentationProducerException(SR.GetString("invalidRulesFile2", _configurationPath, "Missing '" + ForeachAttributeName + "' attributes."));

			XmlElement[] foreachNodesOriginal = new XmlElement[originalNodesList.Count];
			XmlElement[] foreachNodesClone = new XmlElement[originalNodesList.Count];

			for (int i = 0; i < originalNodesList.Count; i++)
			{
				foreachNodesOriginal[i] = (XmlElement)originalNodesList[i];
				foreachNodesClone[i] = (XmlElement)cloneNodeList[i];
			}

			originalNodesList = rulesElement.SelectNodes(".//*[@" + ConditionAttributeName + "]");
			if (originalNodesList == null)
				throw new CodeFluentDocumentationProducerException(SR.GetString("invalidRulesFile2", _configurationPath, "Missing '" + ForeachAttributeName + "' attributes."));
			cloneNodeList = clone.SelectNodes(".//*[@" + ConditionAttributeName + "]");
			if (cloneNodeList == null)
				throw new CodeFluentDocumentationProducerException(SR.GetString("invalidRulesFile2", _configurationPath, "Missing '" + ForeachAttributeName + "' attributes."));

			XmlElement[] conditionalNodesOriginal = new XmlElement[originalNodesList.Count];
			XmlElement[] conditionalNodesClone = new XmlElement[originalNodesList.Count];

			for (int i = 0; i < originalNodesList.Count; i++)
			{
				conditionalNodesOriginal[i] = (XmlElement)originalNodesList[i];
				conditionalNodesClone[i] = (XmlElement)cloneNodeList[i];
			}

			// Elements with empty content get this placeholder so they serialize with a separate
			// closing tag, which SplitScript searches for; the placeholder is stripped from the
			// final script.
			string tempEmptyStringPlaceholder = "T" + Guid.NewGuid().ToString("N");

			for (int i = 0; i < foreachNodesOriginal.Length; i++)
			{
				XmlElement node = foreachNodesOriginal[i];
				string nodeForeachAttribute = node.Attributes[ForeachAttributeName].Value;
				bool nodeHasCondition = node.HasAttribute(ConditionAttributeName);

				// A conditional foreach node whose previous sibling has the same name, foreach
				// expression and a condition was already grouped with that sibling, so it is
				// skipped here.
				if (nodeHasCondition &&
					(node.PreviousSibling != null &&
					node.PreviousSibling.Name == node.Name &&
					node.PreviousSibling.Attributes[ConditionAttributeName] != null &&
					node.PreviousSibling.Attributes[ForeachAttributeName] != null &&
					node.PreviousSibling.Attributes[ForeachAttributeName].Value == nodeForeachAttribute
					))
					continue; // already in a set

				// Groups hold the original nodes; their count tells TransformTempNode how many
				// clone siblings to rename.
				List<XmlNode> nodeToBeTransformed = new List<XmlNode>();

				nodeToBeTransformed.Add(node);
				// Only conditional nodes are grouped, so consecutive conditional siblings with the
				// same foreach become one loop with an if/else-if chain; unconditional foreach
				// nodes stay single and end the group.
				for (XmlNode same = node.NextSibling; nodeHasCondition &&
					same != null &&
					same.Name == node.Name &&
					same.Attributes[ConditionAttributeName] != null &&
					same.Attributes[ForeachAttributeName] != null &&
					same.Attributes[ForeachAttributeName].Value == nodeForeachAttribute; same = same.NextSibling) // find all other nodes with the same for each to group them
				{
					nodeToBeTransformed.Add(same);
				}

				// The GUID-based key makes the temporary tag names unique in the serialized clone,
				// so the string searches in SplitScript match only this group.
				string nodeName = "N" + Guid.NewGuid().ToString("N");

				XmlElement cloneNode = foreachNodesClone[i];
				TransformTempNode(tempEmptyStringPlaceholder, nodeToBeTransformed.Count, nodeName, cloneNode);

				// Conditional foreach groups get both loops and an if/else-if chain; unconditional
				// ones hold a single node and get loops only.
				if (nodeHasCondition)
					conditionalNodes.Add(nodeName, nodeToBeTransformed);
				else
					unconditionalScriptableNodes.Add(nodeName, nodeToBeTransformed);
			}

			for (int i = 0; i < conditionalNodesOriginal.Length; i++)
			{
				XmlElement node = conditionalNodesOriginal[i];

				if (node.HasAttribute(ForeachAttributeName))
					continue; // already processed with the foreach nodes

				// A conditional node right after a same-named conditional sibling without foreach
				// already belongs to that sibling's if/else-if chain.
				if (node.PreviousSibling != null &&
					node.PreviousSibling.Name == node.Name &&
					node.PreviousSibling.Attributes[ForeachAttributeName] == null &&
					node.PreviousSibling.Attributes[ConditionAttributeName] != null
					)
					continue; // already in a condition set

				List<XmlNode> nodeToBeTransformed = new List<XmlNode>();

				nodeToBeTransformed.Add(node);
				for (XmlNode same = node.NextSibling; same != null &&
					same.Name == node.Name &&
					same.Attributes[ForeachAttributeName] == null
					&& same.Attributes[ConditionAttributeName] != null
					; same = same.NextSibling) // find all other nodes with the same name to group them
				{
					nodeToBeTransformed.Add(same);
				}

				string nodeName = "N" + Guid.NewGuid().ToString("N");

				XmlElement cloneNode = conditionalNodesClone[i];
				TransformTempNode(tempEmptyStringPlaceholder, nodeToBeTransformed.Count, nodeName, cloneNode);

				// Conditional groups without foreach are later wrapped in an if/else-if chain with
				// no loop.
				unconditionalOutputRuleNodes.Add(nodeName, nodeToBeTransformed);
			}

			// The renamed clone's children are serialized and split on unescaped braces. Text
			// outside braces becomes a quoted literal and text inside becomes a raw expression,
			// e.g. a{x}b gives _cf_res += 'a'; _cf_res += x; _cf_res += 'b';.
			string buffer = clone.InnerXml;
			string currentMiddle, nextMiddle;

			StringBuilder sb = new StringBuilder();
			while (!string.IsNullOrEmpty(buffer))
			{
				int index = 0;
				currentMiddle = string.Empty;
				nextMiddle = string.Empty;
				while (index < buffer.Length && index != -1)
				{
					index = buffer.IndexOf('{', index);
					if (index == -1)
					{
						currentMiddle = buffer;
						buffer = string.Empty;
						nextMiddle = string.Empty;
						index = 0;
						break;
					}
					if (IsEscapedBracket(buffer, index))
					{
						index++;
						continue;
					}
					currentMiddle = buffer.Substring(0, index);
					nextMiddle = string.Empty;
					// A '{' as the last character empties the buffer without producing an
					// expression.
					if (index < buffer.Length - 1)
					{
						buffer = buffer.Substring(index + 1);
						index = 0;
						while (index >= 0 && nextMiddle == string.Empty && index < buffer.Length)
						{
							index = buffer.IndexOf('}', index);
							// An opening brace with no matching close makes the rest of the buffer
							// the expression.
							if (index == -1)
							{
								nextMiddle = buffer;
								buffer = string.Empty;
								index = 0;
								break;
							}
							if (IsEscapedBracket(buffer, index))
							{
								index++;
								continue;
							}
							nextMiddle = buffer.Substring(0, index);
							if (index < buffer.Length - 1)
								buffer = buffer.Substring(index + 1);
							else
								buffer = string.Empty;
							index = 0;
							break;
						}
						if (nextMiddle != string.Empty)
							break;
						nextMiddle = buffer;
						buffer = string.Empty;
						index = 0;
						break;
					}
					else
					{
						buffer = string.Empty;
						index = 0;
						break;
					}
				}
				if (!string.IsNullOrEmpty(currentMiddle))
				{
					currentMiddle = currentMiddle.Replace(@"\{", @"{");
					currentMiddle = currentMiddle.Replace(@"\}", @"}");
					currentMiddle = currentMiddle.Replace(@"\\", @"\");

					// Each single quote closes the literal, appends a double-quoted quote and
					// reopens the literal, so it's becomes it' + "'" + 's between the outer
					// quotes.
					currentMiddle = currentMiddle.Replace(@"'", @"' + ""'"" + '");
					// Newlines become escape sequences so each literal stays on one script line.
					currentMiddle = currentMiddle.Replace(Environment.NewLine, @"\r\n");

					sb.AppendLine(_resultVariableName + " += '" + currentMiddle + "';");
				}
				if (!string.IsNullOrEmpty(nextMiddle))
				{
					nextMiddle = nextMiddle.Replace(@"\{", @"{");
					nextMiddle = nextMiddle.Replace(@"\}", @"}");
					nextMiddle = nextMiddle.Replace(@"\\", @"\");

					// Expressions are appended unquoted, so the script engine evaluates them when
					// the script runs.
					sb.AppendLine(_resultVariableName + " += " + nextMiddle + ";");
				}
			}

			string result = sb.ToString();

			// Each group is cut out by its temporary tags. The code added to before and after
			// closes and reopens the surrounding literal, the loops wrap the group, and its tags
			// become if/else-if branches.
			foreach (KeyValuePair<string, List<XmlNode>> kp in conditionalNodes)
			{
				string before;
				string after;
				string middle;
				SplitScript(result, kp, out before, out after, out middle);
				TransformForeach(kp, ref before, ref after);
				TransformConditional(kp, ref middle);
				result = before + middle + after;
			}

			foreach (KeyValuePair<string, List<XmlNode>> kp in unconditionalScriptableNodes)
			{
				string before;
				string after;
				string middle;
				SplitScript(result, kp, out before, out after, out middle);
				TransformForeach(kp, ref before, ref after);

				// Unconditional foreach groups always hold one node, so only tag index 0 is
				// rewritten.
				string firstNodeName = kp.Key + 0 + "X";

				string nodeName = kp.Value[0].Name;

				// A rule element emits only its content; any other element keeps its own tag name
				// in the output.
				if (nodeName == RuleNodeName)
				{
					middle = middle.Replace("<" + firstNodeName + ">", _resultVariableName + " += '");
					middle = middle.Replace("</" + firstNodeName + ">", "';" + Environment.NewLine);
				}
				else
				{
					middle = middle.Replace("<" + firstNodeName, _resultVariableName + " += '<" + nodeName);
					middle = middle.Replace(firstNodeName + ">", nodeName + ">';" + Environment.NewLine);
				}

				result = before + middle + after;
			}

			foreach (KeyValuePair<string, List<XmlNode>> kp in unconditionalOutputRuleNodes)
			{
				string before;
				string after;
				string middle;
				SplitScript(result, kp, out before, out after, out middle);
				TransformConditional(kp, ref middle);
				result = before + middle + after;
			}

			// Removing the placeholder leaves empty elements with empty content in the output.
			result = result.Replace(tempEmptyStringPlaceholder, string.Empty);

			return result;
		}

		/// <summary>
		/// Used to wrap a temp node inside its parent.
		/// </summary>
		/// <param name="nodesCount">The number of nodes to wrap.</param>
		/// <param name="uniqueNodeName">The unique name to give to these nodes.</param>
		/// <param name="node">The node.</param>
		private static void TransformTempNode(string emptyStringPlaceholder, int nodesCount, string uniqueNodeName, XmlElement node)
		{
			// Walks nodesCount siblings starting at node and stops early at the end of the parent,
			// mirroring the sibling grouping done on the originals.
			List<XmlNode> nodeToBeTransformed = new List<XmlNode>();

			XmlNode same = node;
			for (int index = 0; index < nodesCount; index++) // find all other nodes with the same name to group them
			{
				if (same == null)
					break;

				nodeToBeTransformed.Add(same);

				same = same.NextSibling;
			}

			int localIdCounter = 0;
			bool isRuleNode = node.LocalName == RuleNodeName;

			foreach (XmlElement replacement in nodeToBeTransformed)
			{
				if (string.IsNullOrEmpty(replacement.InnerXml))
					replacement.InnerXml = emptyStringPlaceholder;
				if (replacement.Attributes[ConditionAttributeName] != null)
					replacement.Attributes.RemoveNamedItem(ConditionAttributeName);
				if (replacement.Attributes[ForeachAttributeName] != null)
					replacement.Attributes.RemoveNamedItem(ForeachAttributeName);

				// Rule nodes lose every attribute, so their opening tag serializes as exactly the
				// bare renamed tag, which the rule branches replace as a whole.
				if (isRuleNode)
				{
					replacement.RemoveAllAttributes();
				}

				// to avoid duplicate names
				RenameElement(replacement, uniqueNodeName + localIdCounter++ + "X");
			}
		}

		/// <summary>
		/// The first node's tag becomes if and later ones else if, so conditions a and b give if
		/// (a) {...} else if (b) {...}. The element name comes from the group's first node, which
		/// shares its name with the others.
		/// </summary>
		private static void TransformConditional(KeyValuePair<string, List<XmlNode>> kp, ref string middle)
		{
			bool first = true;
			for (int i = 0; i < kp.Value.Count; i++)
			{
				string nodeUniqueName = kp.Key + i + "X";
				string condition = kp.Value[i].Attributes[ConditionAttributeName].Value;
				string name = kp.Value[0].Name;
				if (name == RuleNodeName)
				{
					middle = middle.Replace("<" + nodeUniqueName + ">", (first ? string.Empty : "else ") + "if (" + condition + ")" + Environment.NewLine + "{" + Environment.NewLine + "_cf_res += '");
					middle = middle.Replace("</" + nodeUniqueName + ">", "';" + Environment.NewLine + "}" + Environment.NewLine);
				}
				else
				{
					// The opening-tag prefix is replaced first, so the later search for the unique
					// name followed by > only matches the closing tag, whose </ stays before the
					// restored name.
					middle = middle.Replace("<" + nodeUniqueName, (first ? string.Empty : "else ") + "if (" + condition + ")" + Environment.NewLine + "{" + Environment.NewLine + "_cf_res += '<" + name);
					middle = middle.Replace(nodeUniqueName + ">", name + ">';" + Environment.NewLine + "}" + Environment.NewLine);
				}

				first = false;
			}
		}

		/// <summary>
		/// Collections are separated by ';' and the first becomes the outermost loop, so a;b nests
		/// a loop over b inside a loop over a. Each loop sets the collection's Current to the index
		/// before the body, and one closing brace per collection is prepended to after.
		/// </summary>
		private void TransformForeach(KeyValuePair<string, List<XmlNode>> kp, ref string before, ref string after)
		{
			string foreachExpresion = kp.Value[0].Attributes[ForeachAttributeName].Value;
			string[] foreachConditions = foreachExpresion.Split(';');
			foreach (string collectionName in foreachConditions)
			{
				string index = GetUniqueVariableName();
				before += "var " + index + " = 0; " + Environment.NewLine +
						  "for(" + index + "=0; " + index + " < " + collectionName + ".Count; " + index + "++)" + Environment.NewLine +
						  "{" + Environment.NewLine +
						  collectionName + ".Current = " + index + ";"
				;
				after = "}" + Environment.NewLine + after;
			}
		}

		private static void SplitScript(string allScript, KeyValuePair<string, List<XmlNode>> kp, out string before, out string after, out string middle)
		{
			// The cuts fall inside a literal string, so before gets a closing quote and after
			// reopens an append; the middle spans from the first opening tag through the last
			// closing tag.
			int startIndex = allScript.IndexOf("<" + kp.Key + 0 + "X");
			string endString = "</" + kp.Key + (kp.Value.Count - 1) + "X>";
			int endIndex = allScript.IndexOf(endString);
			before = allScript.Substring(0, startIndex);
			after = allScript.Substring(endIndex + endString.Length);
			middle = allScript.Substring(startIndex, endIndex - startIndex + endString.Length);
			before += "';" + Environment.NewLine;
			after = _resultVariableName + " += '" + after;
		}

		private string GetUniqueVariableName()
		{
			return "_cf_v" + _variableCounter++;
		}

		private static bool IsEscapedBracket(string remainingText, int nextBracket)
		{
			// Counts the backslashes directly before the bracket, and result ends one past that
			// count. An even result therefore means an odd count and an escaped bracket. For
			// example, a\{ with the bracket at 2 gives 2 (escaped), two backslashes give 3 (not
			// escaped), and a bracket at index 0 gives 1.
			int result = 1;
			for (; result <= nextBracket; result++)
			{
				if (remainingText[nextBracket - result] != '\\')
					break;
			}

			return result % 2 == 0;
		}

		private static void RenameElement(XmlElement element, string newName)
		{
			// Elements without an owner document are left with their old name.
			if (element.OwnerDocument == null)
				return;

			XmlElement newElem = element.OwnerDocument.CreateElement(newName);

			// Children are collected first because moving each one into the new element removes it
			// from the old element's live ChildNodes list.
			List<XmlAttribute> attributes = new List<XmlAttribute>();
			List<XmlNode> children = new List<XmlNode>();
			foreach (XmlAttribute attr in element.Attributes)
				attributes.Add(attr);
			foreach (XmlNode node in element.ChildNodes)
				children.Add(node);

			foreach (XmlAttribute attr in attributes)
				newElem.Attributes.Append(attr);
			foreach (XmlNode child in children)
				newElem.AppendChild(child);

			// The new element takes the old one's place and holds the same child objects, so
			// references to descendants stay attached to the tree.
			if (element.ParentNode != null)
				element.ParentNode.ReplaceChild(newElem, element);
		}
	}
}
