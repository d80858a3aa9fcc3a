/*
 * Holds the shared static state of the docking manager: lists of context menus, documents, menus,
 * panels, ribbon menus and toolbars, often split into visible, hidden, hibernant and discarded
 * sets, plus edge and hit references and flags for moving, resizing, animation and screen
 * switching. Reinitialize empties the document, panel, toolbar and menu state only for the layout
 * kinds that ResourcesManager marks for import, then clears the move and resize state. Keyboard
 * handlers pass each key first to an active drop-down, combo box or list box, then to focused list
 * items, docking-site Tab rotation, Escape move aborts and a forced-active toolbar. Shader panels
 * are registered once and have their effects stripped by ResetAllShaderPanels and put back by
 * RestoreAllShaderPanels, which only sets m_bSuspendRestoreAllShaderPanels while an animation or
 * screen switch is in progress.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Timers;

namespace TallaTor {
	public static partial class TallaTorDockingManager {
		#region ContextMenus management
		/// <summary>
		/// Context menus in use and hibernant ones are held in separate lists; Reinitialize clears
		/// neither of them.
		/// </summary>
		static List<ContextMenuDropDown> m_lsContextMenus = new List<ContextMenuDropDown>();
		static List<ContextMenuDropDown> m_lsHibernantContextMenus = new List<ContextMenuDropDown>();
		#endregion
		#region Documents management
		static int m_nDocumentLayoutCount = 0;
		static FlexCollection<FlexDocument> m_lsDocuments = new FlexCollection<FlexDocument>();
		static List<FlexDocument> m_lsNormalDockedDocuments = new List<FlexDocument>();
		static List<FlexSplitter> m_lsDocumentDividers = new List<FlexSplitter>();
		static List<FlexDocument> m_lsMinimizedDocuments = new List<FlexDocument>();
		static List<long> m_lsGroup = new List<long>();
		/// <summary>
		/// Reinitialize nulls these four references and m_HitDocument only when a documents layout
		/// is imported; m_ActiveDocument is not reset there.
		/// </summary>
		static FlexDocument m_LeftDocument = null;
		static FlexDocument m_RightDocument = null;
		static FlexDocument m_TopDocument = null;
		static FlexDocument m_BottomDocument = null;
		static FlexDocument m_HitDocument = null;
		static FlexDocument m_ActiveDocument = null;
		static bool m_bDuringLayoutAllControls = false;
		static bool m_bDoingDocumentTabSheetAnimation = false;
		static VisualDocument m_VisualDocument = null;
		static DocumentTab m_HitDocTab = null;
		static int m_nSuspendDocumentLayout = 0;
		static bool m_bSuspendDocumentLayoutDuringAnimation = false;
		#endregion
		#region Menus management
		static List<FlexMenu> m_lsMenus = new List<FlexMenu>();
		static List<FlexMenu> m_lsHidenMenus = new List<FlexMenu>();
		static List<FlexMenu> m_lsHibernantMenus = new List<FlexMenu>();
		static List<FlexMenu> m_lsDiscardedMenus = new List<FlexMenu>(); // for customize panel
		static bool m_bResetMode = false; // Only be used to reset menu widget
		#endregion
		#region Panels management
		static int m_nPanelLayoutCount = 0;
		static List<FlexPanel> m_lsSystemPanels = new List<FlexPanel>();
		static List<FlexPanel> m_lsPanels = new List<FlexPanel>();
		static List<FlexPanel> m_lsNormalDockedPanels = new List<FlexPanel>(); // Only contain normal panels excluding auto hiden panels
		static List<FlexPanel> m_lsHidenPanels = new List<FlexPanel>(); // Only contain auto hiden panels
		/// <summary>
		/// Reinitialize empties these two sheet lists alongside the hidden panels when a panels
		/// layout is imported.
		/// </summary>
		static List<VirtualPanelSheet> m_lsHidenVirtualPanelSheets = new List<VirtualPanelSheet>();
		static List<FlexPanelTabSheet> m_lsHidenPanelTabSheets = new List<FlexPanelTabSheet>();
		static FlexPanel m_LeftPanel = null;
		static FlexPanel m_RightPanel = null;
		static FlexPanel m_TopPanel = null;
		static FlexPanel m_BottomPanel = null;
		static FlexPanel m_HitPanel = null;
		/// <summary>
		/// Cleared at the top of Reinitialize whatever the import flags are, and again in its
		/// panels branch.
		/// </summary>
		static FlexPanel m_SelecetdAutoHidenPanel = null;
		static FlexPanel m_NextSelectedAutoHidenPanel = null;
		static List<FlexSplitter> m_lsPanelDividers = new List<FlexSplitter>();
		static PanelTab m_HitPanelTab = null;
		static int m_nSuspendPanelLayout = 0;
		static List<FLEX_DOCKING_ALIGN> m_lsSuspendPanelLayoutSides = new List<FLEX_DOCKING_ALIGN>();
		static bool m_bSuspendPanelLayoutDuringAnimation = false;
		# endregion
		#region Docking Control
		/// <summary>
		/// Eleven docking symbol IDs; FLEX_DOCKING_SYMBOL_UNKNOWN, the initial value of
		/// m_nDockingID, is not among them.
		/// </summary>
		internal static readonly FLEX_DOCKING_SYMBOL_CONTROL_ID[] m_symBolControlIDs = {
								FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT,
								FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT,
								FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP,
								FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM,
								FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER,
								FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_INSERTED,
								FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK,
								FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT,
								FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT,
								FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP,
								FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM
		};
		#endregion
		#region Tools
		static SyronixMDIWindow m_MdiParent = null;
		static bool m_bResizingControl = false;
		static bool m_bMovingControl = false;
		static bool m_bDuringCleanupWhenImportLayout = false;
		static bool m_bDoingAnimation = false;
		static bool m_bResizingWindow = false;
		static bool m_bSuspendMainFrameLayout = false;
		static bool m_bDuringSwitchScreen = false;
		static bool m_bSuspendEndSwitchScreenUpdate = false;
		static bool m_bSuspendRestoreAllShaderPanels = false;
		static System.Timers.Timer m_DockingSiteSymbolAnimationTimer = null;
		static int m_nAlpha = 0;
		static int m_nSign = 1;
		static int m_nInsertIndex = -1;
		static FLEX_DOCKING_SYMBOL_CONTROL_ID m_nDockingID = FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_UNKNOWN;
		static FLEX_DOCKING_ALIGN m_nMovingCtrlDockingAlign = FLEX_DOCKING_ALIGN.NONE;
		static Dictionary<FLEX_DOCKING_SYMBOL_CONTROL_ID, BaseDockingSiteControl> m_lsDockingSymbolControls = new Dictionary<FLEX_DOCKING_SYMBOL_CONTROL_ID, BaseDockingSiteControl>();
		/// <summary>
		/// Its runtime type decides routing: RotateInsertIndex picks the document or panel variant,
		/// Escape in OnKeyDown aborts a move of a document, panel or toolbar, and a toolbar also
		/// receives key downs that reach the end of OnKeyDown and every key up.
		/// </summary>
		static UIElement m_ForcedActiveControl = null;
		/// <summary>
		/// When set, OnKeyDown hands keys to these in the order drop-down menu, combo box, list
		/// box; the first non-null one takes the key and nothing else in OnKeyDown runs.
		/// </summary>
		static FlexDropDownMenu m_ActiveDropDownMenu = null;
		static FlexToolBarComboBox m_ActiveComboBox = null;
		static FlexListBox m_ActiveListBox = null;
		/// <summary>
		/// While non-null, OnPreviewKeyDown returns at once, so typing in a text box never toggles
		/// hot-key labels or runs a command shortcut.
		/// </summary>
		static FlexBaseTextBox m_ActiveTextBox = null;
		static FlexToolTip m_ActiveToolTip = null;
		/// <summary>
		/// AddShaderPanel and RemoveShaderPanel keep each panel in this collection at most once.
		/// </summary>
		static FlexCollection<ShaderPanel> m_lsShaderPanels = new FlexCollection<ShaderPanel>();
		#endregion
		#region Bounding Rectangle
		static double m_dMDIClientAreaPos = 0;
		static double m_dTaskBrowserPanelPos = 0;
		#endregion
		#region Ribbon
		static List<FlexRibbonMenu> m_lsRibbonMenus = new List<FlexRibbonMenu>();
		static List<FlexRibbonMenu> m_lsHidenRibbonMenus = new List<FlexRibbonMenu>();
		static List<FlexRibbonMenu> m_lsHibernantRibbonMenus = new List<FlexRibbonMenu>();
		static List<FlexRibbonMenu> m_lsDiscardedRibbonMenus = new List<FlexRibbonMenu>(); // for customize panel
		#endregion
		#region ToolBars
		static List<FlexToolBar> m_lsToolBars = new List<FlexToolBar>();
		static List<FlexToolBar> m_lsHidenToolBars = new List<FlexToolBar>();
		static List<FlexToolBar> m_lsHibernantToolBars = new List<FlexToolBar>();
		static List<FlexToolBar> m_lsDiscardedToolBars = new List<FlexToolBar>();
		static List<FlexToolBar> m_lsToolBarsEmbeddedInPanels = new List<FlexToolBar>();
		static List<VirtualToolStrip> m_lsVirtualToolStrips = new List<VirtualToolStrip>();
		static AutoHidenBar m_SelectedAutoHidenBar = null;
		static Int64 m_nDraggedSourceToolBarID = -1;
		static Int64 m_nDroppedTargetToolBarID = -1;
		#endregion
		/// <summary>
		/// Resets state before a layout is imported: the documents, panels, toolbars and menus
		/// groups are each emptied only when their ResourcesManager import flag is true, so a
		/// panels-only import keeps all documents.
		/// </summary>
		internal static void Reinitialize () {
			m_SelecetdAutoHidenPanel = null;
			if (ResourcesManager.ImportDocumentsLayout == true) {
				DeleteAllDocumentDividers();
				m_lsDocuments.Clear();
				m_lsNormalDockedDocuments.Clear();
				m_lsMinimizedDocuments.Clear();
				m_LeftDocument = null;
				m_RightDocument = null;
				m_TopDocument = null;
				m_BottomDocument = null;
				m_HitDocument = null;
			}
			if (ResourcesManager.ImportPanelsLayout == true) {
				DeleteAllPanelDividers();
				m_lsPanels.Clear();
				m_lsNormalDockedPanels.Clear();
				m_lsHidenPanels.Clear();
				m_lsHidenPanelTabSheets.Clear();
				m_lsHidenVirtualPanelSheets.Clear();
				m_LeftPanel = null;
				m_RightPanel = null;
				m_TopPanel = null;
				m_BottomPanel = null;
				m_HitPanel = null;
				m_SelecetdAutoHidenPanel = null;
			}
			// m_lsToolBarsEmbeddedInPanels is not cleared in this branch, and the menus branch
			// below leaves m_lsDiscardedMenus untouched.
			if (ResourcesManager.ImportToolBarsLayout == true) {
				m_lsToolBars.Clear();
				m_lsHidenToolBars.Clear();
				m_lsHibernantToolBars.Clear();
				m_lsDiscardedToolBars.Clear();
				m_lsVirtualToolStrips.Clear();
			}
			if (ResourcesManager.ImportMenusLayout == true) {
				m_lsMenus.Clear();
				m_lsHidenMenus.Clear();
				m_lsHibernantMenus.Clear();
			}
			// These resets run whatever the import flags are, so no move, resize or tab-sheet
			// animation stays marked as in progress.
			m_ForcedActiveControl = null;
			m_bMovingControl = false;
			m_bResizingControl = false;
			m_bDoingDocumentTabSheetAnimation = false;
		}
		/// <summary>
		/// Has no effect when the forced-active control is null or neither a FlexDocument nor a
		/// FlexPanel.
		/// </summary>
		internal static void RotateInsertIndex () {
			if (m_ForcedActiveControl is FlexDocument) {
				RotateInsertIndexForDocument();
			} else if (m_ForcedActiveControl is FlexPanel) {
				RotateInsertIndexForPanel();
			}
		}
		internal static void OnPreviewKeyDown (KeyEventArgs e) {
			if (m_ActiveTextBox != null) {
				return;
			}
			ModifierKeys modifier = e.KeyboardDevice.Modifiers;
			// Pressing Alt alone reports Key.System with Alt as the only modifier; it toggles the
			// hot-key labels and is marked handled, so no command lookup follows.
			if (e.Key == System.Windows.Input.Key.System && modifier == ModifierKeys.Alt) {
				if (TorsaVoToolItemManager.ShowingHotKeyLabel == true) {
					TorsaVoToolItemManager.HideHotKeyLabels();
				} else {
					TorsaVoToolItemManager.ShowHotKeyLabels();
				}
				e.Handled = true;
				return;
			}
			// Any other key is turned into a composite string of key and modifiers and looked up;
			// a match is executed with a null sender, but e.Handled stays false, so the event
			// keeps routing.
			string strKey = TorsaVoCommandManager.CompositeKeyForKeyGesture(e.Key, modifier);
			TorsaVoCommand command;
			bool bRet = TorsaVoCommandManager.GetCommandByCompositeKey(strKey, out command);
			if (bRet == true) {
				TallaTorUtil.ExecuteCommand(null, command.CommandID, COMMAND_EVENT.EXECUTE, new EventArgs());
			}
		}
		/// <summary>
		/// Gives each key to one receiver: an open drop-down, combo box or list box first, then the
		/// extended bottom panel or a focused list item, and only then the Tab and Escape handling
		/// and the forced-active toolbar.
		/// </summary>
		internal static void OnKeyDown (KeyEventArgs e) {
			if (m_ActiveDropDownMenu != null) {
				m_ActiveDropDownMenu.ProcessKeyDown(e);
				return;
			}
			if (m_ActiveComboBox != null) {
				m_ActiveComboBox.ProcessKeyDown(e);
				return;
			}
			if (m_ActiveListBox != null) {
				m_ActiveListBox.ProcessKeyDown(e);
				return;
			}
			UIElement active = TallaTorUtil.GetHitElement();
			if (active != null) {
				if (active is BottomExtendedPanel) {
					// Uses equality, so only Control alone or Shift alone qualifies; with
					// Control+Shift held the key falls through to the checks below.
					if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift) {
						BottomExtendedPanel panel = active as BottomExtendedPanel;
						panel.ProcessKeyDown(e);
						return;
					}
				}
				// Looks up the focused element in the focus scope of the hit element; a focused
				// FlexListItem whose parent is a FlexListBox lets that list box take the key.
				IInputElement uiElement = FocusManager.GetFocusedElement(active);
				if (uiElement is FlexListItem) {
					FlexListItem item = uiElement as FlexListItem;
					if (item.Parent is FlexListBox) {
						FlexListBox listBox = item.Parent as FlexListBox;
						listBox.ProcessKeyDown(e);
						return;
					}
				}
			}
			// Tab rotates the insert index of the current docking site; the early returns when no
			// site is set or it is not a DockingSiteControl also skip the toolbar forwarding at
			// the end.
			if (e.Key == Key.Tab) {
				if (DockingID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_UNKNOWN) {
					return;
				}
				BaseDockingSiteControl dockingSite = GetDockingSymbolControl(DockingID);
				if (dockingSite == null || !(dockingSite is DockingSiteControl)) {
					return;
				}
				DockingSiteControl controlCenter = dockingSite as DockingSiteControl;
				controlCenter.RotateInsertIndex();
			} else if (e.Key == Key.Escape) {
				// Escape only aborts while a move is in progress; the abort goes to whichever of
				// document, panel or toolbar the forced-active control is.
				if (MovingControl == true && m_ForcedActiveControl != null) {
					if (m_ForcedActiveControl is FlexDocument) {
						FlexDocument doc = m_ForcedActiveControl as FlexDocument;
						doc.AbortMovingDocument();
					} else if (m_ForcedActiveControl is FlexPanel) {
						FlexPanel panel = m_ForcedActiveControl as FlexPanel;
						panel.AbortMovingPanel();
					} else if (m_ForcedActiveControl is FlexToolBar) {
						FlexToolBar tb = m_ForcedActiveControl as FlexToolBar;
						tb.AbortMovingToolBar();
					}
				}
			}
			// Reached after Tab or Escape handling too, so a forced-active toolbar also sees those
			// keys.
			if (m_ForcedActiveControl is FlexToolBar) {
				FlexToolBar tb = m_ForcedActiveControl as FlexToolBar;
				tb.ProcessKeyDown(e);
			}
		}
		internal static void OnKeyUp(KeyEventArgs e) {
			if (m_ForcedActiveControl is FlexToolBar) {
				FlexToolBar tb = m_ForcedActiveControl as FlexToolBar;
				tb.ProcessKeyUp(e);
			}
		}
		internal static void RecalculateAndRelayoutAll() {
			// The MDI parent recalculates its layout first, then panels and the MDI client are
			// laid out.
			m_MdiParent.RecalculateLayout();
			LayoutAllPanelsAndMDIClient();
		}
		internal static void AddShaderPanel(ShaderPanel panel) {
			// Adding a panel already present is ignored, as is removing one that is absent below.
			if (m_lsShaderPanels.Contains(panel)) {
				return;
			}
			m_lsShaderPanels.Add(panel);
		}
		internal static void RemoveShaderPanel(ShaderPanel panel) {
			if (m_lsShaderPanels.Contains(panel) == false) {
				return;
			}
			m_lsShaderPanels.Remove(panel);
		}
		/// <summary>
		/// Saves each effect in OriginalEffect and then clears it. A panel whose effect is already
		/// cleared keeps the value saved earlier, so nested animations do not lose it.
		/// </summary>
		internal static void ResetAllShaderPanels() {
			foreach(ShaderPanel item in m_lsShaderPanels ){
				if (item.Effect != null) {
					item.OriginalEffect = item.Effect;
					item.Effect = null;
				}
			}
		}
		internal static void RestoreAllShaderPanels() {
			// During an animation or screen switch no effect is restored; only
			// m_bSuspendRestoreAllShaderPanels is set and the panels keep their cleared effects.
			if ( m_bDoingAnimation == true || m_bDuringSwitchScreen == true) {
				m_bSuspendRestoreAllShaderPanels = true;
				return;
			}
			foreach (ShaderPanel item in m_lsShaderPanels) {
				// Example: after ResetAllShaderPanels a panel with effect E has Effect null and
				// OriginalEffect E; this step sets Effect back to E and clears OriginalEffect.
				if (item.Effect != item.OriginalEffect) {
					item.Effect = item.OriginalEffect;
					item.OriginalEffect = null;
				}
			}
		}
		/// <summary>
		/// Switches drop support on toolbars, context menus, menus and ribbon menus, then on the
		/// main surface slider only if the MDI parent has one.
		/// </summary>
		internal static void EnableDropAttributes (bool bEnableDrop) {
			EnableDropAttributesForToolBars(bEnableDrop);
			EnableDropAttributesForContextMenus(bEnableDrop);
			EnableDropAttributesForMenus(bEnableDrop);
			EnableDropAttributesForRibbonMenus(bEnableDrop);
			if (m_MdiParent.MainSurfaceSlider != null) {
				m_MdiParent.MainSurfaceSlider.EnableDrop(bEnableDrop);
			}
		}
	}

}
