/*
 * Supplies one level of the Visual Studio object browser tree for a model library: a list of
 * ModelLibraryItem entries that the browser queries by index for text, icons, descriptions,
 * expandability and child lists. Child lists are built on demand in GetList2, which creates a new
 * ModelLibraryList sharing the same ModelLibrary and fills it from the chosen item's package
 * parts, child parts, model nodes or container contents. Items must be filled before the browser
 * starts asking by index, because every indexed method reads Items directly. Each interface method
 * traces its arguments through Tracer.TraceRanges, reports any exception to
 * ExceptionHandler.Current and rethrows it; many operations only set their out values and return
 * through VsUtilities.ReturnNonImplemented.
 */
using System;
using System.Collections.Generic;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Design;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Runtime.Diagnostics;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package.Utilities
{
    /// <summary>
    /// Object browser list backed by a plain List of items; the browser's uint index is used
    /// directly as the position in Items, so the list's order is the display order.
    /// </summary>
    internal class ModelLibraryList : IVsSimpleObjectList2
    {
        /// <summary>
        /// Owning library, handed on unchanged to every child list made in GetList2 and asked for
        /// the update counter, so all lists of one library share it.
        /// </summary>
        private readonly ModelLibrary _library;

        /// <summary>
        /// Starts with an empty Items list; the caller fills it afterwards, as GetList2 does for
        /// each child list before returning it.
        /// </summary>
        public ModelLibraryList(ModelLibrary library)
        {
            _library = library;
            Items = new List<ModelLibraryItem>();
        }

        /// <summary>
        /// The setter is private but the List itself is public and mutable, so callers add entries
        /// straight into it.
        /// </summary>
        public List<ModelLibraryItem> Items { get; private set; }

        #region IVsSimpleObjectList2 Members

        /// <summary>
        /// Sets pfOk to 0 for every index, so no item is offered for deletion; returning 0 (S_OK)
        /// only means the query itself succeeded.
        /// </summary>
        int IVsSimpleObjectList2.CanDelete(uint index, out int pfOk)
        {
            // An exception is reported to the shared handler and then rethrown with its original
            // stack, so the caller still sees the failure; the same wrapper recurs in every method
            // below.
            try
            {
                pfOk = 0;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " pfOK=" + pfOk);
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Answers by source type alone and ignores the index: definition and declaration requests
        /// get pfOk = 1, every other type gets 0.
        /// </summary>
        int IVsSimpleObjectList2.CanGoToSource(uint index, VSOBJGOTOSRCTYPE srcType, out int pfOk)
        {
            try
            {
                switch (srcType)
                {
                    case VSOBJGOTOSRCTYPE.GS_DEFINITION:
                    case VSOBJGOTOSRCTYPE.GS_DECLARATION:
                        pfOk = 1;
                        break;

                    default:
                        pfOk = 0;
                        break;
                }
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " SrcType=" + srcType + " pfOK=" + pfOk);
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Refuses every rename whatever the index or proposed name, so pfOk is always 0 here.
        /// </summary>
        int IVsSimpleObjectList2.CanRename(uint index, string pszNewName, out int pfOk)
        {
            try
            {
                pfOk = 0;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " pszNewName=" + pszNewName + " pfOK=" + pfOk);
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // ReSharper disable RedundantAssignment
        int IVsSimpleObjectList2.CountSourceItems(uint index, out IVsHierarchy ppHier, out uint pItemid, out uint pcItems)
        // ReSharper restore RedundantAssignment
        {
            try
            {
                // C# requires every out parameter to be assigned before the method returns, so
                // they are cleared first even though no source items are reported.
                ppHier = null;
                pItemid = 0;
                pcItems = 0;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletion is not carried out; the call is only traced and answered through the shared
        /// not-implemented helper, matching CanDelete's refusal.
        /// </summary>
        int IVsSimpleObjectList2.DoDelete(uint index, uint grfFlags)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " grfFlags=" + grfFlags);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // ReSharper disable RedundantAssignment
        int IVsSimpleObjectList2.DoDragDrop(uint index, IDataObject pDataObject, uint grfKeyState, ref uint pdwEffect)
        // ReSharper restore RedundantAssignment
        {
            try
            {
                // The ref effect is reset to 0 so no drop effect is reported back to the caller.
                pdwEffect = 0;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " pDataObject=" + pDataObject + " grfKeyState=" + grfKeyState);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        int IVsSimpleObjectList2.DoRename(uint index, string pszNewName, uint grfFlags)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " pszNewName=" + pszNewName + " grfFlags=" + grfFlags);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // ReSharper disable RedundantAssignment
        int IVsSimpleObjectList2.EnumClipboardFormats(uint index, uint grfFlags, uint celt, VSOBJCLIPFORMAT[] rgcfFormats, uint[] pcActual)
        // ReSharper restore RedundantAssignment
        {
            // Neither rgcfFormats nor pcActual is written; the arrays only appear in the trace
            // text, where concatenation prints their type names.
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " grfFlags=" + grfFlags + " rgcfFormats=" + rgcfFormats + " pcActual=" + pcActual);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the description pane text for one item by appending sections to pobDesc in call
        /// order: type name, item name, end-of-declaration marker, a line break, an optional Xml
        /// header and then the item's description.
        /// </summary>
        int IVsSimpleObjectList2.FillDescription2(uint index, uint grfOptions, IVsObjectBrowserDescription3 pobDesc)
        {
            try
            {
                // An index at or past Items.Count throws ArgumentOutOfRangeException, which the
                // catch block reports and rethrows.
                var item = Items[(int)index];
                // The options are cast to the enum only so the trace shows readable flag names;
                // they do not change the text produced.
                var grfOptions2 = (_VSOBJDESCOPTIONS)grfOptions;
                // Order matters because pobDesc keeps text in the order added; moving these calls
                // would reorder the pane, for example putting the name before the type name.
                pobDesc.AddDescriptionText3(item.TypeName, VSOBDESCRIPTIONSECTION.OBDS_COMMA, null);
                pobDesc.AddDescriptionText3(item.Name, VSOBDESCRIPTIONSECTION.OBDS_NAME, null);
                // A null text with the ENDDECL section marks the end of the declaration part, so
                // the lines after it form the body of the pane.
                pobDesc.AddDescriptionText3(null, VSOBDESCRIPTIONSECTION.OBDS_ENDDECL, null);
                pobDesc.AddDescriptionText3(Environment.NewLine, VSOBDESCRIPTIONSECTION.OBDS_MISC, null);
                // The Xml header is written only for items that wrap a model node; package, part
                // and container items go straight from the line break to their description.
                if (item.Node != null)
                {
                    pobDesc.AddDescriptionText3(Environment.NewLine + "Xml:" + Environment.NewLine, VSOBDESCRIPTIONSECTION.OBDS_COMMA, null);
                }
                pobDesc.AddDescriptionText3(item.Description, VSOBDESCRIPTIONSECTION.OBDS_MISC, null);
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " grfOptions=" + grfOptions2 + " pobDesc=" + pobDesc);
                // Returns the shared not-implemented helper's result even though the description
                // has already been added to pobDesc above.
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Hands out the item's own BrowseObject as stored, which may be null if the item set none.
        /// </summary>
        int IVsSimpleObjectList2.GetBrowseObject(uint index, out object ppdispBrowseObj)
        {
            try
            {
                ppdispBrowseObj = Items[(int)index].BrowseObject;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " ppdispBrowseObj=" + ppdispBrowseObj);
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// uint.MaxValue sets all 32 bits, so every capability flag is reported for the list as a
        /// whole.
        /// </summary>
        int IVsSimpleObjectList2.GetCapabilities2(out uint pgrfCapabilities)
        {
            try
            {
                pgrfCapabilities = uint.MaxValue;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "pgrfCapabilities=" + pgrfCapabilities);
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Reports uint.MaxValue, all bits set, for every index and category.
        /// </summary>
        int IVsSimpleObjectList2.GetCategoryField2(uint index, int category, out uint pfCatField)
        {
            try
            {
                // Both enum casts of the same integer exist only so the trace shows the value
                // under each category enumeration.
                var pCategory1 = (LIB_CATEGORY)category;
                var pCategory2 = (_LIB_CATEGORY2)category;
                pfCatField = uint.MaxValue;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " Category=" + pCategory1 + " Category2=" + pCategory2 + " pfCatField=" + pfCatField);
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // ReSharper disable RedundantAssignment
        int IVsSimpleObjectList2.GetClipboardFormat(uint index, uint grfFlags, FORMATETC[] pFormatetc, STGMEDIUM[] pMedium)
        // ReSharper restore RedundantAssignment
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " grfFlags=" + grfFlags + " pFormatetc=" + pFormatetc + " pMedium=" + pMedium);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Clears all three outputs, Guid.Empty, menu 0 and a null command target, so no context
        /// menu is supplied; unlike its neighbours it writes no trace of its own.
        /// </summary>
        int IVsSimpleObjectList2.GetContextMenu(uint index, out Guid pclsidActive, out int pnMenuId, out IOleCommandTarget ppCmdTrgtActive)
        {
            try
            {
                pclsidActive = Guid.Empty;
                pnMenuId = 0;
                ppCmdTrgtActive = null;
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Fills only the first element of pData with the shared image list and this item's icon.
        /// </summary>
        int IVsSimpleObjectList2.GetDisplayData(uint index, VSTREEDISPLAYDATA[] pData)
        {
            try
            {
                uint mask = pData[0].Mask;
                var item = Items[(int)index];
                
                // Every item in every list points at the same image list, ImageLibrary.Images, so
                // IconIndex values are positions in that one list.
                pData[0].hImageList = ImageLibrary.Images.Handle;
                // The cast to ushort keeps only the low 16 bits of IconIndex, so the index must
                // lie in 0 to 65535; 65536 would show as 0.
                pData[0].Image = (ushort)item.IconIndex;
                // The selected image repeats the normal one, so selecting a node does not change
                // its icon.
                pData[0].SelectedImage = pData[0].Image;
                
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Expandability comes only from the item's IsExpandable flag; the excluded list type is
        /// cast to its enum just for the trace.
        /// </summary>
        int IVsSimpleObjectList2.GetExpandable3(uint index, uint listTypeExcluded, out int pfExpandable)
        {
            try
            {
                var notList = (_LIB_LISTTYPE)listTypeExcluded;
                pfExpandable = Items[(int)index].IsExpandable ? 1 : 0;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " ListTypeExcluded=" + notList + " pfExpandable=" + pfExpandable);
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // ReSharper disable RedundantAssignment
        int IVsSimpleObjectList2.GetExtendedClipboardVariant(uint index, uint grfFlags, VSOBJCLIPFORMAT[] pcfFormat, out object pvarFormat)
        // ReSharper restore RedundantAssignment
        {
            try
            {
                pvarFormat = null;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " grfFlags=" + grfFlags + " pcfFormat=" + pcfFormat);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Reports uint.MaxValue, so every list flag bit is set.
        /// </summary>
        int IVsSimpleObjectList2.GetFlags(out uint pFlags)
        {
            try
            {
                pFlags = uint.MaxValue;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "pFlags=" + pFlags);
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Counts Items at the moment of the call; entries added later are not seen until the
        /// browser asks again.
        /// </summary>
        int IVsSimpleObjectList2.GetItemCount(out uint pCount)
        {
            try
            {
                pCount = (uint)Items.Count;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "pCount=" + pCount);
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the child list shown under one item. Only the hierarchy list type gets entries;
        /// any other type returns an empty list that still shares the library. The source of the
        /// children is chosen in a fixed order: a package's top-level parts, else a part's child
        /// parts, else a model node's children, else a container item's stored items.
        /// </summary>
        int IVsSimpleObjectList2.GetList2(uint index, uint listType, uint flags, VSOBSEARCHCRITERIA2[] pobSrch, out IVsSimpleObjectList2 ppIVsSimpleObjectList2)
        {
            try
            {
                // The parent item is read before the switch, so an out-of-range index fails even
                // for list types that would produce no entries.
                var item = Items[(int)index];
                var tpe = (_LIB_LISTTYPE)listType;
                var grfFlags = (_LIB_LISTFLAGS)flags;
                // Bit 4 of the flags picks the filtered, self-parts view: flags 4 or 5 give true,
                // flags 1, 2 or 8 give false.
                var selfParts = (((int)grfFlags & 4) == 4);
                // A fresh list is made on each call, so the browser gets newly built
                // ModelLibraryItem objects every time it expands a node.
                var list = new ModelLibraryList(_library);
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " ListType=" + tpe + " flags=" + grfFlags);
                switch (tpe)
                {
                    case _LIB_LISTTYPE.LLT_HIERARCHY:
                        // A package item takes precedence; its Part and Node are not consulted
                        // even if set.
                        if (item.Package != null)
                        {
                            foreach (Part part in item.Package.Parts)
                            {
                                // Only parts with no parent are listed here; nested parts show up
                                // later when their parent part item is expanded through the
                                // ChildParts branch below.
                                if (part.Parent == null)
                                {
                                    list.Items.Add(new ModelLibraryItem(item.ProjectNode, part));
                                }
                            }
                        }
                        else
                        {
                            if (item.Part != null)
                            {
                                // Every child part is added in ChildParts order with no filtering,
                                // each tied to the same ProjectNode as its parent.
                                foreach (Part part in item.Part.ChildParts)
                                {
                                    list.Items.Add(new ModelLibraryItem(item.ProjectNode, part));
                                }
                            }
                            else
                            {
                                if (item.Node != null)
                                {
                                    // The base entity entry is placed before all child nodes so it
                                    // heads the list.
                                    var ent = item.Node as Entity;
                                    // The base entity is skipped when null or when it refers back
                                    // to the entity itself, so an entity never lists itself as its
                                    // own base.
                                    if (ent != null && ent.BaseEntity != null && ent.BaseEntity != ent)
                                    {
                                        var itemBase = new ModelLibraryItem(item.ProjectNode, ent.BaseEntity);
                                        // The base entity item is made non-expandable, so the tree
                                        // stops at the base and does not open its own members
                                        // under this entry.
                                        itemBase.IsExpandable = false;
                                        // The base entity is wrapped in a container named Base
                                        // Entity holding one item; expanding that container later
                                        // reaches the last branch of this method, which copies its
                                        // stored items.
                                        var containerBase = new ModelLibraryContainerItem(item.ProjectNode, new[] { itemBase });
                                        containerBase.Name = "Base Entity";
                                        containerBase.IconIndex = 7;
                                        list.Items.Add(containerBase);
                                    }
                                    // Each child node is either skipped by continue or added as
                                    // one new item; the loop never stops early.
                                    foreach (Node node in item.Node.ChildNodes)
                                    {
                                        var isExpandable = true;
                                        // In the self-parts view the parent node's type decides
                                        // which child kinds are kept; other child kinds are
                                        // skipped.
                                        if (selfParts)
                                        {
                                            // Kept children by parent type: Project keeps Entity
                                            // and Enumeration, EnumerationValue keeps
                                            // EnumerationValue, Body keeps Body and
                                            // MethodParameter, Method keeps Method,
                                            // MethodParameter and Property.
                                            switch (item.Node.NodeType)
                                            {
                                                case NodeType.Project:
                                                    if (!(node is Entity) && !(node is Enumeration))
                                                    {
                                                        continue;
                                                    }

                                                    break;

                                                case NodeType.EnumerationValue:
                                                    if (!(node is EnumerationValue))
                                                    {
                                                        continue;
                                                    }

                                                    break;

                                                case NodeType.Body:
                                                    if (!(node is Body) && !(node is MethodParameter))
                                                    {
                                                        continue;
                                                    }

                                                    break;

                                                case NodeType.Method:
                                                    if (!(node is Method) && !(node is MethodParameter) &&
                                                        !(node is Property))
                                                    {
                                                        continue;
                                                    }

                                                    break;

                                                // Any other parent type keeps no children in this
                                                // view, so such a node lists at most its Base Entity
                                                // container.
                                                default:
                                                    continue;
                                            }
                                            // Children that passed the filter and have one of
                                            // these node types are listed but cannot be expanded
                                            // further.
                                            switch (node.NodeType)
                                            {
                                                case NodeType.Attribute:
                                                case NodeType.Set:
                                                case NodeType.TransformationParameter:
                                                case NodeType.Hint:
                                                    isExpandable = false;
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // Outside the self-parts view all children are kept
                                            // except Set and Hint nodes, and the kept ones stay
                                            // expandable.
                                            if (node is Set || node is Hint)
                                            {
                                                continue;
                                            }
                                        }
                                        var newitem = new ModelLibraryItem(item.ProjectNode, node);
                                        // IsExpandable is only ever lowered here, never raised, so
                                        // a new item keeps whatever default its constructor gave
                                        // unless marked false.
                                        if (!isExpandable)
                                        {
                                            newitem.IsExpandable = false;
                                        }
                                        list.Items.Add(newitem);
                                    }
                                }
                                else
                                {
                                    // An item with no package, part or node is treated as a
                                    // container; its stored items are added by reference, not
                                    // copied.
                                    var c = item as ModelLibraryContainerItem;
                                    if (c != null && c.Items != null)
                                    {
                                        list.Items.AddRange(c.Items);
                                    }
                                }
                            }
                        }

                        break;
                }
                // The list is returned even when empty, so a childless item still gets a valid
                // list object with zero items.
                ppIVsSimpleObjectList2 = list;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " ListType=" + tpe + " pobSrch=" + pobSrch);
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // ReSharper disable RedundantAssignment
        int IVsSimpleObjectList2.GetMultipleSourceItems(uint index, uint grfGSI, uint cItems, VSITEMSELECTION[] rgItemSel)
        // ReSharper restore RedundantAssignment
        {
            // No selection is written into rgItemSel; the call is only traced and answered through
            // the shared helper.
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " grfGSI=" + grfGSI + " cItems=" + cItems + " rgItemSel=" + rgItemSel);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// No navigation info is produced; the out value is null and the result comes from the
        /// shared helper.
        /// </summary>
        int IVsSimpleObjectList2.GetNavInfo(uint index, out IVsNavInfo ppNavInfo)
        {
            try
            {
                ppNavInfo = null;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " ppNavInfo=" + ppNavInfo);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // ReSharper disable RedundantAssignment
        int IVsSimpleObjectList2.GetNavInfoNode(uint index, out IVsNavInfoNode ppNavInfoNode)
        // ReSharper restore RedundantAssignment
        {
            try
            {
                // Clears the out node before returning, as required for an out parameter.
                ppNavInfoNode = null;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " ppNavInfoNode=" + ppNavInfoNode);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Reports S_OK with a null value for every property id, so the browser gets no property
        /// data; the id is cast only for the trace.
        /// </summary>
        int IVsSimpleObjectList2.GetProperty(uint index, int propid, out object pvar)
        {
            try
            {
                var _id = (_VSOBJLISTELEMPROPID)propid;
                pvar = null;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " propid=" + _id + " pvar=" + pvar);
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // ReSharper disable RedundantAssignment
        int IVsSimpleObjectList2.GetSourceContextWithOwnership(uint index, out string pbstrFilename, out uint pulLineNum)
        // ReSharper restore RedundantAssignment
        {
            try
            {
                pbstrFilename = null;
                pulLineNum = 0;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Picks the item text by option: TTO_PREFIX2 gives ParentClassName, TTO_PREFIX gives
        /// Namespace, TTO_SORTTEXT gives SortText, and TTO_DEFAULT gives DefaultText.
        /// </summary>
        int IVsSimpleObjectList2.GetTextWithOwnership(uint index, VSTREETEXTOPTIONS tto, out string pbstrText)
        {
            try
            {
                var item = Items[(int)index];
                switch (tto)
                {
                    case VSTREETEXTOPTIONS.TTO_PREFIX2:
                        pbstrText = item.ParentClassName;
                        break;

                    case VSTREETEXTOPTIONS.TTO_PREFIX:
                        pbstrText = item.Namespace;
                        break;

                    case VSTREETEXTOPTIONS.TTO_DEFAULT:
                        pbstrText = item.DefaultText;
                        break;

                    case VSTREETEXTOPTIONS.TTO_SORTTEXT:
                        pbstrText = item.SortText;
                        break;

                    // Any option not handled above falls back to DefaultText, so the browser
                    // always gets the plain item text.
                    default:
                        pbstrText = item.DefaultText;
                        break;
                }
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " tto=" + tto + " pbstrText=" + pbstrText);
                return 0;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // ReSharper disable RedundantAssignment
        int IVsSimpleObjectList2.GetTipTextWithOwnership(uint index, VSTREETOOLTIPTYPE eTipType, out string pbstrText)
        // ReSharper restore RedundantAssignment
        {
            try
            {
                // No tooltip text is supplied for any tip type; the string is left null.
                pbstrText = null;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " eTipType=" + eTipType);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // ReSharper disable RedundantAssignment
        int IVsSimpleObjectList2.GetUserContext(uint index, out object ppunkUserCtx)
        // ReSharper restore RedundantAssignment
        {
            try
            {
                // No user context object is supplied; the out value is null.
                ppunkUserCtx = null;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Traces the request and returns S_OK without opening anything, for every index and source
        /// type.
        /// </summary>
        int IVsSimpleObjectList2.GoToSource(uint index, VSOBJGOTOSRCTYPE srcType)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " SrcType=" + srcType);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // ReSharper disable RedundantAssignment
        int IVsSimpleObjectList2.LocateNavInfoNode(IVsNavInfoNode pNavInfoNode, out uint pulIndex)
        // ReSharper restore RedundantAssignment
        {
            try
            {
                // The index is set to 0 only to satisfy the out parameter; the node passed in is
                // not looked up in Items.
                pulIndex = 0;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "pNavInfoNode=" + pNavInfoNode);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Reads ptca.Length for the trace and leaves the close actions array unchanged.
        /// </summary>
        int IVsSimpleObjectList2.OnClose(VSTREECLOSEACTIONS[] ptca)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "ptca=" + ptca.Length);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // ReSharper disable RedundantAssignment
        int IVsSimpleObjectList2.QueryDragDrop(uint index, IDataObject pDataObject, uint grfKeyState, ref uint pdwEffect)
        // ReSharper restore RedundantAssignment
        {
            try
            {
                // As in DoDragDrop, the effect is reset to 0 so the browser sees no drop effect.
                pdwEffect = 0;
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index + " pDataObject=" + pDataObject + " grfKeyState=" + grfKeyState);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// No help is shown; the call is only traced and answered through the shared helper.
        /// </summary>
        int IVsSimpleObjectList2.ShowHelp(uint index)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Infos, "index=" + index);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Infos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Hands the request on to the owning library, so every list built from the same library
        /// reports the same counter.
        /// </summary>
        int IVsSimpleObjectList2.UpdateCounter(out uint pCurUpdate)
        {
            try
            {
                // The explicit interface cast is needed because the method is reached through
                // IVsSimpleLibrary2; if the library does not implement it, the cast throws
                // InvalidCastException, which is reported and rethrown.
                return ((IVsSimpleLibrary2)_library).UpdateCounter(out pCurUpdate);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        #endregion
    }
}
