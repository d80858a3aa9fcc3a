/*
 * Keeps a docking document's undocked width, height and location as fractions of the MDI documents
 * area, so they scale when that area resizes, and keeps separate absolute values for full-view
 * mode. Getters resolve a value from the live field, then the loaded DocSettings, then the pending
 * size or location, and for sizes finally the panel's own size. Setters store the field at once,
 * but they write it to DocumentSettings and push it to the parent tab sheet and its child pages
 * only after FirstLayoutDone is true. SetDefaultLocationAndSize seeds missing values once the MDI
 * parent has done its first layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Design;
using TallaTor;
namespace TallaTor
{
	[ToolboxItem(true)]
	[ToolboxBrowsable(true)]
	public partial class FlexDocument : Panel
	{
		/// <summary>
		/// Outside full view the width is the stored ratio times the current documents-area width;
		/// for example, a ratio of 0.25 in a 1200-wide area gives 300. With no ratio yet, it falls
		/// back to the loaded settings' ratio, then to PendingSize.Width, then to the panel's
		/// Width.
		/// </summary>
		internal virtual double UndockedWidth
		{
			get
			{
				if (TallaTorDockingManager.Settings.FullView)
				{
					return UndockedWidth_FullView;
				}
				Size mDIDocumentsAreaSize = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
				if (double.IsNaN(m_dUndockedWidthRatio))
				{
					if (DocumentSettings != null && DocumentSettings.Loaded)
					{
						double uDWidthRatio = DocumentSettings.UDWidthRatio;
						if (!double.IsNaN(uDWidthRatio))
						{
							return uDWidthRatio * mDIDocumentsAreaSize.Width;
						}
					}
					if (double.IsNaN(m_szPendingSize.Width))
					{
						return base.Width;
					}
					return m_szPendingSize.Width;
				}
				return m_dUndockedWidthRatio * mDIDocumentsAreaSize.Width;
			}
			set
			{
				// NaN is ignored, and so is any call while the document is not in the Normal
				// window state, so a maximized or minimized size never overwrites the undocked
				// one.
				if (double.IsNaN(value) || DocumentState != WindowState.Normal)
				{
					return;
				}
				// In full view, or while no full-view width exists yet, the value also becomes the
				// full-view width. If a ratio already exists, the setter ends here and the ratio
				// is left unchanged.
				if (TallaTorDockingManager.Settings.FullView || double.IsNaN(m_dUndockedWidth_FullView))
				{
					UndockedWidth_FullView = value;
					if (!double.IsNaN(m_dUndockedWidthRatio))
					{
						return;
					}
				}
				Size mDIDocumentsAreaSize = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
				// Clamps to the configured minimum width before dividing by the area width. For
				// example, a value of 100 with a minimum of 150 in a 1200-wide area stores 150 /
				// 1200 = 0.125.
				double dRatio = Math.Max(value, (double)SystemManager.FlexParameters.MinimumDocumentWidth) / mDIDocumentsAreaSize.Width;
				// An unchanged ratio returns early. This also ends the mutual recursion below:
				// once the tab sheet pushes the value back to this document, the ratio already
				// matches.
				if (dRatio == m_dUndockedWidthRatio)
				{
					return;
				}
				m_dUndockedWidthRatio = dRatio;
				// Before the first layout the ratio is kept only in the field, so early sizing
				// passes do not overwrite persisted settings.
				if (DocumentSettings != null && FirstLayoutDone)
				{
					DocumentSettings.UDWidthRatio = m_dUndockedWidthRatio;
				}
				if (!FirstLayoutDone)
				{
					return;
				}
				DocTSSettings docTSSettings = null;
				// A ParentTabSheetID of -1 means the document has no parent tab sheet. In that
				// case the MDI settings are asked for the tab-sheet settings tied to this
				// document's own ID.
				if (ParentTabSheetID != -1)
				{
					DocSettings settings = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref settings))
					{
						docTSSettings = (DocTSSettings)settings;
					}
				}
				else
				{
					docTSSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
				}
				if (docTSSettings == null)
				{
					return;
				}
				// The live tab-sheet document receives the raw value, not the ratio, so its own
				// setter runs the same clamp and propagation. Its calls back into this document
				// stop at the equal-ratio check.
				FlexDocument documentFromAllPlacesByID = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, docTSSettings.ID);
				if (documentFromAllPlacesByID != null)
				{
					documentFromAllPlacesByID.UndockedWidth = value;
				}
				docTSSettings.UDWidthRatio = m_dUndockedWidthRatio;
				// Each child page ID gets the value on its live document if one exists. Its
				// settings get the ratio even when no live document is found, so the stored layout
				// stays in step.
				long[] cIDs = docTSSettings.CIDs;
				for (int i = 0; i < cIDs.Length; i++)
				{
					long nDocID = cIDs[i];
					FlexDocument documentFromAllPlacesByID2 = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nDocID);
					if (documentFromAllPlacesByID2 != null)
					{
						documentFromAllPlacesByID2.UndockedWidth = value;
					}
					DocSettings settings2 = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nDocID, ref settings2))
					{
						settings2.UDWidthRatio = m_dUndockedWidthRatio;
					}
				}
			}
		}

		/// <summary>
		/// Height counterpart of UndockedWidth: ratio times the documents-area height, with the
		/// same fallback chain and the same propagation to the tab sheet and its pages. The setter
		/// clamps to MinimumDocumentHeight instead of the minimum width.
		/// </summary>
		internal virtual double UndockedHeight
		{
			get
			{
				if (TallaTorDockingManager.Settings.FullView)
				{
					return UndockedHeight_FullView;
				}
				Size mDIDocumentsAreaSize = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
				if (double.IsNaN(m_dUndockedHeightRatio))
				{
					if (DocumentSettings != null && DocumentSettings.Loaded)
					{
						double uDHeightRatio = DocumentSettings.UDHeightRatio;
						if (!double.IsNaN(uDHeightRatio))
						{
							return uDHeightRatio * mDIDocumentsAreaSize.Height;
						}
					}
					if (double.IsNaN(m_szPendingSize.Height))
					{
						return base.Height;
					}
					return m_szPendingSize.Height;
				}
				return m_dUndockedHeightRatio * mDIDocumentsAreaSize.Height;
			}
			set
			{
				if (double.IsNaN(value) || DocumentState != WindowState.Normal)
				{
					return;
				}
				// As for width: full view, or a missing full-view height, routes the value to
				// UndockedHeight_FullView. The setter stops there if a height ratio already
				// exists.
				if (TallaTorDockingManager.Settings.FullView || double.IsNaN(m_dUndockedHeight_FullView))
				{
					UndockedHeight_FullView = value;
					if (!double.IsNaN(m_dUndockedHeightRatio))
					{
						return;
					}
				}
				Size mDIDocumentsAreaSize = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
				// For example, a value of 300 in a 600-high area, above the minimum, stores a
				// ratio of 0.5.
				double dRatio = Math.Max(value, (double)SystemManager.FlexParameters.MinimumDocumentHeight) / mDIDocumentsAreaSize.Height;
				if (dRatio == m_dUndockedHeightRatio)
				{
					return;
				}
				m_dUndockedHeightRatio = dRatio;
				if (DocumentSettings != null && FirstLayoutDone)
				{
					DocumentSettings.UDHeightRatio = m_dUndockedHeightRatio;
				}
				if (!FirstLayoutDone)
				{
					return;
				}
				DocTSSettings docTSSettings = null;
				if (ParentTabSheetID != -1)
				{
					DocSettings settings = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref settings))
					{
						docTSSettings = (DocTSSettings)settings;
					}
				}
				else
				{
					docTSSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
				}
				if (docTSSettings == null)
				{
					return;
				}
				FlexDocument documentFromAllPlacesByID = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, docTSSettings.ID);
				if (documentFromAllPlacesByID != null)
				{
					documentFromAllPlacesByID.UndockedHeight = value;
				}
				docTSSettings.UDHeightRatio = m_dUndockedHeightRatio;
				long[] cIDs = docTSSettings.CIDs;
				for (int i = 0; i < cIDs.Length; i++)
				{
					long nDocID = cIDs[i];
					FlexDocument documentFromAllPlacesByID2 = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nDocID);
					if (documentFromAllPlacesByID2 != null)
					{
						documentFromAllPlacesByID2.UndockedHeight = value;
					}
					DocSettings settings2 = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nDocID, ref settings2))
					{
						settings2.UDHeightRatio = m_dUndockedHeightRatio;
					}
				}
			}
		}

		/// <summary>
		/// Absolute width used in full view; it is not scaled by the area size. With no stored
		/// value it falls back to the settings' UDWidth_FullView, then PendingSize.Width, then the
		/// panel's Width.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected virtual double UndockedWidth_FullView
		{
			get
			{
				if (double.IsNaN(m_dUndockedWidth_FullView))
				{
					if (DocumentSettings != null && DocumentSettings.Loaded)
					{
						double uDWidth_FullView = DocumentSettings.UDWidth_FullView;
						if (!double.IsNaN(uDWidth_FullView))
						{
							return uDWidth_FullView;
						}
					}
					if (double.IsNaN(m_szPendingSize.Width))
					{
						return base.Width;
					}
					return m_szPendingSize.Width;
				}
				return m_dUndockedWidth_FullView;
			}
			set
			{
				// Besides NaN and non-Normal states, an unchanged value returns early, which ends
				// recursion between the tab sheet and its pages.
				if (double.IsNaN(value) || DocumentState != WindowState.Normal || value == m_dUndockedWidth_FullView)
				{
					return;
				}
				m_dUndockedWidth_FullView = value;
				if (DocumentSettings != null && FirstLayoutDone)
				{
					DocumentSettings.UDWidth_FullView = m_dUndockedWidth_FullView;
				}
				if (!FirstLayoutDone)
				{
					return;
				}
				DocTSSettings docTSSettings = null;
				if (ParentTabSheetID != -1)
				{
					DocSettings settings = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref settings))
					{
						docTSSettings = (DocTSSettings)settings;
					}
				}
				else
				{
					docTSSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
				}
				if (docTSSettings == null)
				{
					return;
				}
				FlexDocument documentFromAllPlacesByID = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, docTSSettings.ID);
				if (documentFromAllPlacesByID != null)
				{
					// Propagation goes through the other documents' UndockedWidth setter. That
					// setter writes their full-view width only while full view is on or they have
					// none yet, and it may also set their ratio.
					documentFromAllPlacesByID.UndockedWidth = m_dUndockedWidth_FullView;
				}
				docTSSettings.UDWidth_FullView = m_dUndockedWidth_FullView;
				long[] cIDs = docTSSettings.CIDs;
				for (int i = 0; i < cIDs.Length; i++)
				{
					long nDocID = cIDs[i];
					FlexDocument documentFromAllPlacesByID2 = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nDocID);
					if (documentFromAllPlacesByID2 != null)
					{
						documentFromAllPlacesByID2.UndockedWidth = m_dUndockedWidth_FullView;
					}
					DocSettings settings2 = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nDocID, ref settings2))
					{
						settings2.UDWidth_FullView = m_dUndockedWidth_FullView;
					}
				}
			}
		}

		/// <summary>
		/// Absolute full-view height, resolved and propagated the same way as
		/// UndockedWidth_FullView.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		protected virtual double UndockedHeight_FullView
		{
			get
			{
				if (double.IsNaN(m_dUndockedHeight_FullView))
				{
					if (DocumentSettings != null && DocumentSettings.Loaded)
					{
						double uDHeight_FullView = DocumentSettings.UDHeight_FullView;
						if (!double.IsNaN(uDHeight_FullView))
						{
							return uDHeight_FullView;
						}
					}
					if (double.IsNaN(m_szPendingSize.Height))
					{
						return base.Height;
					}
					return m_szPendingSize.Height;
				}
				return m_dUndockedHeight_FullView;
			}
			set
			{
				if (double.IsNaN(value) || DocumentState != WindowState.Normal || value == m_dUndockedHeight_FullView)
				{
					return;
				}
				m_dUndockedHeight_FullView = value;
				if (DocumentSettings != null && FirstLayoutDone)
				{
					DocumentSettings.UDHeight_FullView = m_dUndockedHeight_FullView;
				}
				if (!FirstLayoutDone)
				{
					return;
				}
				DocTSSettings docTSSettings = null;
				if (ParentTabSheetID != -1)
				{
					DocSettings settings = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref settings))
					{
						docTSSettings = (DocTSSettings)settings;
					}
				}
				else
				{
					docTSSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
				}
				if (docTSSettings == null)
				{
					return;
				}
				FlexDocument documentFromAllPlacesByID = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, docTSSettings.ID);
				if (documentFromAllPlacesByID != null)
				{
					// As with width, other documents are updated through UndockedHeight, not
					// through this property.
					documentFromAllPlacesByID.UndockedHeight = m_dUndockedHeight_FullView;
				}
				docTSSettings.UDHeight_FullView = m_dUndockedHeight_FullView;
				long[] cIDs = docTSSettings.CIDs;
				for (int i = 0; i < cIDs.Length; i++)
				{
					long nDocID = cIDs[i];
					FlexDocument documentFromAllPlacesByID2 = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nDocID);
					if (documentFromAllPlacesByID2 != null)
					{
						documentFromAllPlacesByID2.UndockedHeight = m_dUndockedHeight_FullView;
					}
					DocSettings settings2 = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nDocID, ref settings2))
					{
						settings2.UDHeight_FullView = m_dUndockedHeight_FullView;
					}
				}
			}
		}

		/// <summary>
		/// These four accessors return the document's own list instances, so callers that add or
		/// remove splitters change the document's state directly.
		/// </summary>
		internal List<FlexSplitter> LeftDividers => m_lsLeftDividers;

		internal List<FlexSplitter> RightDividers => m_lsRightDividers;

		internal List<FlexSplitter> TopDividers => m_lsTopDividers;

		internal List<FlexSplitter> BottomDividers => m_lsBottomDividers;

		/// <summary>
		/// Outside full view the location is the stored ratio point scaled by the area size; for
		/// example, a ratio of (0.25, 0.5) in a 1200x600 area gives (300, 300). With no ratio it
		/// uses the settings' UDLocRatio scaled the same way, and otherwise returns PendingLocation
		/// as is.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		internal virtual Point DocumentLocation_UnDockedAtMDIDocumentAreaCoord
		{
			get
			{
				if (TallaTorDockingManager.Settings.FullView)
				{
					return DocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView;
				}
				Point result = default(Point);
				Size mDIDocumentsAreaSize = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
				if (MathUtil.MyUtil.IsPointInvalid(m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio))
				{
					if (DocumentSettings != null && DocumentSettings.Loaded)
					{
						result = DocumentSettings.UDLocRatio;
						if (!MathUtil.MyUtil.IsPointInvalid(result))
						{
							return new Point(result.X * mDIDocumentsAreaSize.Width, result.Y * mDIDocumentsAreaSize.Height);
						}
					}
					return PendingLocation;
				}
				return new Point(m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio.X * mDIDocumentsAreaSize.Width, m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio.Y * mDIDocumentsAreaSize.Height);
			}
			set
			{
				// In full view, or while no ratio exists, the value goes to the full-view
				// location. The setter stops there if a ratio already exists, so a first
				// assignment can set both.
				if (TallaTorDockingManager.Settings.FullView || MathUtil.MyUtil.IsPointInvalid(m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio))
				{
					DocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView = value;
					if (!MathUtil.MyUtil.IsPointInvalid(m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio))
					{
						return;
					}
				}
				// The invalid-point check comes after the full-view branch, which applies its own
				// check.
				if (MathUtil.MyUtil.IsPointInvalid(value))
				{
					return;
				}
				Size mDIDocumentsAreaSize = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
				// Converts to area fractions; for example, (300, 150) in a 1200x600 area becomes
				// (0.25, 0.25). Ratios are compared with IsPrecisionPointEqual rather than exact
				// equality, so tiny floating-point differences do not start a settings write and
				// propagation pass.
				Point pt = new Point(value.X / mDIDocumentsAreaSize.Width, value.Y / mDIDocumentsAreaSize.Height);
				if (TallaTorUtil.IsPrecisionPointEqual(pt, m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio))
				{
					return;
				}
				m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio = pt;
				if (DocumentSettings != null && FirstLayoutDone)
				{
					DocumentSettings.UDLocRatio = m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio;
				}
				if (!FirstLayoutDone)
				{
					return;
				}
				DocTSSettings docTSSettings = null;
				if (ParentTabSheetID != -1)
				{
					DocSettings settings = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref settings))
					{
						docTSSettings = (DocTSSettings)settings;
					}
				}
				else
				{
					docTSSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
				}
				if (docTSSettings == null)
				{
					return;
				}
				// Same propagation as the size setters: the tab sheet and each child page get the
				// absolute point, and their settings get the ratio.
				FlexDocument documentFromAllPlacesByID = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, docTSSettings.ID);
				if (documentFromAllPlacesByID != null)
				{
					documentFromAllPlacesByID.DocumentLocation_UnDockedAtMDIDocumentAreaCoord = value;
				}
				docTSSettings.UDLocRatio = m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio;
				long[] cIDs = docTSSettings.CIDs;
				for (int i = 0; i < cIDs.Length; i++)
				{
					long nDocID = cIDs[i];
					FlexDocument documentFromAllPlacesByID2 = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nDocID);
					if (documentFromAllPlacesByID2 != null)
					{
						documentFromAllPlacesByID2.DocumentLocation_UnDockedAtMDIDocumentAreaCoord = value;
					}
					DocSettings settings2 = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nDocID, ref settings2))
					{
						settings2.UDLocRatio = m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio;
					}
				}
			}
		}

		/// <summary>
		/// Absolute full-view location in documents-area coordinates. With no stored value it reads
		/// the settings' UDLoc_FullView and then PendingLocation.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		internal virtual Point DocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView
		{
			get
			{
				Size mDIDocumentsAreaSize = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
				if (MathUtil.MyUtil.IsPointInvalid(m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView))
				{
					if (DocumentSettings != null && DocumentSettings.Loaded)
					{
						Point uDLoc_FullView = DocumentSettings.UDLoc_FullView;
						if (!MathUtil.MyUtil.IsPointInvalid(uDLoc_FullView))
						{
							return uDLoc_FullView;
						}
					}
					return PendingLocation;
				}
				return m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView;
			}
			set
			{
				// Uses IsPointEqual on absolute points; an equal point ends the setter, which also
				// stops recursion when the tab sheet pushes the value back.
				if (MathUtil.MyUtil.IsPointInvalid(value) || TallaTorUtil.IsPointEqual(value, m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView))
				{
					return;
				}
				m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView = value;
				if (DocumentSettings != null && FirstLayoutDone)
				{
					DocumentSettings.UDLoc_FullView = m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView;
				}
				if (!FirstLayoutDone)
				{
					return;
				}
				DocTSSettings docTSSettings = null;
				if (ParentTabSheetID != -1)
				{
					DocSettings settings = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref settings))
					{
						docTSSettings = (DocTSSettings)settings;
					}
				}
				else
				{
					docTSSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
				}
				if (docTSSettings == null)
				{
					return;
				}
				FlexDocument documentFromAllPlacesByID = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, docTSSettings.ID);
				if (documentFromAllPlacesByID != null)
				{
					// Unlike the size full-view setters, propagation here goes directly to the
					// other documents' full-view location property.
					documentFromAllPlacesByID.DocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView = value;
				}
				docTSSettings.UDLoc_FullView = m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView;
				long[] cIDs = docTSSettings.CIDs;
				for (int i = 0; i < cIDs.Length; i++)
				{
					long nDocID = cIDs[i];
					FlexDocument documentFromAllPlacesByID2 = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nDocID);
					if (documentFromAllPlacesByID2 != null)
					{
						documentFromAllPlacesByID2.DocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView = value;
					}
					DocSettings settings2 = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nDocID, ref settings2))
					{
						settings2.UDLoc_FullView = m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView;
					}
				}
			}
		}

		internal bool DoneFirstDocumentMove
		{
			get
			{
				return m_bDoneFirstDocumentMove;
			}
			set
			{
				m_bDoneFirstDocumentMove = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Hidden
		{
			get
			{
				return m_bHidden;
			}
			set
			{
				m_bHidden = value;
			}
		}

		[Browsable(false)]
		internal bool FirstLayoutDone
		{
			// Only a real change has effects. Turning the flag on refreshes the historical page
			// IDs; turning it off resets FirstLayoutDoneEvent so waiters block until the event is
			// signalled again. The other setters in this file also key their persistence and
			// propagation on this flag.
			get
			{
				return m_bFirstLayoutDone;
			}
			set
			{
				if (m_bFirstLayoutDone != value)
				{
					m_bFirstLayoutDone = value;
					if (m_bFirstLayoutDone)
					{
						UpdateHistoricalPagesID();
					}
					if (!m_bFirstLayoutDone)
					{
						FirstLayoutDoneEvent.Reset();
					}
				}
			}
		}

		/// <summary>
		/// Does nothing until the MDI parent has finished its first layout. Each docked or undocked
		/// size with no ratio is seeded from PendingSize only when the docked state matches the
		/// property (for example, PendingSize feeds DockedWidth only when docked); otherwise it
		/// uses 250 wide by 350 high.
		/// </summary>
		protected virtual void SetDefaultLocationAndSize()
		{
			if (!TallaTorDockingManager.MDIParent.FirstLayoutDone)
			{
				return;
			}
			// Screen dimensions are truncated to int, so the halves and eighths below are integer
			// divisions; for example, a 1920x1080 screen gives 960 and 540.
			int nScreenWidth = (int)SystemInformation.PrimaryScreenWidth;
			int nScreenHeight = (int)SystemInformation.PrimaryScreenHeight;
			bool bDocked = IsDocked();
			if (double.IsNaN(m_dInitialDockedWidthRatio))
			{
				if (bDocked && !double.IsNaN(PendingSize.Width))
				{
					InitialDockedWidth = PendingSize.Width;
				}
				else
				{
					InitialDockedWidth = 250.0;
				}
			}
			if (double.IsNaN(m_dInitialDockedHeightRatio))
			{
				if (bDocked && !double.IsNaN(PendingSize.Height))
				{
					InitialDockedHeight = PendingSize.Height;
				}
				else
				{
					InitialDockedHeight = 350.0;
				}
			}
			if (double.IsNaN(m_dDockedWidthRatio))
			{
				if (bDocked && !double.IsNaN(PendingSize.Width))
				{
					DockedWidth = PendingSize.Width;
				}
				else
				{
					DockedWidth = 250.0;
				}
			}
			if (double.IsNaN(m_dDockedHeightRatio))
			{
				if (bDocked && !double.IsNaN(PendingSize.Height))
				{
					DockedHeight = PendingSize.Height;
				}
				else
				{
					DockedHeight = 350.0;
				}
			}
			// These calls pass through the UndockedWidth and UndockedHeight setters, so the 250
			// and 350 defaults are still clamped to the configured minimums.
			if (double.IsNaN(m_dUndockedWidthRatio))
			{
				if (!bDocked && !double.IsNaN(PendingSize.Width))
				{
					UndockedWidth = PendingSize.Width;
				}
				else
				{
					UndockedWidth = 250.0;
				}
			}
			if (double.IsNaN(m_dUndockedHeightRatio))
			{
				if (!bDocked && !double.IsNaN(PendingSize.Height))
				{
					UndockedHeight = PendingSize.Height;
				}
				else
				{
					UndockedHeight = 350.0;
				}
			}
			// A default location is chosen only when neither a pending location nor a resolvable
			// undocked location exists.
			if (!MathUtil.MyUtil.IsPointInvalid(PendingLocation) || !MathUtil.MyUtil.IsPointInvalid(DocumentLocation_UnDockedAtMDIDocumentAreaCoord))
			{
				return;
			}
			// Default placement by dock side: LEFT goes to the origin, RIGHT and TOP to half the
			// screen width at the top, BOTTOM and CENTER to the screen's centre point.
			switch (FlexDock)
			{
			case FLEX_DOCKING_ALIGN.LEFT:
				DocumentLocation_UnDockedAtMDIDocumentAreaCoord = new Point(0.0, 0.0);
				break;
			case FLEX_DOCKING_ALIGN.RIGHT:
				DocumentLocation_UnDockedAtMDIDocumentAreaCoord = new Point(nScreenWidth / 2, 0.0);
				break;
			case FLEX_DOCKING_ALIGN.TOP:
				DocumentLocation_UnDockedAtMDIDocumentAreaCoord = new Point(nScreenWidth / 2, 0.0);
				break;
			case FLEX_DOCKING_ALIGN.BOTTOM:
				DocumentLocation_UnDockedAtMDIDocumentAreaCoord = new Point(nScreenWidth / 2, nScreenHeight / 2);
				break;
			case FLEX_DOCKING_ALIGN.CENTER:
				DocumentLocation_UnDockedAtMDIDocumentAreaCoord = new Point(nScreenWidth / 2, nScreenHeight / 2);
				break;
			default:
				// Any other alignment places the document at an eighth of the screen size, for
				// example (240, 135) on 1920x1080. It also moves Location there, which none of the
				// named cases do.
				if (MathUtil.MyUtil.IsPointInvalid(PendingLocation))
				{
					DocumentLocation_UnDockedAtMDIDocumentAreaCoord = new Point(nScreenWidth / 8, nScreenHeight / 8);
					Location = DocumentLocation_UnDockedAtMDIDocumentAreaCoord;
				}
				else
				{
					DocumentLocation_UnDockedAtMDIDocumentAreaCoord = PendingLocation;
					Location = PendingLocation;
				}
				break;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal int XOffset
		{
			get
			{
				return m_nXOffset;
			}
			set
			{
				m_nXOffset = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		internal int YOffset
		{
			get
			{
				return m_nYOffset;
			}
			set
			{
				m_nYOffset = value;
			}
		}

		/// <summary>
		/// -1 stands for "no parent tab sheet"; the other setters check this value to choose how
		/// they find tab-sheet settings.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		internal long ParentTabSheetID
		{
			get
			{
				return m_nParentTabSheetID;
			}
			set
			{
				// An unchanged ID returns early, which also stops the recursive call made on the
				// tab-sheet document below.
				if (m_nParentTabSheetID == value)
				{
					return;
				}
				m_nParentTabSheetID = value;
				if (DocumentSettings != null && FirstLayoutDone)
				{
					DocumentSettings.PID = value;
				}
				if (!FirstLayoutDone)
				{
					return;
				}
				DocTSSettings docTSSettings = null;
				if (ParentTabSheetID != -1)
				{
					// Joining a tab sheet removes this document's ID from that sheet's historical
					// page list before the sheet's settings are looked up.
					TallaTorDockingManager.RemoveHistoricalDocSheetPageID(ParentTabSheetID, ID);
					DocSettings settings = null;
					if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref settings))
					{
						docTSSettings = (DocTSSettings)settings;
					}
				}
				else
				{
					docTSSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
				}
				if (docTSSettings != null)
				{
					// The tab-sheet document found is given the same ParentTabSheetID, and the
					// tab-sheet settings' PID is then set from this document's new value.
					FlexDocument documentFromAllPlacesByID = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, docTSSettings.ID);
					if (documentFromAllPlacesByID != null)
					{
						documentFromAllPlacesByID.ParentTabSheetID = value;
					}
					docTSSettings.PID = ParentTabSheetID;
				}
			}
		}

		internal DocSettings DocumentSettings
		{
			get
			{
				return m_DocumentSettings;
			}
			set
			{
				// Assigning settings stamps this document's ID into them, so a null value would
				// throw here; the object is kept by reference, not copied.
				m_DocumentSettings = value;
				m_DocumentSettings.ID = ID;
			}
		}

		internal bool Temporary
		{
			get
			{
				return m_bTemporary;
			}
			set
			{
				m_bTemporary = value;
			}
		}

		/// <summary>
		/// Returns false when no settings are attached, in which case settings is set to null.
		/// </summary>
		internal virtual bool GetSettings(ref DocSettings settings)
		{
			settings = DocumentSettings;
			return DocumentSettings != null;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal bool SettingsLoaded
		{
			get
			{
				return m_bSettingsLoaded;
			}
			set
			{
				m_bSettingsLoaded = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal DocumentTab Tab => m_Tab;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal MinimizedDocumentBar MinimizedBar => m_MinimizedBar;

		/// <summary>
		/// Invalid points are ignored, so the previous pending location stays in place rather than
		/// being cleared.
		/// </summary>
		internal Point PendingLocation
		{
			get
			{
				return m_ptPendingLocation;
			}
			set
			{
				if (!MathUtil.MyUtil.IsPointInvalid(value))
				{
					m_ptPendingLocation = value;
				}
			}
		}

		/// <summary>
		/// Invalid sizes are ignored the same way. A NaN dimension in the stored size makes the
		/// size getters above fall back to the panel's Width or Height.
		/// </summary>
		internal Size PendingSize
		{
			get
			{
				return m_szPendingSize;
			}
			set
			{
				if (!MathUtil.MyUtil.IsSizeInvalid(value))
				{
					m_szPendingSize = value;
				}
			}
		}

		/// <summary>
		/// A tab page with no content of its own uses its tab sheet's content, but only when it is
		/// the sheet's selected tab. The element is returned only if it has a positive measured
		/// desired size; an unmeasured or empty element has a zero DesiredSize, and then the panel
		/// itself is returned.
		/// </summary>
		internal virtual UIElement GetContent()
		{
			UIElement uIElement = Content;
			if (uIElement == null && DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
			{
				FlexDocumentTabSheet flexDocumentTabSheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(ParentTabSheetID);
				if (flexDocumentTabSheet != null && flexDocumentTabSheet.SelectedTab == this)
				{
					uIElement = flexDocumentTabSheet.Content;
				}
			}
			if (uIElement != null)
			{
				Size desiredSize = uIElement.DesiredSize;
				if (desiredSize.Width > 0.0 && uIElement.DesiredSize.Height > 0.0)
				{
					return uIElement;
				}
			}
			return this;
		}

		[Browsable(false)]
		private FlexToolTip ToolTipControl
		{
			get
			{
				return m_ToolTip;
			}
			set
			{
				if (value != null && value == null)
				{
					return;
				}
				m_ToolTip = value;
			}
		}

		internal FlexToolTip GetToolTip()
		{
			return ToolTipControl;
		}

		/// <summary>
		/// Returns null when the caption panel has no button for the given ID.
		/// </summary>
		internal virtual string GetButtonToolTipText(CAPTION_BUTTONS_ID nCaptionButtonID)
		{
			MDICaptionButton captionButton = m_CaptionPanel.GetCaptionButton(nCaptionButtonID);
			if (captionButton != null)
			{
				return captionButton.GetToolTipText();
			}
			return null;
		}

		internal ManualResetEvent Event => m_Event;

		internal ManualResetEvent FirstLayoutDoneEvent => m_FirstLayoutDoneEvent;

		internal ManualResetEvent AddInsertPageEvent => m_AddInsertPageEvent;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool NoAnimate
		{
			get
			{
				// Animation is suppressed during setup, suspended layout, full relayout,
				// first-layout init, MDI closing and workspace import, whatever the stored flag
				// says.
				if (!TallaTorDockingManager.MDIParent.SourceInitialized || TallaTorDockingManager.SuspendDocumentLayout > 0 || TallaTorDockingManager.MDIParent.DuringRelayOutAll || TallaTorDockingManager.MDIParent.DuringDoFirstLayoutInit || TallaTorDockingManager.MDIParent.MDIClosing || TallaTorDockingManager.MDIParent.DuringImportWorkspace)
				{
					return true;
				}
				// In full view with the surface slider shown, animation is off unless a screen
				// switch is in progress.
				if (TallaTorDockingManager.Settings.FullView && TallaTorDockingManager.ShowSurfaceSlider && !TallaTorDockingManager.DuringSwitchScreen)
				{
					return true;
				}
				// A tab page whose tab sheet cannot be found, or has not done its first layout,
				// never animates.
				if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
				{
					FlexDocumentTabSheet flexDocumentTabSheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(ParentTabSheetID);
					if (flexDocumentTabSheet == null || !flexDocumentTabSheet.FirstLayoutDone)
					{
						return true;
					}
				}
				return m_bNoAnimate;
			}
			set
			{
				m_bNoAnimate = value;
			}
		}
	}
}
