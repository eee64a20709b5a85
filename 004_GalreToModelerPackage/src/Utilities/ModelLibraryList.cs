/*
 * Exposes a list of ModelLibraryItem entries to the Visual Studio object browser through
 * IVsSimpleObjectList2. The host asks for counts, text, icons, descriptions and expandability by
 * index into Items. To expand an entry, it calls GetList2, which builds a new ModelLibraryList on
 * the same ModelLibrary and fills it with that entry's children: top-level parts of a package,
 * child parts of a part, child nodes of a model node, or the stored items of a container. Almost
 * every member traces its inputs at TraceLevel.Library, and every member reports any exception to
 * ExceptionHandler.Current and rethrows it. Many operations, such as rename, delete, drag and
 * drop, clipboard and navigation info, hand back the result of VsUtilities.ReturnNonImplemented,
 * and the update counter comes from the owning library.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using GalreTo.Model;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Design;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Modeler.Diagnostics;

namespace GalreTo.Modeler.Package.Utilities {
    /// <summary>
    /// One level of the object browser tree. The root list and every child list built by GetList2
    /// are instances of this class, so each expansion in the browser produces a new list rather
    /// than changing an existing one.
    /// </summary>
    internal class ModelLibraryList : IVsSimpleObjectList2 {
        /// <summary>
        /// Shared with every child list created in GetList2, so UpdateCounter on any level reads
        /// from the same library.
        /// </summary>
        private readonly ModelLibrary _library;
        /// <summary>
        /// Starts with an empty Items list. The creator fills it, as GetList2 does for child lists,
        /// before the host starts asking for entries.
        /// </summary>
        public ModelLibraryList(ModelLibrary library) {
            _library = library;
            Items = new List<ModelLibraryItem>();
        }

        /// <summary>
        /// Host indexes map straight onto this list through an (int)index cast. An index past the
        /// end throws ArgumentOutOfRangeException, which the member's catch block reports and
        /// rethrows.
        /// </summary>
        public List<ModelLibraryItem> Items { get; private set; }

        #region IVsSimpleObjectList2 Members


        /// <summary>
        /// Reports 0 for every index, so no entry is ever offered for deletion.
        /// </summary>
        int IVsSimpleObjectList2.CanDelete(uint index, out int pfOk) {
            try {
                pfOk = 0;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " pfOK=" + pfOk);

                return Constants.S_OK;
            }
            catch (Exception e) {
                // Report first, then rethrow with a bare throw so the original stack trace is
                // kept. COM interop then turns the escaping exception into a failure HRESULT for
                // the caller.
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// The answer depends only on the kind of navigation, not on the entry. Definition and
        /// declaration get 1 and every other kind gets 0. For example, GS_REFERENCE yields 0.
        /// </summary>
        int IVsSimpleObjectList2.CanGoToSource(uint index, VSOBJGOTOSRCTYPE srcType, out int pfOk) {
            try {
                switch (srcType) {
                    case VSOBJGOTOSRCTYPE.GS_DEFINITION:
                    case VSOBJGOTOSRCTYPE.GS_DECLARATION:
                        pfOk = 1;
                        break;
                    default:
                        pfOk = 0;
                        break;
                }

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " SrcType=" + srcType + " pfOK=" + pfOk);

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Renaming is refused for every entry whatever the proposed name, and the name is only
        /// traced.
        /// </summary>
        int IVsSimpleObjectList2.CanRename(uint index, string pszNewName, out int pfOk) {
            try {
                pfOk = 0;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " pszNewName=" + pszNewName + " pfOK=" + pfOk);

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// The out parameters are set to null and zero first because C# requires them to be
        /// assigned before the non-implemented result is returned.
        /// </summary>
        int IVsSimpleObjectList2.CountSourceItems(uint index, out IVsHierarchy ppHier, out uint pItemid, out uint pcItems) {
            try {
                ppHier = null;
                pItemid = 0;
                pcItems = 0;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// The index and flags are only traced; nothing is removed from Items.
        /// </summary>
        int IVsSimpleObjectList2.DoDelete(uint index, uint grfFlags) {
            try {
                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " grfFlags=" + grfFlags);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Sets pdwEffect to 0, the OLE value for no drop effect, before giving up, so the host
        /// sees no effect even if it ignores the return code.
        /// </summary>
        int IVsSimpleObjectList2.DoDragDrop(uint index, IDataObject pDataObject, uint grfKeyState, ref uint pdwEffect) {
            try {
                pdwEffect = 0;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " pDataObject=" + pDataObject + " grfKeyState=" + grfKeyState);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Traces the request only; the entry keeps its name.
        /// </summary>
        int IVsSimpleObjectList2.DoRename(uint index, string pszNewName, uint grfFlags) {
            try {
                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " pszNewName=" + pszNewName + " grfFlags=" + grfFlags);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// The arrays are traced by their type names only. Nothing is written into rgcfFormats or
        /// pcActual.
        /// </summary>
        int IVsSimpleObjectList2.EnumClipboardFormats(uint index, uint grfFlags, uint celt, VSOBJCLIPFORMAT[] rgcfFormats, uint[] pcActual) {
            try {
                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " grfFlags=" + grfFlags + " rgcfFormats=" + rgcfFormats + " pcActual=" + pcActual);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Writes the description pane in a fixed order. It adds the type name, then the bold name,
        /// an empty attribute section and a newline. When the entry wraps a model node, it also
        /// adds an "Xml:" heading. The free-text Description comes last. The options value is cast
        /// only to make the trace readable and does not change what is written.
        /// </summary>
        int IVsSimpleObjectList2.FillDescription2(uint index, uint grfOptions, IVsObjectBrowserDescription3 pobDesc) {
            try {
                ModelLibraryItem item = Items[(int)index];

                _VSOBJDESCOPTIONS options = (_VSOBJDESCOPTIONS)grfOptions;
                // Throws before writing anything if the index is out of range, because the item is
                // looked up first.
                pobDesc.AddDescriptionText3(item.TypeName, VSOBDESCRIPTIONSECTION.OBDS_COMMA, null);
                pobDesc.AddDescriptionText3(item.Name, VSOBDESCRIPTIONSECTION.OBDS_NAME, null);
                pobDesc.AddDescriptionText3(null, VSOBDESCRIPTIONSECTION.OBDS_ATTRIBUTE, null);
                pobDesc.AddDescriptionText3(Environment.NewLine, VSOBDESCRIPTIONSECTION.OBDS_MISC, null);
                // Only node-backed items get the heading. Package, part and container items go
                // straight to their Description.
                if (item.Node != null) {
                    pobDesc.AddDescriptionText3(Environment.NewLine + "Xml:" + Environment.NewLine, VSOBDESCRIPTIONSECTION.OBDS_COMMA, null);
                }
                pobDesc.AddDescriptionText3(item.Description, VSOBDESCRIPTIONSECTION.OBDS_MISC, null);

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " grfOptions=" + options + " pobDesc=" + pobDesc);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Hands the host the entry's own BrowseObject as stored on the item.
        /// </summary>
        int IVsSimpleObjectList2.GetBrowseObject(uint index, out object ppdispBrowseObj) {
            try {
                ppdispBrowseObj = Items[(int)index].BrowseObject;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " ppdispBrowseObj=" + ppdispBrowseObj);

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// uint.MaxValue sets every bit, so the list claims every capability flag the host might
        /// test.
        /// </summary>
        int IVsSimpleObjectList2.GetCapabilities2(out uint pgrfCapabilities) {
            try {
                pgrfCapabilities = uint.MaxValue;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "pgrfCapabilities=" + pgrfCapabilities);

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// The two enum casts exist only so the trace shows readable category names. Every category
        /// is answered with all bits set.
        /// </summary>
        int IVsSimpleObjectList2.GetCategoryField2(uint index, int category, out uint pfCatField) {
            try {
                LIB_CATEGORY category1 = (LIB_CATEGORY)category;
                _LIB_CATEGORY2 category2 = (_LIB_CATEGORY2)category;
                pfCatField = uint.MaxValue;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " Category=" + category1 + " Category2=" + category2 + " pfCatField=" + pfCatField);

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        int IVsSimpleObjectList2.GetClipboardFormat(uint index, uint grfFlags, FORMATETC[] pFormatetc, STGMEDIUM[] pMedium) {
            try {
                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " grfFlags=" + grfFlags + " pFormatetc=" + pFormatetc + " pMedium=" + pMedium);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Unlike the other members, this one writes no trace. The out values are cleared so the
        /// method compiles, and no context menu is supplied.
        /// </summary>
        int IVsSimpleObjectList2.GetContextMenu(uint index, out Guid pclsidActive, out int pnMenuId, out IOleCommandTarget ppCmdTrgtActive) {
            try {
                pclsidActive = Guid.Empty;
                pnMenuId = 0;
                ppCmdTrgtActive = null;

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "0")]
        [SuppressMessage("Microsoft.Performance", "CA1801:ReviewUnusedParameters", MessageId = "0")]
        int IVsSimpleObjectList2.GetDisplayData(uint index, VSTREEDISPLAYDATA[] pData) {
            try {
                // Only the first element of pData is read and filled.
                VSTREEDISPLAYMASK mask = pData[0].Mask;
                ModelLibraryItem item = Items[(int)index];
                // All entries share the image strip held by ImageLibrary, so IconIndex must be a
                // valid position in that strip.
                pData[0].hImageList = ImageLibrary.Images.Handle;
                // IconIndex is narrowed to ushort. The same index is used for the selected image,
                // so an entry's icon does not change when it is selected.
                pData[0].Image = (ushort)item.IconIndex;
                pData[0].SelectedImage = pData[0].Image;

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Expandability comes only from the item's IsExpandable flag. The excluded list type is
        /// decoded only for the trace.
        /// </summary>
        int IVsSimpleObjectList2.GetExpandable3(uint index, uint listTypeExcluded, out int pfExpandable) {
            try {
                _LIB_LISTTYPE excluded = (_LIB_LISTTYPE)(int)listTypeExcluded;
                // GetList2 clears this flag for base-entity entries and leaf node types, which
                // hides their expand marker.
                pfExpandable = Items[(int)index].IsExpandable ? 1 : 0;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " ListTypeExcluded=" + excluded + " pfExpandable=" + pfExpandable);

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        int IVsSimpleObjectList2.GetExtendedClipboardVariant(uint index, uint grfFlags, VSOBJCLIPFORMAT[] pcfFormat, out object pvarFormat) {
            try {
                pvarFormat = null;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " grfFlags=" + grfFlags + " pcfFormat=" + pcfFormat);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// All flag bits set, as in GetCapabilities2.
        /// </summary>
        int IVsSimpleObjectList2.GetFlags(out uint pFlags) {
            try {
                pFlags = uint.MaxValue;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "pFlags=" + pFlags);

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// The count is taken from Items each time it is asked for, so it reflects whatever the
        /// list holds at that moment.
        /// </summary>
        int IVsSimpleObjectList2.GetItemCount(out uint pCount) {
            try {
                pCount = (uint)Items.Count;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "pCount=" + pCount);

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Builds the children of the entry at index as a new list. Only the LLT_HIERARCHY list
        /// type fills it; any other list type returns an empty list with S_OK. The item's source is
        /// checked in a fixed order: Package, then Part, then Node, then container. The first
        /// non-null one decides the children.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "1")]
        int IVsSimpleObjectList2.GetList2(uint index, uint listType, uint flags, VSOBSEARCHCRITERIA2[] pobSrch, out IVsSimpleObjectList2 ppIVsSimpleObjectList2) {
            try {
                ModelLibraryItem item = Items[(int)index];
                _LIB_LISTTYPE t = (_LIB_LISTTYPE)listType;
                _LIB_LISTFLAGS fl = (_LIB_LISTFLAGS)flags;
                // True when LLF_PROJECTONLY is among the flags. In that case the node branch below
                // keeps only child node kinds allowed for the parent's node type.
                bool code = ((fl & _LIB_LISTFLAGS.LLF_PROJECTONLY) == _LIB_LISTFLAGS.LLF_PROJECTONLY);
                // Created even for non-hierarchy requests, so the host always receives a list
                // object, possibly empty.
                var list = new ModelLibraryList(_library);

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " ListType=" + t + " flags=" + fl);

                if (t == _LIB_LISTTYPE.LLT_HIERARCHY) {
                    if (item.Package != null) {
                        foreach (Part part in item.Package.Parts) {
                            // Only root parts are listed here. Nested parts appear when their
                            // parent is expanded through the Part branch. For example, a package
                            // with part A and part B whose Parent is A lists only A, and expanding
                            // A then lists B.
                            if (part.Parent == null) {
                                list.Items.Add(new ModelLibraryItem(item.ProjectNode, part));
                            }
                        }
                    }
                    else if (item.Part != null) {
                        foreach (Part part in item.Part.ChildParts) {
                            list.Items.Add(new ModelLibraryItem(item.ProjectNode, part));
                        }
                    }
                    else if (item.Node != null) {
                        // Entities first get a synthetic "Base Entity" group ahead of their child
                        // nodes.
                        var entity = item.Node as Entity;
                        if (entity != null) {
                            // The check against the entity itself keeps an entity from showing
                            // itself as its own base.
                            if (entity.BaseEntity != null && entity.BaseEntity != entity) {
                                ModelLibraryItem baseItem = new ModelLibraryItem(item.ProjectNode, entity.BaseEntity);
                                // The base entity is shown as a leaf, so the browser cannot walk
                                // up the inheritance chain from this entry.
                                baseItem.IsExpandable = false;
                                ModelLibraryContainerItem cont = new ModelLibraryContainerItem(item.ProjectNode, new ModelLibraryItem[] { baseItem });
                                cont.Name = "Base Entity";
                                // Icon 7 of the shared ImageLibrary strip is used for this group.
                                cont.IconIndex = 7;
                                list.Items.Add(cont);
                            }
                        }
                        foreach (var node in item.Node.ChildNodes) {
                            bool expandable = true;
                            // In project-only mode, a child is kept only if it suits the parent's
                            // NodeType. Entity types keep entities and enumerations. Enumerations
                            // keep enumeration values. Entities keep methods, method parameters
                            // and properties. Code nodes keep bodies and method parameters.
                            if (code) {
                                switch (item.Node.NodeType) {
                                    case NodeType.EntityType:
                                        if (!(node is Entity) && !(node is Enumeration)) {
                                            continue;
                                        }
                                        break;
                                    case NodeType.Enumeration:
                                        if (!(node is EnumerationValue)) {
                                            continue;
                                        }
                                        break;
                                    case NodeType.Entity:
                                        if (!(node is GalreTo.Model.Code.Method) && !(node is GalreTo.Model.Code.MethodParameter) && !(node is Property)) {
                                            continue;
                                        }
                                        break;
                                    case NodeType.Code:
                                        if (!(node is GalreTo.Model.Code.Body) && !(node is GalreTo.Model.Code.MethodParameter)) {
                                            continue;
                                        }
                                        break;
                                    // Under any other parent node type, every child node is
                                    // skipped in this mode. An entity parent can still show its
                                    // base entity group, because that was added before the loop.
                                    default:
                                        continue;
                                }

                                // Aliases, code variables, method parameters and method calls are
                                // listed but marked as leaves. For example, a MethodParameter
                                // under an Entity appears without an expand marker, while a Method
                                // beside it stays expandable.
                                switch (node.NodeType) {
                                    case NodeType.Alias:
                                    case NodeType.CodeVariable:
                                    case NodeType.MethodParameter:
                                    case NodeType.MethodCall:
                                        expandable = false;
                                        break;
                                }
                            }
                            else if(node is Set || node is Hint) {
                                continue;
                            }

                            // Each child gets a fresh ModelLibraryItem tied to the same project
                            // node as its parent entry.
                            ModelLibraryItem i = new ModelLibraryItem(item.ProjectNode, node);
                            if(!expandable) {
                                i.IsExpandable = false;
                            }
                            list.Items.Add(i);
                        }
                    }
                    else {
                        // An item with no package, part or node is treated as a container. Its
                        // prepared Items, for example the single base entity entry built above,
                        // become the child list. Anything else yields an empty list.
                        ModelLibraryContainerItem cont = item as ModelLibraryContainerItem;
                        if (cont != null && cont.Items != null) {
                            list.Items.AddRange(cont.Items);
                        }
                    }
                }

                // The caller receives the new list, whose entries are then addressed by their own
                // indexes starting at zero.
                ppIVsSimpleObjectList2 = list;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " ListType=" + t + " pobSrch=" + pobSrch);

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Traces the request only; nothing is written into rgItemSel.
        /// </summary>
        int IVsSimpleObjectList2.GetMultipleSourceItems(uint index, uint grfGSI, uint cItems, VSITEMSELECTION[] rgItemSel) {
            try {
                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " grfGSI=" + grfGSI + " cItems=" + cItems + " rgItemSel=" + rgItemSel);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// The null out value is what gets traced, before the non-implemented result is returned.
        /// </summary>
        int IVsSimpleObjectList2.GetNavInfo(uint index, out IVsNavInfo ppNavInfo) {
            try {
                ppNavInfo = null;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " ppNavInfo=" + ppNavInfo);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Same pattern as GetNavInfo: null out value, trace, non-implemented result.
        /// </summary>
        int IVsSimpleObjectList2.GetNavInfoNode(uint index, out IVsNavInfoNode ppNavInfoNode) {
            try {
                ppNavInfoNode = null;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " ppNavInfoNode=" + ppNavInfoNode);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Every property id is answered with null and S_OK. The cast to the enum only makes the
        /// trace readable.
        /// </summary>
        int IVsSimpleObjectList2.GetProperty(uint index, int propid, out object pvar) {
            try {
                _VSOBJLISTELEMPROPID id = (_VSOBJLISTELEMPROPID)propid;
                pvar = null;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " propid=" + id + " pvar=" + pvar);

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Sets no file name and line zero, so no source location is reported for any entry.
        /// </summary>
        int IVsSimpleObjectList2.GetSourceContextWithOwnership(uint index, out string pbstrFilename, out uint pulLineNum) {
            try {
                pbstrFilename = null;
                pulLineNum = 0;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Picks the item text by requested option. Search text comes from SortText, the prefix
        /// from ParentClassName and sort text from Namespace. Every other option, including the
        /// normal display text, uses DefaultText.
        /// </summary>
        int IVsSimpleObjectList2.GetTextWithOwnership(uint index, VSTREETEXTOPTIONS tto, out string pbstrText) {
            try {
                ModelLibraryItem item = Items[(int)index];

                switch (tto) {
                    case VSTREETEXTOPTIONS.TTO_SEARCHTEXT:
                        pbstrText = item.SortText;
                        break;
                    case VSTREETEXTOPTIONS.TTO_PREFIX:
                        pbstrText = item.ParentClassName;
                        break;
                    case VSTREETEXTOPTIONS.TTO_SORTTEXT:
                        pbstrText = item.Namespace;
                        break;
                    default:
                        pbstrText = item.DefaultText;
                        break;
                }

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " tto=" + tto + " pbstrText=" + pbstrText);

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// No tooltip text is given for any tip type.
        /// </summary>
        int IVsSimpleObjectList2.GetTipTextWithOwnership(uint index, VSTREETOOLTIPTYPE eTipType, out string pbstrText) {
            try {
                pbstrText = null;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " eTipType=" + eTipType);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// No user context object is supplied.
        /// </summary>
        int IVsSimpleObjectList2.GetUserContext(uint index, out object ppunkUserCtx) {
            try {
                ppunkUserCtx = null;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Traces the request and returns S_OK without taking any further action, even for the
        /// kinds CanGoToSource accepts.
        /// </summary>
        int IVsSimpleObjectList2.GoToSource(uint index, VSOBJGOTOSRCTYPE srcType) {
            try {
                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " SrcType=" + srcType);

                return Constants.S_OK;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Sets index zero and returns the non-implemented result, so no list position is ever
        /// found for a navigation node.
        /// </summary>
        int IVsSimpleObjectList2.LocateNavInfoNode(IVsNavInfoNode pNavInfoNode, out uint pulIndex) {
            try {
                pulIndex = 0;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "pNavInfoNode=" + pNavInfoNode);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        int IVsSimpleObjectList2.OnClose(VSTREECLOSEACTIONS[] ptca) {
            try {
                // Reads ptca.Length, so a null array throws NullReferenceException, which is
                // reported and rethrown.
                Tracer.TraceRanges.Trace(TraceLevel.Library, "ptca=" + ptca.Length);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// Like DoDragDrop, it reports no drop effect before returning the non-implemented result.
        /// </summary>
        int IVsSimpleObjectList2.QueryDragDrop(uint index, IDataObject pDataObject, uint grfKeyState, ref uint pdwEffect) {
            try {
                pdwEffect = 0;

                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index + " pDataObject=" + pDataObject + " grfKeyState=" + grfKeyState);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// No help is shown for any entry.
        /// </summary>
        int IVsSimpleObjectList2.ShowHelp(uint index) {
            try {
                Tracer.TraceRanges.Trace(TraceLevel.Library, "index=" + index);

                return VsUtilities.ReturnNonImplemented(TraceLevel.Library);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        int IVsSimpleObjectList2.UpdateCounter(out uint pCurUpdate) {
            try {
                // Every list level shares the library's counter, so a change recorded there marks
                // the whole tree as changed. The cast throws InvalidCastException if the library
                // does not implement IVsSimpleLibrary2, and that exception is reported and
                // rethrown.
                return ((IVsSimpleLibrary2)_library).UpdateCounter(out pCurUpdate);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        #endregion
    }
}
