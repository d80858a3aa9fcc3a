/*
 * A static helper set for a WPF docking and MDI framework. It builds pack URIs for bundled images
 * and renumbers the z-order of sibling elements. It climbs the visual tree through reflection to
 * find focus scopes and containers, compares points and rects with a tolerance, and converts
 * between element, screen and MDI frame coordinates. It also sorts tool item IDs into ranges,
 * scans loaded assemblies for toolbar and menu subclasses to register as hibernant instances, and
 * dispatches commands by reflection. Shared state is the color-name dictionary that Initialize
 * builds, three font converters, the DuringLoadResource flag and the PassInitialMeasure attached
 * property, and many methods read TallaTorDockingManager.MDIParent, several without a null check,
 * so it must exist before they run.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup ;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives ;
using System.Windows.Input ;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Reflection;
using System.ComponentModel;
using TallaTor.SystemManager;


namespace TallaTor
{
	public static class TallaTorUtil
	{
		/// <summary>
		/// Builds the color-name lookup used by FontColorsList, GetColorByName and GetNameByColor;
		/// repeated calls do nothing more because CreateColorAndNameDictionary returns early once
		/// the dictionary exists.
		/// </summary>
		internal static void Initialize()
		{
			CreateColorAndNameDictionary();
		}

		/// <summary>
		/// Set to true at the start of LoadResources and back to false at its end, so it reads true
		/// exactly while hibernant toolbars and menus are being constructed by that scan.
		/// </summary>
		internal static bool DuringLoadResource
		{
			get
			{
				return m_bDuringLoadResource;
			}

			set
			{
				m_bDuringLoadResource = value;
			}
		}

		/// <summary>
		/// Each icon getter returns a new absolute pack URI that addresses an image compiled as a
		/// resource into the TallaTor assembly; a fresh Uri object is created on every call, so
		/// callers may keep or discard it freely.
		/// </summary>
		internal static Uri GetBackwardIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/Back.png", UriKind.Absolute ) ;
		}

		internal static Uri GetForwardIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/forward.png", UriKind.Absolute ) ;
		}

		internal static Uri GetFitIntoScreenIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/FullScreenHL.bmp", UriKind.Absolute) ;
		}

		internal static Uri GetTaskBrowserIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/taskbrowse.ico", UriKind.Absolute) ;
		}

		internal static Uri GetDefaultIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/TorsaVo.ico", UriKind.Absolute) ;
		}

		internal static Uri GetBorderImage()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/Blossom.jpg", UriKind.Absolute) ;
		}

		internal static Uri GetHelpIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/help.ico", UriKind.Absolute) ;
		}

		internal static Uri GetCheckIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/checkboxhs.PNG", UriKind.Absolute) ;
		}

		internal static Uri GetUncheckIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/uncheckboxhs.PNG", UriKind.Absolute) ;
		}

		internal static Uri GetImportLayoutIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/ImportLayout.ico", UriKind.Absolute) ;
		}

		internal static Uri GetExportLayoutIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/ExportLayout.ico", UriKind.Absolute) ;
		}

		internal static Uri GetSaveLayoutIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/SaveLayout.ico", UriKind.Absolute) ;
		}

		internal static Uri GetWarningIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/Warn.ico", UriKind.Absolute) ;
		}

		internal static Uri GetSearchIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/Search.Ico", UriKind.Absolute) ;
		}

		internal static Uri GetPagesCountIcon()
		{
			return new Uri ( "pack://application:,,,/TallaTor;component/Resource/PagesCount.ico", UriKind.Absolute) ;
		}

        internal static Uri GetCustomizationIcon() {
            return new Uri("pack://application:,,,/TallaTor;component/Resource/custom.ico", UriKind.Absolute);
        }

        /// <summary>
        /// Brings the element on top of all siblings.
        /// </summary>
        /// <param name="elementTop"></param>
        public static void BringToFront(FrameworkElement elementTop)
		{
			// Only elements hosted directly in a Panel take part; an unparented element or one
			// whose parent is a ContentControl, Decorator or other non-panel is left untouched.
			if (elementTop.Parent == null || !(elementTop.Parent is Panel))
			{ return; }

			// The documents area itself is never moved in z-order, whatever its parent is.
			if(elementTop is MDIDocumentsArea)
			{ return ; }

			// The floating panel is raised inside its own parent first, by recursion, and only
			// then asked to reorder this child, so a nested chain of floating panels all ends up
			// on top of their siblings.
			if(elementTop.Parent is FloatingPanel)
			{
				FloatingPanel floatingPanel = elementTop.Parent as FloatingPanel;
				BringToFront(floatingPanel);
				floatingPanel.ReorderZIndex(elementTop);
				return;
			}

			// These container types keep their own z-order logic, so the element is handed to them
			// and the generic renumbering below is skipped.
			if(elementTop.Parent is SyronixMDIFrame)
			{
				SyronixMDIFrame frame = elementTop.Parent as SyronixMDIFrame;
				frame.ReorderZIndex(elementTop);
				return;
			}

            if (elementTop.Parent is MDIClientArea)
            {
                MDIClientArea panel = elementTop.Parent as MDIClientArea;
                panel.BringToFront(elementTop);
                return;
            }
            if (elementTop.Parent is MDIDocumentsArea)
            {
                MDIDocumentsArea panel = elementTop.Parent as MDIDocumentsArea;
                panel.BringToFront(elementTop);
                return;
            }
            if (elementTop.Parent is MDICaptionPanel)
            {
                MDICaptionPanel panel = elementTop.Parent as MDICaptionPanel;
                panel.BringToFront(elementTop);
                return;
            }
            if (elementTop.Parent is MDIStatusPanel)
            {
                MDIStatusPanel panel = elementTop.Parent as MDIStatusPanel;
                panel.BringToFront(elementTop);
                return;
            }

			// Generic path: the children are copied into an array, ordered with ListSorter, and
			// every child except the target is renumbered 0, 1, 2 and so on in that order, which
			// squeezes out gaps and duplicates left by earlier calls.
			Panel parentPanel = elementTop.Parent as Panel;
			int nCount = parentPanel.Children.Count;
			int nLast = 0;
			UIElement[] uiElements = new UIElement[nCount];
			parentPanel.Children.CopyTo(uiElements, 0);

			Array.Sort(uiElements, new ListSorter());

			int i = 0;
			for (i = 0; i < nCount; i++)
			{
				UIElement tmpElement = uiElements[i];
				// nLast counts only the non-target children, so after the loop it equals their
				// number; with three other children they get 0, 1 and 2 and the target gets 3,
				// strictly above all of them.
				if (tmpElement != null && tmpElement != elementTop)
				{
					SetChildZIndex(tmpElement, nLast);
					nLast++;
				}
			}

			SetChildZIndex(elementTop, nLast);
		}

		internal static PathGeometry GetPolygonGeometry(Point[] polygonPoints)
		{
			// The first point is the figure start and each later point adds one straight
			// LineSegment, so four points give a start plus three segments. The figure is not
			// marked closed, so a stroke does not draw the edge back to the start unless the last
			// point repeats the first. An empty array throws on the index below, and a single
			// point yields a figure with no segments.
			PathFigure figure = new PathFigure();
			figure.StartPoint = polygonPoints[0];

			PathSegmentCollection pathSegments = new PathSegmentCollection();
			int nLen = polygonPoints.Length;
			for (int i = 1; i < nLen; i++)
			{
				LineSegment segment = new LineSegment();
				segment.Point = polygonPoints[i];
				pathSegments.Add(segment);
			}

			figure.Segments = pathSegments;
			PathFigureCollection pathFigures = new PathFigureCollection();
			pathFigures.Add(figure);

			PathGeometry pathGeometry = new PathGeometry();
			pathGeometry.Figures = pathFigures;

			return pathGeometry;
		}

        /// <summary>
        /// Return the Mouse' current position in screen coordinates.
        /// </summary>
        /// <returns></returns>
        public static Point GetMousePosAtScreen()
        {
            // Without a main MDI window there is nothing to measure against, so the origin is
            // returned instead of a real position.
            if (TallaTorDockingManager.MDIParent == null)
            {
                return new Point(0.0, 0.0);
            }

            // The position is first taken relative to the main window and then mapped to the
            // screen; if the window has no presentation source yet, ConvertPointToScreenCoord
            // hands back the window-relative point unchanged.
            Point ptAtAppWin = Mouse.GetPosition(TallaTorDockingManager.MDIParent);
            Point ptAtScreen = ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent, ptAtAppWin);
            return ptAtScreen;
        }

        /// <summary>
        /// Return the Mouse' current position based on MDIFrame, which excludes toolbars.
        /// </summary>
        /// <returns></returns>
        public static Point GetMousePosAtMDIFrame()
        {
            if (TallaTorDockingManager.MDIParent == null)
            {
                return new Point(0.0, 0.0);
            }

            // Unlike GetMousePosAtScreen, no screen conversion is done here: the point is relative
            // to the MDIFrame element, so toolbars above it give negative Y values.
            Point ptAtMDIFrame = Mouse.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            return ptAtMDIFrame;
        }

		/// <summary>
        /// Determine whether the ID value is a user defined tool item. 
		/// </summary>
		/// <param name="nID">The unique ID value of a tool item.</param>
		/// <returns>Returns true if the ID belongs to a user defined tool item, false otherwise.</returns>
        internal static bool IsUserDefined(long nID)
        {
            bool bRet = false;
            // Both range ends are inclusive, so an ID equal to m_nUserDefinedControlStartID or
            // m_nUserDefinedControlEndID counts as user defined.
            if (nID >= FlexConstants.m_nUserDefinedControlStartID && nID <= FlexConstants.m_nUserDefinedControlEndID)
            {
                bRet = true;
            }
            return bRet;
        }

		/// <summary>
        /// Tells you whether a tool item is created by settings its TSITEM_MODE value. 
		/// </summary>
		/// <param name="nMode">A value of TSITEM_MODE.</param>
		/// <returns>Returns true if the tool item created by specifying nMode is a custom tool item, false otherwise.</returns>
        internal static bool IsCustomCreated(TSITEM_MODE nMode)
        {
            bool bRet = false;
            // Only the FLY and COMPOSITE modes count as custom created; every other TSITEM_MODE
            // value returns false.
            if (nMode == TSITEM_MODE.FLY || nMode == TSITEM_MODE.COMPOSITE)
            {
                bRet = true;
            }
            return bRet;
        }

		/// <summary>
        /// Tell you whether the button item is a custome tool item. 
		/// </summary>
		/// <param name="button">A FlexToolBarBaseButton object.</param>
		/// <returns>Returns true if the FlexToolBarBaseButton object is a custom tool item, false otherwise.</returns>
        internal static bool IsCustomDefined(FlexToolBarBaseButton button)
        {
            if (button == null)
            {
                return false;
            }

            // The ID tested is the one of the button that TorsaVoToolItemManager.GetOriginalButton
            // returns, not necessarily the ID of the button passed in.
            FlexToolBarBaseButton tmpButton = TorsaVoToolItemManager.GetOriginalButton(button);

            return IsCustomDefined(tmpButton.ID);
        }

		/// <summary>
        /// Determine whether the ID value belong to custom tool item. 
		/// </summary>
		/// <param name="nID">The unique ID value of a tool item.</param>
		/// <returns>Returns true if the ID belongs to a custom created tool item, false otherwise.</returns>
        internal static bool IsCustomDefined(long nID)
        {
            bool bRet = false;
            // Inclusive on both ends, like IsUserDefined, but checked against the custom-defined
            // range constants.
            if (nID >= FlexConstants.m_nCustomDefinedControlStartID && nID <= FlexConstants.m_nCustomDefinedControlEndID)
            {
                bRet = true;
            }
            return bRet;
        }

		/// <summary>
        /// Determine whether the ID value belongs to a system reserved tool item. 
		/// </summary>
		/// <param name="nID">A unique ID value of a tool item.</param>
		/// <returns>Returns true if the ID belongs to a system reserved tool item, false otherwise.</returns>
        internal static bool IsReserved(long nID)
        {
            bool bRet = false;
            // Inclusive on both ends against the reserved range; an ID can only be classified by
            // these three methods if it falls inside one of the configured ranges.
            if (nID >= FlexConstants.m_nReservedControlStartID && nID <= FlexConstants.m_nReservedControlEndID)
            {
                bRet = true;
            }
            return bRet;
        }

		/// <summary>
		/// Disconnects the UIElement from its parent container if the element is a child of the parent container.
		/// </summary>
		/// <param name="element">The element wanted to be removed from its parent.</param>
        public static void DisConnectFromParent(FrameworkElement element)
        {
            if (element == null || element == null)
            {
                return;
            }

            // Only a Panel parent is handled, by removing the element from Children; an element
            // held by a ContentControl, Decorator or other non-panel parent keeps its parent.
            if (element.Parent != null && element.Parent is Panel)
            {
				Panel parentPanel = element.Parent as Panel;
				parentPanel.Children.Remove(element);
            }
        }

		internal static void SetChildZIndex(UIElement child, int nZIndex)
		{
			// Reading first and returning on a match avoids writing an unchanged ZIndex, so no
			// property change or re-render is triggered when BringToFront renumbers a child to the
			// value it already has.
			int nCurZIndex = Panel.GetZIndex(child);
			if (nCurZIndex == nZIndex)
			{
				return;
			}
			Panel.SetZIndex(child, nZIndex);
		}

		/// <summary>
		/// Determine whether the element is a control that often contains document, such as text, graphics.
		/// </summary>
		/// <param name="ctrl">The UIElement object is checked.</param>
		/// <returns>True to indicate that the element is a control that often contains document, otherwise returns false.</returns>
        internal static bool IsDocumentContainer(UIElement ctrl)
		{
			// A non-Control is rejected at once; after that, only the five listed viewer and note
			// controls, or classes derived from them, return true.
			if (!(ctrl is Control))
			{
				return false;
			}
			if (ctrl is DocumentViewer)
			{
				return true;
			}
			if (ctrl is FlowDocumentReader)
			{
				return true;
			}
			if (ctrl is FlowDocumentScrollViewer)
			{
				return true;
			}
			if (ctrl is FlowDocumentPageViewer)
			{
				return true;
			}
			if (ctrl is StickyNoteControl)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Finds the parent container that keeps keyboard focus. The user should
		/// never use this method directly, this method keeps track of keyboard focus
		/// just like windows.
		/// </summary>
		/// <param name="element">A FrameworkElement object.</param>
		/// <returns>Returns the container UIElement that keeps keyboard focus.</returns>
        internal static UIElement GetParentFocusScope(FrameworkElement element)
		{
            // The walk starts at the element's visual parent, not at the element itself, and goes
            // up one visual parent per recursion. Documents, panels, the client area, documents
            // area and MDI frame are returned as soon as they are met. Reaching the root or a
            // non-FrameworkElement parent yields null.
            DependencyObject parentObject = GetVisualParent(element);

			if (parentObject == null || !(parentObject is FrameworkElement))
			{
				return null;
			}

			// For these input controls, the Container property wins only when it is set and
			// differs from the logical parent; otherwise the branch falls through and the search
			// continues above the control at the last line.
			if(parentObject is FlexBaseTextBox)
			{
				FlexBaseTextBox textBox = parentObject as FlexBaseTextBox;
				if(textBox.Container != null && textBox.Container != textBox.Parent)
				{
					return textBox.Container;
				}
			}
            else if (parentObject is FlexBaseSlider)
            {
                FlexBaseSlider slider = parentObject as FlexBaseSlider;
                if (slider.Container != null && slider.Container != slider.Parent)
                {
                    return slider.Container;
                }
            }
			else if(parentObject is ComboBoxTextBox)
			{
				ComboBoxTextBox combTextBox = parentObject as ComboBoxTextBox;
				if(combTextBox.Container != null && combTextBox.Container != combTextBox.Parent)
				{
					return combTextBox.Container;
				}
			}
			else if(parentObject is FlexDocument)
			{
				return parentObject as FlexDocument;
			}
			else if(parentObject is FlexPanel)
			{
				return parentObject as FlexPanel;
			}
			else if(parentObject is MDIClientArea)
			{
				return parentObject as MDIClientArea;
			}
			else if(parentObject is MDIDocumentsArea)
			{
				return parentObject as MDIDocumentsArea;
			}
			else if(parentObject is SyronixMDIFrame)
			{
				return parentObject as SyronixMDIFrame;
			}

			// If the parent visual is not a FrameworkElement the cast gives null, and
			// GetVisualParent(null) returns null, which ends the recursion with null.
			return GetParentFocusScope(parentObject as FrameworkElement);
		}

		/// <summary>
		/// Obtain the specified element's Flex container.
		/// </summary>
		/// <param name="element">A FrameworkElement object.</param>
		/// <returns>Returns the container of specified FrameworkElement.</returns>
        internal static UIElement GetFlexParentContainer(FrameworkElement element)
		{
            // Returns the nearest visual ancestor that is a document, panel, toolbar, menu,
            // drop-down menu or ribbon menu. It differs from GetContainer, which also stops at the
            // MDI frame but ignores the three menu kinds. Null means no such ancestor exists above
            // the element.
            DependencyObject parentObject = GetVisualParent(element);
			if (parentObject == null)
			{
				return null;
			}

			if(parentObject is FlexDocument)
			{
				return parentObject as FlexDocument;
			}
			else if(parentObject is FlexPanel)
			{
				return parentObject as FlexPanel;
			}
			else if(parentObject is FlexToolBar)
			{
				return parentObject as FlexToolBar;
			}
			else if (parentObject is FlexMenu)
			{
				return parentObject as FlexMenu;
			}
			else if (parentObject is FlexDropDownMenu)
			{
				return parentObject as FlexDropDownMenu;
			}
			else if (parentObject is FlexRibbonMenu)
			{
				return parentObject as FlexRibbonMenu;
			}

			return GetFlexParentContainer(parentObject as FrameworkElement);
		}

		/// <summary>
		/// Obtain the specified element's Flex container.
		/// </summary>
		/// <param name="element">A FrameworkElement object.</param>
		/// <returns>Returns the container of specified FrameworkElement.</returns>
		internal static UIElement GetContainer(FrameworkElement element)
		{
			// Same walk as GetFlexParentContainer, but the stopping set is document, panel,
			// toolbar and MDI frame, so an element inside a menu resolves to whatever container
			// holds that menu.
			DependencyObject parentObject = GetVisualParent(element);
			if (parentObject == null)
			{
				return null;
			}

			if (parentObject is FlexDocument)
			{
				return parentObject as FlexDocument;
			}
			else if (parentObject is FlexPanel)
			{
				return parentObject as FlexPanel;
			}
			else if (parentObject is FlexToolBar)
			{
				return parentObject as FlexToolBar;
			}
			else if (parentObject is SyronixMDIFrame)
			{
				return parentObject as SyronixMDIFrame;
			}

			return GetContainer(parentObject as FrameworkElement);
		}

		/// <summary>
		/// Obtain the internal type DependencyObject, VisualParent, of a Visual object.
		/// </summary>
		/// <param name="visual">A Visual object.</param>
		/// <returns>Returns the internal type DependencyObject of VisualParent.</returns>
        internal static DependencyObject GetVisualParent(System.Windows.Media.Visual visual)
		{
			if (visual == null)
			{
				return null;
			}

			// VisualParent is not public on Visual, so it is read by reflection with NonPublic and
			// IgnoreCase flags. The result is null when the visual is null, the property cannot be
			// found or the parent is not a DependencyObject.
			BindingFlags flags = BindingFlags.Static | BindingFlags.Instance |
						  BindingFlags.Public | BindingFlags.NonPublic |
						  BindingFlags.IgnoreCase;
            Type type = typeof(System.Windows.Media.Visual);

			PropertyInfo pi = type.GetProperty("VisualParent", flags);

			if (pi == null)
			{
				return null;
			}

			object objParent = pi.GetValue(visual, null);

            return objParent as DependencyObject;
		}

		/// <summary>
		/// Tells you whether the element's bounds is valid or not.
		/// </summary>
		/// <param name="element">A FrameworkElement object.</param>
		/// <returns>Returns true if the element's bounds is valid, false otherwise.</returns>
        internal static bool IsBoundsValid(FrameworkElement element)
		{
			// An element's bounds count as valid only if every visual ancestor up to a stopping
			// container passes the same checks. Each step needs a visual parent, usable size
			// values and, for a Panel parent, membership in its Children. Climbing to the root
			// without meeting a stopping container ends in false, because GetVisualParent then
			// returns null.
			if (element == null)
			{
				return false;
			}

            DependencyObject parentObject = GetVisualParent(element);
			if (parentObject == null)
			{
				return false;
			}

			// Auto sizing leaves Width or Height as NaN, so the actual size is consulted instead;
			// the element is rejected only when both the explicit and actual values are unusable.
			if(double.IsNaN(element.Width) || double.IsNaN(element.Height))
			{
				if (double.IsNaN(element.ActualWidth) || double.IsNaN(element.ActualHeight))
				{
					return false;
				}
			}

            if (parentObject is Panel)
            {
                Panel parentPanel = parentObject as Panel;
                // Catches an element whose visual parent is a panel that no longer lists it, which
                // happens while it is being moved between containers.
                if (!parentPanel.Children.Contains(element))
                {
                    return false;
                }
            }

			// In the designer the walk stops successfully at any Flex container. At run time it
			// needs a live main window that is not closing, and it stops at an MDI window, the
			// client area or a SurfaceSlider.
			if (DesignerProperties.GetIsInDesignMode(element))
			{
				if (parentObject is FlexMenu || 
					parentObject is FlexRibbonMenu ||
					parentObject is FlexToolBar ||
					parentObject is FlexPanel ||
					parentObject is FlexDocument || 
					parentObject is FlexDropDownMenu)
				{
					return true;
				}
			}
			else
			{
				if (TallaTorDockingManager.MDIParent == null || TallaTorDockingManager.MDIParent.MDIClosing)
				{
					return false;
				}

				if (parentObject is SyronixMDIWindow || parentObject is MDIClientArea || parentObject is SurfaceSlider)
				{
					return true;
				}
			}

			if(!(parentObject is FrameworkElement))
			{
				return false;
			}

			FrameworkElement parentElement = parentObject as FrameworkElement;

			if(double.IsNaN(parentElement.Width) || double.IsNaN(parentElement.Height))
			{
				if (double.IsNaN(parentElement.ActualWidth) || double.IsNaN(parentElement.ActualHeight))
				{
					return false;
				}
			}

			// The parent has passed its own size check; the recursion repeats the full set of
			// tests one level higher.
			return IsBoundsValid(parentElement);
		}

		internal static void SetFocus(UIElement focusedElement)
		{            
			if (focusedElement is FlexToolTip)
			{
				//For tooltips, do nothing here, the behavior has been handled specifically in MDIFrame.
				return;
			}

			// MDIParent is dereferenced without a null check, so it must exist; before its window
			// source is initialized, focus requests are ignored.
			if (!TallaTorDockingManager.MDIParent.SourceInitialized)
			{
				return ;
			}

			// A Border never receives logical focus itself: its logical parent becomes the focused
			// element, inside the focus scope found above that parent.
			if(focusedElement is Border)
			{
				Border border = focusedElement as Border;
				if(border.Parent != null)
				{
					UIElement parentFocusScope = GetParentFocusScope(border.Parent as FrameworkElement);
					if (parentFocusScope != null)
					{
						FocusManager.SetFocusedElement(parentFocusScope, border.Parent as UIElement);
					}
				}
			}
			else
			{
				// FocusManager.SetFocusedElement sets logical focus within the scope, not keyboard
				// focus. A UIElement that is not a FrameworkElement casts to null, finds no scope
				// and is silently ignored.
				UIElement parentFocusScope = GetParentFocusScope(focusedElement as FrameworkElement);
				if (parentFocusScope != null)
				{
					FocusManager.SetFocusedElement(parentFocusScope, focusedElement);
				}
			}
		}

		internal static IInputElement GetFocusedElement(UIElement element)
		{
			// Same precondition as SetFocus; the result is the logically focused element of the
			// scope above the given element, or null when there is no scope.
			if (!TallaTorDockingManager.MDIParent.SourceInitialized)
			{
				return null;
			}

			UIElement parentFocusScope = GetParentFocusScope(element as FrameworkElement);
			if (parentFocusScope != null)
			{
				return FocusManager.GetFocusedElement(parentFocusScope);
			}

			return null;
		}

		/// <summary>
		/// Tell you whether double typed values are equal to each other.
		/// </summary>
		/// <param name="dValue1">A double typed variable.</param>
		/// <param name="dValue2">Another double typed variable.</param>
		/// <returns>Returns true if dValue1 equals dValue2, false otherwise.</returns>
        public static bool IsDoubleEqual(double dValue1, double dValue2)
		{
			// NaN never equals anything, not even another NaN. Values count as equal when their
			// difference is strictly below FlexParameters.PrecisionTol, so a difference of exactly
			// PrecisionTol is unequal. Two equal infinities compare equal because their difference
			// is NaN and the >= test fails, while +Infinity and -Infinity do not.
			if(double.IsNaN(dValue1) || double.IsNaN(dValue2))
			{
				return false;
			}

			if(Math.Abs(dValue1 - dValue2) >= FlexParameters.PrecisionTol)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tell you whether Points are equal to each other based on a precision tolerance.
		/// </summary>
		/// <param name="pt1">A Point struct value.</param>
		/// <param name="pt2">Another Point struct value.</param>
		/// <returns>Returns true if both Points are equal. False if the math equality less than a precision tolerance.</returns>
        internal static bool IsPrecisionPointEqual(Point pt1, Point pt2)
		{
			// Each coordinate must pass the same strict test as IsDoubleEqual; one coordinate
			// outside the tolerance makes the points unequal.
			if (double.IsNaN(pt1.X) || double.IsNaN(pt1.Y) || double.IsNaN(pt2.X) || double.IsNaN(pt2.Y))
			{
				return false;
			}

			if (Math.Abs(pt1.X - pt2.X) >= FlexParameters.PrecisionTol || Math.Abs(pt1.Y - pt2.Y) >= FlexParameters.PrecisionTol)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tell you whether Points are equal to each other, the the precision tolerance is 1.0.
		/// </summary>
		/// <param name="pt1">A Point struct value.</param>
		/// <param name="pt2">Another Point struct value.</param>
		/// <returns>Returns true if both Points are equal, false otherwise.</returns>
        internal static bool IsPointEqual(Point pt1, Point pt2)
		{
			if (double.IsNaN(pt1.X) || double.IsNaN(pt1.Y) || double.IsNaN(pt2.X) || double.IsNaN(pt2.Y))
			{
				return false;
			}

			// The tolerance here is fixed at one unit: (10, 10) and (10.9, 9.2) are equal, but
			// (10, 10) and (11, 10) are not, because a difference of exactly 1 fails.
			if (Math.Abs(pt1.X - pt2.X) >= 1 || Math.Abs(pt1.Y - pt2.Y) >= 1)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tell you whether a Point is valid or not.
		/// </summary>
		/// <param name="pt">A Point.</param>
		/// <returns>Returns true if a Point is valid, false otherwise.</returns>
        internal static bool IsPointValid(Point pt)
		{
			// Only NaN coordinates are rejected; infinite coordinates still count as valid.
			if (double.IsNaN(pt.X) || double.IsNaN(pt.Y))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tell you whether both Rect values are equal to each other on a precision level.
		/// </summary>
		/// <param name="rect1">A Rect value.</param>
		/// <param name="rect2">Another Rect value.</param>
		/// <returns>Returns true if both rect values are equal to each other.</returns>
        internal static bool IsPrecisionRectEqual(Rect rect1, Rect rect2)
		{
			// Rect.Empty holds infinities rather than NaN, so it passes this guard, and two empty
			// rects compare equal because every infinite difference becomes NaN and no >= test
			// succeeds.
			if(double.IsNaN(rect1.X) || double.IsNaN(rect1.Y) || double.IsNaN(rect1.Width) || double.IsNaN(rect1.Height) ||
				double.IsNaN(rect2.X) || double.IsNaN(rect2.Y) || double.IsNaN(rect2.Width) || double.IsNaN(rect2.Height))
			{
				return false;
			}

			if (Math.Abs(rect1.X - rect2.X) >= FlexParameters.PrecisionTol || Math.Abs(rect1.Y - rect2.Y) >= FlexParameters.PrecisionTol ||
				Math.Abs(rect1.Width - rect2.Width) >= FlexParameters.PrecisionTol || Math.Abs(rect1.Height - rect2.Height) >= FlexParameters.PrecisionTol)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tell you whether both Rect values are equal to each other, the default precision tolerance is 1.0.
		/// </summary>
		/// <param name="rect1">A Rect value.</param>
		/// <param name="rect2">Another Rect value.</param>
		/// <returns>Returns true if both rect values are equal to each other.</returns>
        internal static bool IsRectEqual(Rect rect1, Rect rect2)
		{
			if(double.IsNaN(rect1.X) || double.IsNaN(rect1.Y) || double.IsNaN(rect1.Width) || double.IsNaN(rect1.Height) ||
				double.IsNaN(rect2.X) || double.IsNaN(rect2.Y) || double.IsNaN(rect2.Width) || double.IsNaN(rect2.Height))
			{
				return false;
			}

			// Same fixed one-unit tolerance as IsPointEqual, applied separately to position and
			// size, so a rect that is 0.6 wider and 0.6 further left still matches.
			if (Math.Abs(rect1.X - rect2.X) >= 1 || Math.Abs(rect1.Y - rect2.Y) >= 1 ||
				Math.Abs(rect1.Width - rect2.Width) >= 1 || Math.Abs(rect1.Height - rect2.Height) >= 1)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tell you whether a Rect is valid or not.
		/// </summary>
		/// <param name="rect">A Rect struct value.</param>
		/// <returns>Returns true if the Rect is valid, false otherwise.</returns>
        internal static bool IsRectValid(Rect rect)
		{
			// Rect.Empty passes, since its infinite fields are not NaN; only a NaN field makes a
			// rect invalid.
			if (double.IsNaN(rect.X) || double.IsNaN(rect.Y) || double.IsNaN(rect.Width) || double.IsNaN(rect.Height))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Removes underline(&) from a string.
		/// </summary>
		/// <param name="csText">The string this method is applied to.</param>
        internal static void RemoveAmpersand(ref string csText)
		{
			// Only the first '&' is considered. "&File" becomes "File", and in "Save && Exit" the
			// first '&' is followed by another '&', so the result is "Save & Exit". "A & B" and
			// "Copy&" are left unchanged, and a null string throws.
			int nIndex = csText.IndexOf('&');

			// '&' is not removed if it is the last letter or there is no letter after it
			if (nIndex != -1 && csText.Length > nIndex + 1 && csText[nIndex + 1] != ' ')
			{
				csText = csText.Remove(nIndex, 1);
			}
		}

		/// <summary>
		/// Remove the newline character "\n" behind a string.
		/// </summary>
		/// <param name="csText">The string this method is applied to.</param>
        internal static void RemoveNewLine(ref string csText)
		{
			// Here are two kinds of newine code, each has different lenth.
			int nIndex = csText.IndexOf("\r\n");
			// The "\r\n" pairs are replaced before lone "\n" so that no stray '\r' is left in
			// front of the inserted space. Replace swaps every occurrence at once, so each loop
			// runs a single time: "a\r\nb\nc" becomes "a b c", and a lone '\r' stays as it is.
			while (nIndex != -1)
			{
				csText = csText.Replace("\r\n", " ");
				nIndex = csText.IndexOf("\r\n");
			}

			nIndex = csText.IndexOf("\n");
			while (nIndex != -1)
			{
				csText = csText.Replace("\n", " ");
				nIndex = csText.IndexOf("\n");
			}
		}

		internal static string[] SplitStringIntoSingleLines(string csText)
		{
			string[] sep_str = { "\n", "\r\n" };
			// Split tries the separators at each position in array order, so "\r\n" still splits
			// as one unit because "\n" cannot match at the '\r'. "a\r\nb\nc" gives three parts, a
			// trailing newline yields an empty last element because of StringSplitOptions.None,
			// and a lone '\r' stays inside its line.
			string[] words = csText.Split(sep_str, StringSplitOptions.None);
			return words;
		}

		/// <summary>
		/// Loads the not-yet-loaded TorsaVo library control resources. The user at first must initialize TallaTorDockingManager before calling this method.
		/// <seealso cref="TallaTorDockingManager"/>
		/// </summary>
        internal static void LoadResources()
		{
            // Calls Initialize first so the color dictionary exists even when LoadResources is the
            // only entry point used.
            Initialize();

			DuringLoadResource = true;

			// Only direct subclasses of these four base types are instantiated below; the match is
			// made on the simple type name.
			List<string> lsTorsaVoContainerNames = new List<string>();

			string baseName = typeof(FlexToolBar).Name;
			lsTorsaVoContainerNames.Add(baseName);
            baseName = typeof(ContextMenuDropDown).Name;
			lsTorsaVoContainerNames.Add(baseName);
			baseName = typeof(FlexMenu).Name;
			lsTorsaVoContainerNames.Add(baseName) ;
			baseName = typeof(FlexRibbonMenu).Name;
			lsTorsaVoContainerNames.Add(baseName) ;

			var assemblyNameCurrent = typeof(TallaTorUtil).Assembly.GetName().Name;
			AppDomain domain = AppDomain.CurrentDomain;
			Assembly[] assems = domain.GetAssemblies();

			// Only assemblies already loaded into the current AppDomain at this moment are
			// scanned; assemblies loaded later are not picked up by this call.
			foreach (Assembly assembly in assems)
			{
				AssemblyName[] torsavoNames = assembly.GetReferencedAssemblies();
				if (torsavoNames.Length == 0)
				{
					continue;
				}

				// Only assemblies that reference this library by simple name are examined, so the
				// library's own types, which it does not reference, are skipped.
				if (torsavoNames.FirstOrDefault(x => x.Name == assemblyNameCurrent) != null)
				{
					// BaseType is the direct base, so a class deriving from a subclass of
					// FlexToolBar is not found, and the name test also matches a same-named type
					// from another namespace.
					var types = assembly.DefinedTypes.Where(x => x.BaseType != null && lsTorsaVoContainerNames.Contains(x.BaseType.Name));

					foreach (var elem in types)
					{
						string baseTypeName = elem.BaseType.Name;
						string fullName = elem.FullName;
						if (string.Compare(baseTypeName, typeof(FlexToolBar).Name, true) == 0)
						{
							// The DockingManager lookup by full class name keeps a class that
							// already has an instance anywhere from getting a second one;
							// otherwise an instance is built with its parameterless constructor,
							// marked hibernant and registered.
							if (!TallaTorDockingManager.FindToolBarFromAllPlacesByClassName(fullName))
							{
                                var toolbar = Activator.CreateInstance(elem.AsType()) as FlexToolBar;
                                toolbar.Hibernant = true;
								TallaTorDockingManager.AddHibernantToolBar(toolbar);
							}
						}
						else if (string.Compare(baseTypeName, typeof(ContextMenuDropDown).Name, true) == 0)
						{
							if (!TallaTorDockingManager.FindContextMenuFromAllPlacesByClassName(fullName))
							{
                                var ctxMenu = Activator.CreateInstance(elem.AsType()) as ContextMenuDropDown;
								ctxMenu.Hibernant = true;
								TallaTorDockingManager.AddHibernantContextMenu(ctxMenu);
							}
						}
						else if (string.Compare(baseTypeName, typeof(FlexMenu).Name, true) == 0)
						{
							if (!TallaTorDockingManager.FindMenuFromAllPlacesByClassName(fullName))
							{
                                var menu = Activator.CreateInstance(elem.AsType()) as FlexMenu;
								menu.Hibernant = true;
								TallaTorDockingManager.AddHibernantMenu(menu);
							}
						}
						else if (string.Compare(baseTypeName, typeof(FlexRibbonMenu).Name, true) == 0)
						{
							if (!TallaTorDockingManager.FindRibbonMenuFromAllPalcesByClassName(fullName))
							{
                                var ribbonMenu = Activator.CreateInstance(elem.AsType()) as FlexRibbonMenu;
								ribbonMenu.Hibernant = true;
								TallaTorDockingManager.AddHibernantRibbonMenu(ribbonMenu);
							}
						}
					}
				}
			}

			DuringLoadResource = false;

		}

		internal static UIElement GetUIElementParentFromDrawingVisual(DrawingVisual visual)
		{
			// The parent of a DrawingVisual is read through the reflected "Parent" property; null
			// is returned when the property cannot be found, the visual has no parent or the
			// parent is not a UIElement, such as a plain ContainerVisual.
			BindingFlags flags = BindingFlags.Static | BindingFlags.Instance |
						  BindingFlags.Public | BindingFlags.NonPublic |
						  BindingFlags.IgnoreCase | BindingFlags.InvokeMethod;
			Type type = typeof(DrawingVisual);

			PropertyInfo pi = type.GetProperty("Parent", flags);

			if (pi == null)
			{
				return null;
			}

			object objParent = pi.GetValue(visual, null);

			if (objParent == null || !(objParent is UIElement))
			{
				return null;
			}

			return objParent as UIElement;
		}

		/// <summary>
		/// Returns a default drop shadow effect.
		/// </summary>
		/// <returns>Returns a DropShadowEffect with a semi-transparent black triangle on bottom right of an element.</returns>
        public static DropShadowEffect DefaultDropShadowEffect()
		{
			// Setting the scRGB channels gives opaque black. Direction is in degrees
			// counterclockwise from the positive X axis, so 330 throws the shadow right and
			// slightly down, at half opacity with a depth and blur of 25. A new effect is returned
			// on each call, so callers may modify it.
			Color color = new Color();
			color.ScA = 1.0f;
			color.ScB = 0.0f;
			color.ScG = 0.0f;
			color.ScR = 0.0f;

			return new DropShadowEffect() { Opacity = 0.5, ShadowDepth = 25, Direction = 330, BlurRadius = 25, Color = color };
		}

        /// <summary>
        /// Blocks until every event is set. The events are waited on one at a time, because
        /// WaitHandle.WaitAll takes at most 64 handles and cannot run on an STA thread.
        /// </summary>
        internal static void WaitAll(System.Threading.ManualResetEvent[] events)
        {
            // A ManualResetEvent stays signaled once set, so waiting on each in turn returns only
            // when all have been set, whatever order they were set in. An empty array returns at
            // once.
            foreach (System.Threading.ManualResetEvent ev in events)
                ev.WaitOne();
        }

        public static Point ConvertPointToScreenCoord(Visual visual, Point ptDevice)
		{
			// PointToScreen throws when the visual is not connected to a PresentationSource, so in
			// that case the point is returned unchanged; callers then receive local coordinates
			// without any signal.
			if (visual == null || PresentationSource.FromVisual(visual) == null)
			{
				return ptDevice;
			}


			Point ptScreen = visual.PointToScreen(ptDevice);
			return ptScreen;
		}

        public static Point ConvertPointFromScreenCoord(Visual visual, Point ptScreen)
		{
			// Mirror of ConvertPointToScreenCoord: a null or unconnected visual returns the screen
			// point as is instead of throwing.
			if (visual == null || PresentationSource.FromVisual(visual) == null)
			{
				return ptScreen;
			}

			Point ptDevice = visual.PointFromScreen(ptScreen);

			return ptDevice;
		}

        public static Point ConvertPointFromMDIFrame(Visual visual, Point ptMDIFrame)
        {
            // The point is mapped from MDIFrame space to the screen and then into the visual's
            // space. MDIParent itself is read without a null check, so it must exist.
            if (visual == null || TallaTorDockingManager.MDIParent.MDIFrame == null || PresentationSource.FromVisual(visual) == null)
            {
                return ptMDIFrame;
            }

            Point ptScreen = ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMDIFrame);
            Point ptDevice = visual.PointFromScreen(ptScreen);
            return ptDevice;
        }

        public static Size ConvertSizeToScreenCoord(Size szDevice)
		{
			// Only the scale terms M11 and M22 of the main window's matrix are applied; offsets,
			// rotation and skew are ignored. With M11 = M22 = 1.25, a 100 by 40 size becomes 125
			// by 50. Without an MDIParent, or with an identity matrix, the size is returned as
			// given.
			Size szScreen = szDevice;

			if (TallaTorDockingManager.MDIParent != null)
			{
				Matrix matrix = TallaTorDockingManager.MDIParent.ConvertToScreenMatrix;
				if (!matrix.IsIdentity)
				{
					szScreen.Width = szScreen.Width * TallaTorDockingManager.MDIParent.ConvertToScreenMatrix.M11;
					szScreen.Height = szScreen.Height * TallaTorDockingManager.MDIParent.ConvertToScreenMatrix.M22;
				}
			}

			return szScreen;
		}

        public static Size ConvertSizeFromScreenCoord(Size szScreen)
		{
			// Uses ConvertFromScreenMatrix the same way, so with a scale of 0.8 a 125 by 50 screen
			// size becomes 100 by 40.
			Size szDevice = szScreen;
			if (TallaTorDockingManager.MDIParent != null)
			{
				Matrix matrix = TallaTorDockingManager.MDIParent.ConvertFromScreenMatrix;
				if (!matrix.IsIdentity)
				{
					szDevice.Width = szDevice.Width * TallaTorDockingManager.MDIParent.ConvertFromScreenMatrix.M11;
					szDevice.Height = szDevice.Height * TallaTorDockingManager.MDIParent.ConvertFromScreenMatrix.M22;
				}
			}
			return szDevice;
		}

		internal static Rect ConvertRectangleToScreenCoord(Visual visual, Rect rectDevice)
		{
			if (visual == null)
			{
				return rectDevice;
			}

			// Without an MDIParent the rect comes back completely unconverted, position included.
			// With one, the position goes through the visual's PointToScreen and the size through
			// the window's matrix scale.
			Rect rectScreen = rectDevice;
			if (TallaTorDockingManager.MDIParent != null)
			{
				// With an identity matrix only the position is converted; the size is kept.
				if (!TallaTorDockingManager.MDIParent.ConvertToScreenMatrix.IsIdentity)
				{
					Point ptScreen = ConvertPointToScreenCoord(visual, rectScreen.TopLeft);
					Size szScreen = ConvertSizeToScreenCoord(rectScreen.Size);
					rectScreen = new Rect(ptScreen, szScreen);
				}
				else
				{
					rectScreen = new Rect(ConvertPointToScreenCoord(visual, rectScreen.TopLeft), rectScreen.Size);
				}
			}

			return rectScreen;
		}

		internal static Rect ConvertRectangleFromScreenCoord(Visual visual, Rect rectScreen)
		{
			if (visual == null)
			{
				return rectScreen;
			}

			// Mirror of ConvertRectangleToScreenCoord using the from-screen matrix; with an
			// identity matrix only the top-left corner is mapped and the size is kept.
			Rect rectDevice = rectScreen;
			if (TallaTorDockingManager.MDIParent != null)
			{
				if (!TallaTorDockingManager.MDIParent.ConvertFromScreenMatrix.IsIdentity)
				{
					Point ptDevice = ConvertPointFromScreenCoord(visual, rectDevice.TopLeft);
					Size szDevice = ConvertSizeFromScreenCoord(rectDevice.Size);
					rectDevice = new Rect(ptDevice, szDevice);
				}
				else
				{
					rectDevice = new Rect(ConvertPointFromScreenCoord(visual, rectDevice.TopLeft), rectDevice.Size);
				}
			}

			return rectDevice;
		}

		/// <summary>
		/// Move the cursor to the center of the given UIElement object.
		/// </summary>
		/// <param name="element">A FrameworkElement object.</param>
        internal static void MoveCursorToTheCenter(FrameworkElement element)
		{
			if (element == null || element.Parent == null)
			{
				return;
			}

			// Only explicit sizes are used, so an auto-sized element with NaN Width or Height
			// leaves the cursor where it is, even after layout has given it an actual size.
			if (double.IsNaN(element.Width) || double.IsNaN(element.Height))
			{
				return;
			}

			Point ptCenter = new Point(element.Width / 2, element.Height / 2);
			// The screen coordinates are truncated to int for Win32Functions.SetCursorPos. If the
			// element has no presentation source, the local center point is used as if it were a
			// screen position.
			Point ptScreen = ConvertPointToScreenCoord(element, ptCenter);
			Win32Functions.SetCursorPos((int)ptScreen.X, (int)ptScreen.Y);
		}

        internal static UIElement GetHitElement()
		{
			// Hit testing runs against the main window at the current mouse position, so MDIParent
			// must be set. A DrawingVisual hit is mapped to its hosting UIElement through
			// reflection, and any other kind of visual yields null.
			UIElement hitElement = null;
			Point pt = Mouse.GetPosition(TallaTorDockingManager.MDIParent);
			HitTestResult hitResult = VisualTreeHelper.HitTest(TallaTorDockingManager.MDIParent , pt );
			if (hitResult != null && hitResult.VisualHit != null)
			{
				if (hitResult.VisualHit is UIElement || hitResult.VisualHit is DrawingVisual)
				{
					if (hitResult.VisualHit is UIElement)
					{
						hitElement = hitResult.VisualHit as UIElement;
					}
					else
					{
						hitElement = GetUIElementParentFromDrawingVisual(hitResult.VisualHit as DrawingVisual);
					}
				}
			}

			return hitElement;
		}

		internal static MethodInfo GetCommandMethodInfo(object obj, COMMAND_EVENT nEvent)
		{
			Type type = obj.GetType();

			if(type != null)
			{
				// DeclaredOnly limits the search to methods declared on the runtime type itself,
				// so Execute or CanExecute inherited from a base command class is not found. Name
				// matching returns the first overload reflection lists.
				MethodInfo[] methods = type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				switch(nEvent)
				{
					case COMMAND_EVENT.CANEXECUTE:
						return methods.FirstOrDefault(x => x.Name == "CanExecute");

					case COMMAND_EVENT.EXECUTE:
						return methods.FirstOrDefault(x => x.Name == "Execute");


					default:
						// For every other event, the first declared method whose first
						// CommandEventAttribute has a matching Type wins; further attributes on
						// the same method are not examined.
						foreach(MethodInfo method in methods)
						{
							var attributes = method.GetCustomAttributes(typeof(CommandEventAttribute), false);
							if(attributes.Length > 0)
							{
								CommandEventAttribute attributeEvent = attributes[0] as CommandEventAttribute;
								if(nEvent == attributeEvent.Type)
								{
									return method;
								}
							}
						}
						break;
				}
			}

			return null;
		}

        internal static bool FindCommandEvent(long lCommandID, COMMAND_EVENT nEvent)
		{
			// An ID of -1 means no command is bound, so no lookup is made.
			if(lCommandID == -1)
			{
				return false;
			}

			TorsaVoCommand command;
			if(!TorsaVoCommandManager.TryGetCommand(lCommandID, out command))
			{
				return false;
			}
			// True only when the command's own runtime type declares a handler for the event,
			// under the DeclaredOnly rule of GetCommandMethodInfo.
			MethodInfo methodInfo = GetCommandMethodInfo(command, nEvent);

			return methodInfo != null;
		}

        internal static void ExecuteCommand(FlexToolBarBaseButton button, long lCommandID, COMMAND_EVENT nEvent, EventArgs e)
		{
			// Commands never run while toolbar customization is active, or when the ID is -1 or
			// not registered with TorsaVoCommandManager.
			if (lCommandID == -1 || TorsaVoToolItemManager.CustomizationMode)
			{
				return;
			}

			TorsaVoCommand command;
			if(!TorsaVoCommandManager.TryGetCommand(lCommandID, out command))
			{
				return;
			}

			if(nEvent == COMMAND_EVENT.EXECUTE)
			{
				// With a button, its IsEnabled value acts as the guard, which the CANEXECUTE
				// branch keeps up to date. Without a button, CanExecute is asked right now; both
				// paths pass command.Data.
				if(button != null)
				{
					if(button.IsEnabled)
					{
						command.Execute(command.Data);
					}
				}
				else
				{
					if(command.CanExecute(command.Data))
					{
						command.Execute(command.Data);
					}
				}
				return;
			}

			if (nEvent == COMMAND_EVENT.CANEXECUTE)
			{
				// The button's enabled state is refreshed only when the command type declares its
				// own CanExecute; otherwise, and when no button is given, nothing changes.
				if (button != null)
				{
					MethodInfo methodInfo = GetCommandMethodInfo(command, nEvent);
					if (methodInfo != null)
					{
						button.IsEnabled = command.CanExecute(command.Data);
					}
				}
				return;
			}

			MethodInfo methodCommand = GetCommandMethodInfo(command, nEvent);
			if (methodCommand != null)
			{
				// The method must fit the EventHandler signature (object, EventArgs); binding is
				// done with throwOnBindFailure set to true, so a mismatch throws. The button,
				// possibly null, is passed as the sender.
				EventHandler ev = (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), command, methodCommand, true);
				ev(button, e);
			}
		}

        internal static bool DoesAcceptReturnKey(IInputElement element)
		{
			if(element == null)
			{
				return false;
			}

			// Only Flex text boxes and list boxes, or their subclasses, claim the Return key;
			// everything else, including null, returns false.
			if (element is FlexBaseTextBox || element is FlexListBox)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Get the bounds, relative to the parent panel, of the given UI element.
		/// </summary>
		/// <param name="element">A FrameworkElement object.</param>
		/// <returns>Returns the bounds of a specified element.</returns>
        public static Rect GetBounds(FrameworkElement element)
		{
			// Rect.Empty is returned whenever the ancestor chain fails IsBoundsValid or layout has
			// not yet given the element a positive slot.
			if (!IsBoundsValid(element))
			{
				return Rect.Empty;
			}

			// The explicit size wins when set; auto-sized dimensions fall back to the actual size
			// from the last layout pass.
			double dWidth = double.IsNaN(element.Width) ? element.ActualWidth : element.Width;
			double dHeight = double.IsNaN(element.Height) ? element.ActualHeight : element.Height;

			Rect rect = LayoutInformation.GetLayoutSlot(element);
			if (rect.Width <= 0 || rect.Height <= 0 || double.IsNaN(rect.Width) || double.IsNaN(rect.Height) || double.IsNaN(dWidth) || double.IsNaN(dHeight))
			{
				return Rect.Empty;
			}

			// When the layout slot already matches the element's size, the slot, which is relative
			// to the parent, is returned as is. Otherwise the slot includes extra space from
			// margins or alignment: for example a 100 wide element in a 150 wide slot. The
			// element's origin is then mapped through the screen into the parent panel, and the
			// size is the element's own.
			if (rect.Width != dWidth || rect.Height != dHeight)
			{
				// A non-panel parent casts to null, and ConvertPointFromScreenCoord(null, ...)
				// returns the screen point itself as the position.
				Panel parentPanel = element.Parent as Panel;
				Point ptDevice = new Point(0, 0);
				Point ptScreen = ConvertPointToScreenCoord(element, ptDevice);
				Point ptPos = ConvertPointFromScreenCoord(parentPanel, ptScreen);
				rect = new Rect(ptPos, new Size(dWidth, dHeight));
			}

			return rect;
		}

		/// <summary>
		/// Get the bounds, relative to the MDIFrame, of the given UI element.
		/// </summary>
		/// <param name="element">A FrameworkElement object.</param>
		/// <param name="bDesignMode">A value indicating whether it is in design mode. True is in design mode, false otherwise.</param>
		/// <returns>Returns the bounds of a specified element.</returns>
        public static Rect GetBoundsAtMDIFrame(FrameworkElement element, bool bDesignMode)
		{
			if (!IsBoundsValid(element))
			{
				return Rect.Empty;
			}

			double dWidth = double.IsNaN(element.Width) ? element.ActualWidth : element.Width;
			double dHeight = double.IsNaN(element.Height) ? element.ActualHeight : element.Height;

			Rect rect = LayoutInformation.GetLayoutSlot(element);
			if (rect.Width <= 0 || rect.Height <= 0 || double.IsNaN(rect.Width) || double.IsNaN(rect.Height) || double.IsNaN(dWidth) || double.IsNaN(dHeight))
			{
				return Rect.Empty;
			}

			// The position always comes from mapping the element's origin to the screen. In design
			// mode that screen point is returned as is; at run time it is mapped into MDIFrame
			// space, which needs MDIParent.
			Point ptScreen = ConvertPointToScreenCoord(element, new Point(0, 0));

			Point ptOut = ptScreen;
			if(!bDesignMode)
			{
				ptOut = ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptScreen);
			}

			// Both branches give the same size, because the element size equals the slot size
			// whenever the else branch runs.
			if (rect.Width != dWidth || rect.Height != dHeight)
			{
				rect = new Rect(ptOut, new Size(dWidth, dHeight));
			}
			else
			{
				rect = new Rect(ptOut, new Size(rect.Width, rect.Height));
			}


			return rect;
		}

        internal static bool IsPanelHiden(FlexPanel panel)
		{
			// Outside FullView nothing counts as hidden, regardless of dock side or floating
			// panels.
			if (!TallaTorDockingManager.Settings.FullView)
			{
				return false;
			}

			// If FullView, the FlexPanel either is being dragged or floating, the Parent is none.
			FloatingPanel parentPanel;
			// Each dock side maps to the main window's floating panel for that side, and the panel
			// is hidden when that floating panel has no parent. Dock values other than the four
			// sides return false.
			switch (panel.FlexDock)
			{
				case FLEX_DOCKING_ALIGN.TOP:
					parentPanel = TallaTorDockingManager.MDIParent.FloatingCaptionPanel;
					if (parentPanel.Parent == null)
					{
						return true;
					}
					break;

				case FLEX_DOCKING_ALIGN.LEFT:
					parentPanel = TallaTorDockingManager.MDIParent.FloatingLeftPanel;
					if (parentPanel.Parent == null)
					{
						return true;
					}
					break;

				case FLEX_DOCKING_ALIGN.RIGHT:
					parentPanel = TallaTorDockingManager.MDIParent.FloatingRightPanel;
					if (parentPanel.Parent == null)
					{
						return true;
					}
					break;

				case FLEX_DOCKING_ALIGN.BOTTOM:
					parentPanel = TallaTorDockingManager.MDIParent.FloatingBottomPanel;
					if (parentPanel.Parent == null)
					{
						return true;
					}
					break;
			}

			return false;
		}

        internal static bool IsSidePanelHiden(SidePanel panel)
		{
			if (!TallaTorDockingManager.Settings.FullView)
			{
				return false;
			}

			FloatingPanel parentPanel;
			// Same test as IsPanelHiden, but keyed on the dock side of the side panel's parent.
			switch(panel.FlexDockOfParent)
			{
				case FLEX_DOCKING_ALIGN.TOP:
					parentPanel = TallaTorDockingManager.MDIParent.FloatingCaptionPanel;
					if (parentPanel.Parent == null)
					{
						return true;
					}
					break;

				case FLEX_DOCKING_ALIGN.LEFT:
					parentPanel = TallaTorDockingManager.MDIParent.FloatingLeftPanel;
					if (parentPanel.Parent == null)
					{
						return true;
					}
					break;

				case FLEX_DOCKING_ALIGN.RIGHT:
					parentPanel = TallaTorDockingManager.MDIParent.FloatingRightPanel;
					if (parentPanel.Parent == null)
					{
						return true;
					}
					break;

				case FLEX_DOCKING_ALIGN.BOTTOM:
					parentPanel = TallaTorDockingManager.MDIParent.FloatingBottomPanel;
					if (parentPanel.Parent == null)
					{
						return true;
					}
					break;
			}

			return false;
		}

        internal static bool IsToolBarHiden(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock)
		{
			if (!TallaTorDockingManager.Settings.FullView)
			{
				return false;
			}

			// Toolbars inside documents never count as hidden. Toolbars inside a FlexPanel ignore
			// the nDock argument and use that panel's dock side instead.
			if (toolbar.ParentType == TOOLBAR_PARENT_TYPE.DOCUMENT)
			{
				return false;
			}

			if (toolbar.ParentType == TOOLBAR_PARENT_TYPE.PANEL)
			{
				var parent = toolbar.ParentContainer;
				if (parent != null && parent is FlexPanel)
				{
					FlexPanel pelPanel = parent as FlexPanel;
					nDock = pelPanel.FlexDock;
				}
			}

			FloatingPanel parentPanel;
			switch (nDock)
			{
				case FLEX_DOCKING_ALIGN.TOP:
					parentPanel = TallaTorDockingManager.MDIParent.FloatingCaptionPanel;
					if (parentPanel.Parent == null)
					{
						return true;
					}
					break;

				case FLEX_DOCKING_ALIGN.LEFT:
					parentPanel = TallaTorDockingManager.MDIParent.FloatingLeftPanel;
					if (parentPanel.Parent == null)
					{
						return true;
					}
					break;

				case FLEX_DOCKING_ALIGN.RIGHT:
					parentPanel = TallaTorDockingManager.MDIParent.FloatingRightPanel;
					if (parentPanel.Parent == null)
					{
						return true;
					}
					break;

				case FLEX_DOCKING_ALIGN.BOTTOM:
					parentPanel = TallaTorDockingManager.MDIParent.FloatingBottomPanel;
					if (parentPanel.Parent == null)
					{
						return true;
					}
					break;
			}

			return false;
		}

        internal static Rect GetFinalAnimatedBoundsAtMDIFrame(FLEX_DOCKING_ALIGN nDcokStyle, FlexPanel panel)
		{
			Rect rect = Rect.Empty;

			// The frame's explicit Width and Height are used, so an auto-sized frame yields NaN
			// bounds, and the status bar height is subtracted from the usable height. With a 1000
			// by 800 frame and a 30 high status bar, dHeight is 770. BOTTOM with DockedHeight 200
			// then gives (0, 570, 1000, 200), and RIGHT with DockedWidth 250 gives (750, 0, 250,
			// 770). Other dock values return Rect.Empty.
			double dWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;
			double dHeight = TallaTorDockingManager.MDIParent.MDIFrame.Height - TallaTorDockingManager.MDIParent.StatusBar.Height ;

			switch (nDcokStyle)
			{
				case FLEX_DOCKING_ALIGN.TOP:
					rect = new Rect(0, 0, dWidth, panel.DockedHeight);
					break;

				case FLEX_DOCKING_ALIGN.BOTTOM:
					rect = new Rect(0, dHeight - panel.DockedHeight, dWidth, panel.DockedHeight);
					break;

				case FLEX_DOCKING_ALIGN.LEFT:
					rect = new Rect(0, 0, panel.DockedWidth, dHeight);
					break;

				case FLEX_DOCKING_ALIGN.RIGHT:
					rect = new Rect(dWidth - panel.DockedWidth, 0, panel.DockedWidth, dHeight);
					break;
			}

			return rect;
		}

        internal static List<long> GetAllIDsRightAfter(long lID, long [] lsIDs)
		{
			List<long> lsRet = new List<long>();

			// Returns every ID after the first occurrence of lID, in order, skipping any later
			// repeats of lID: for [3, 7, 5, 7, 9] and lID 7 the result is [5, 9]. If lID is absent
			// the list is empty.
			bool bFindID = false;
			foreach(long id in lsIDs)
			{
				if(id == lID)
				{
					bFindID = true;
					continue;
				}

				if(bFindID)
				{
					lsRet.Add(id);
				}
			}

			return lsRet;
		}

        internal static List<long> GetAllIDsRightAfter(long lID, FLEX_DOCKING_ALIGN nDock, long[] lsIDs)
		{
			List<long> lsRet = new List<long>();

			bool bFindID = false;
			FlexPanel panel;
			VirtualPanelSheet virtualSheet;
			foreach (long id in lsIDs)
			{
				if (id == lID)
				{
					bFindID = true;
					continue;
				}

				if (bFindID)
				{
					// Filtered version of the overload above: an ID after lID is kept only if it
					// resolves to a panel on the same dock side that is not a tab page. Pages of a
					// virtual panel sheet are dropped while that sheet still reports at least one
					// visible page; unknown IDs are dropped.
					panel = TallaTorDockingManager.GetPanelByID(id);
					if(panel != null && panel.FlexDock == nDock && panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
					{
						if (panel.PageOfVirtualSheet)
						{
							virtualSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(panel);
							if (virtualSheet != null && virtualSheet.GetVisiblePagesCount(null) >= 1)
							{
								continue;
							}
						}
						lsRet.Add(id);
					}
				}
			}

			return lsRet;
		}

		/// <summary>
		/// Obtain the IDs list of all FlexPanels in a floating panel.
		/// </summary>
		/// <param name="nDock">A value of FLEX_DOCKING_ALIGN.</param>
		/// <returns>Returns a list of IDs of all FlexPanels in a floating panel.</returns>
        internal static List<long> GetAllPanelIDsOnFloatingPanel(FLEX_DOCKING_ALIGN nDock)
		{
			List<long> lsIDsCur = new List<long>();

			FlexPanel panel;
			VirtualPanelSheet virtualSheet;
			// The result follows the order of Settings.PanelOrderInIDs. It leaves out auto-hidden
			// panels and tab pages, and drops pages of a virtual sheet that still has a visible
			// page.
			foreach (long id in TallaTorDockingManager.MDIParent.Settings.PanelOrderInIDs)
			{
				panel = TallaTorDockingManager.GetPanelByID(id);
				if(panel != null && !panel.AutoHide && panel.FlexDock == nDock && panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
				{
					if(panel.PageOfVirtualSheet)
					{
						virtualSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(panel);
						if(virtualSheet != null && virtualSheet.GetVisiblePagesCount(null) >= 1)
						{
							continue;
						}
					}
					lsIDsCur.Add(id);
				}
			}
			
			return lsIDsCur;
		}

		/// <summary>
		/// Obtain the IDs list of all auto-hidden FlexPanels in a floating panel.
		/// </summary>
		/// <param name="nDock">A value of FLEX_DOCKING_ALIGN.</param>
		/// <returns>Returns a list of IDs of all auto-hidden FlexPanels in a floating panel.</returns>
        internal static List<long> GetAllAutoHidenBarIDsOnFloatingPanel(FLEX_DOCKING_ALIGN nDock)
		{
			List<long> lsIDsCur = new List<long>();

			FlexPanel panel;
			foreach (long id in TallaTorDockingManager.MDIParent.Settings.PanelOrderInIDs)
			{
				panel = TallaTorDockingManager.GetPanelByID(id);
				// This complementary list keeps only auto-hidden panels on the given side; tab
				// sheets are excluded here, whereas GetAllPanelIDsOnFloatingPanel excludes tab
				// pages.
				if (panel != null && panel.FlexDock == nDock && panel.AutoHide && panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
				{
					lsIDsCur.Add(id);
				}
			}

			return lsIDsCur;
		}

        internal static List<long> GetVirtualToolStripIDsRightAfter(long lVirtualID, FLEX_DOCKING_ALIGN nDock)
		{
			SidePanel parentPanel = null;
			// Picks the main window's side panel for the dock side and delegates to it. For any
			// other dock value the result is null rather than an empty list, so callers must check
			// for null.
			switch (nDock)
			{
				case FLEX_DOCKING_ALIGN.TOP:
					parentPanel = TallaTorDockingManager.MDIParent.CaptionPanel as SidePanel;
					break;

				case FLEX_DOCKING_ALIGN.BOTTOM:
					parentPanel = TallaTorDockingManager.MDIParent.BottomPanel as SidePanel;
					break;

				case FLEX_DOCKING_ALIGN.LEFT:
					parentPanel = TallaTorDockingManager.MDIParent.LeftPanel as SidePanel;
					break;

				case FLEX_DOCKING_ALIGN.RIGHT:
					parentPanel = TallaTorDockingManager.MDIParent.RightPanel as SidePanel;
					break;
				default:
					return null;
			}

			return parentPanel.GetVirtualToolStripIDsRightAfter(lVirtualID);
		}

        internal static List<long> GetVirtualToolStripIDsRightBefore(long lVirtualID, FLEX_DOCKING_ALIGN nDock)
		{
			// Same side-panel selection as GetVirtualToolStripIDsRightAfter; returns null for a
			// non-side dock value, otherwise the side panel's list of strips before lVirtualID.
			SidePanel parentPanel = null;
			switch (nDock)
			{
				case FLEX_DOCKING_ALIGN.TOP:
					parentPanel = TallaTorDockingManager.MDIParent.CaptionPanel as SidePanel;
					break;

				case FLEX_DOCKING_ALIGN.BOTTOM:
					parentPanel = TallaTorDockingManager.MDIParent.BottomPanel as SidePanel;
					break;

				case FLEX_DOCKING_ALIGN.LEFT:
					parentPanel = TallaTorDockingManager.MDIParent.LeftPanel as SidePanel;
					break;

				case FLEX_DOCKING_ALIGN.RIGHT:
					parentPanel = TallaTorDockingManager.MDIParent.RightPanel as SidePanel;
					break;
				default:
					return null;
			}

			return parentPanel.GetVirtualToolStripIDsRightBefore(lVirtualID);
		}

        internal static List<long> GetVirtualToolStripIDsRightAfterIndex(int nVirtualToolStripIndex, FLEX_DOCKING_ALIGN nDock)
		{
			// Same selection again, but the position is given as a strip index instead of a
			// virtual ID; null for a non-side dock value.
			SidePanel parentPanel = null;
			switch (nDock)
			{
				case FLEX_DOCKING_ALIGN.TOP:
					parentPanel = TallaTorDockingManager.MDIParent.CaptionPanel as SidePanel;
					break;

				case FLEX_DOCKING_ALIGN.BOTTOM:
					parentPanel = TallaTorDockingManager.MDIParent.BottomPanel as SidePanel;
					break;

				case FLEX_DOCKING_ALIGN.LEFT:
					parentPanel = TallaTorDockingManager.MDIParent.LeftPanel as SidePanel;
					break;

				case FLEX_DOCKING_ALIGN.RIGHT:
					parentPanel = TallaTorDockingManager.MDIParent.RightPanel as SidePanel;
					break;
				default:
					return null;
			}

			return parentPanel.GetVirtualToolStripIDsRightAfterIndex(nVirtualToolStripIndex);
		}

        internal static SidePanel GetSidePanel(Panel parentPanel, FLEX_DOCKING_ALIGN nDock)
		{
			// A FlexPanel or FlexDocument supplies its own side panel. For a SyronixMDIFrame, the
			// panel is taken from MDIParent rather than from the frame object passed in. Any other
			// container type or dock value yields null.
			switch(nDock)
			{
				case FLEX_DOCKING_ALIGN.TOP:
					if(parentPanel is FlexPanel)
					{
						FlexPanel flexPanel = parentPanel as FlexPanel;
						return flexPanel.CaptionPanel;
					}
					else if (parentPanel is FlexDocument)
					{
						FlexDocument flexDocument = parentPanel as FlexDocument;
						return flexDocument.CaptionPanel;
					}
					else if (parentPanel is SyronixMDIFrame)
					{
						return TallaTorDockingManager.MDIParent.CaptionPanel;
					}
					break;

				case FLEX_DOCKING_ALIGN.BOTTOM:
					if (parentPanel is FlexPanel)
					{
						FlexPanel flexPanel = parentPanel as FlexPanel;
						return flexPanel.BottomPanel;
					}
					else if (parentPanel is FlexDocument)
					{
						FlexDocument flexDocument = parentPanel as FlexDocument;
						return flexDocument.BottomPanel;
					}
					else if (parentPanel is SyronixMDIFrame)
					{
						return TallaTorDockingManager.MDIParent.BottomPanel;
					}
					break;

				case FLEX_DOCKING_ALIGN.LEFT:
					if (parentPanel is FlexPanel)
					{
						FlexPanel flexPanel = parentPanel as FlexPanel;
						return flexPanel.LeftPanel;
					}
					else if (parentPanel is FlexDocument)
					{
						FlexDocument flexDocument = parentPanel as FlexDocument;
						return flexDocument.LeftPanel;
					}
					else if (parentPanel is SyronixMDIFrame)
					{
						return TallaTorDockingManager.MDIParent.LeftPanel;
					}
					break;

				case FLEX_DOCKING_ALIGN.RIGHT:
					if (parentPanel is FlexPanel)
					{
						FlexPanel flexPanel = parentPanel as FlexPanel;
						return flexPanel.RightPanel;
					}
					else if (parentPanel is FlexDocument)
					{
						FlexDocument flexDocument = parentPanel as FlexDocument;
						return flexDocument.RightPanel;
					}
					else if (parentPanel is SyronixMDIFrame)
					{
						return TallaTorDockingManager.MDIParent.RightPanel;
					}
					break;
			}

			return null;
		}

        internal static bool AreMinimizedBarSame(MinimizedDocumentBar bar1, MinimizedDocumentBar bar2)
		{
			// The same bar instance counts as the same at once; otherwise the bars also count as
			// the same when one belongs to a tab sheet and the other is the minimized bar of one
			// of that sheet's pages.
			if(bar1 == bar2)
			{
				return true;
			}

			// Pages still waiting in AddingPages are searched as well as the existing TabPages.
			// When bar1 belongs to a tab sheet, only that sheet is searched, even if bar2 also
			// belongs to one.
			if(bar1.AssociatedDoc is FlexDocumentTabSheet)
			{
				FlexDocumentTabSheet tabSheet = bar1.AssociatedDoc as FlexDocumentTabSheet;

				foreach(FlexDocument doc in tabSheet.TabPages)
				{
					if(doc.MinimizedBar == bar2)
					{
						return true;
					}
				}

				foreach(AddPageInfo addPage in tabSheet.AddingPages)
				{
					FlexDocument doc = addPage.m_Page as FlexDocument;
					if (doc.MinimizedBar == bar2)
					{
						return true;
					}
				}
			}
			else if(bar2.AssociatedDoc is FlexDocumentTabSheet)
			{
				FlexDocumentTabSheet tabSheet = bar2.AssociatedDoc as FlexDocumentTabSheet;

				foreach (FlexDocument doc in tabSheet.TabPages)
				{
					if (doc.MinimizedBar == bar1)
					{
						return true;
					}
				}

				foreach (AddPageInfo addPage in tabSheet.AddingPages)
				{
					FlexDocument doc = addPage.m_Page as FlexDocument;
					if (doc.MinimizedBar == bar1)
					{
						return true;
					}
				}
			}

			return false;
		}
        public static bool IsTallaTorClassType(object obj)
		{
			if(obj == null)
			{
				return false;
			}

			// Only simple assembly names are compared, so an object whose class is defined in
			// another assembly returns false even if it derives from a TallaTor type.
			string csAssemblyName = obj.GetType().Assembly.GetName().Name;
			string csTallaTorAssemblyName = typeof(TallaTorUtil).Assembly.GetName().Name;
			return csAssemblyName == csTallaTorAssemblyName;
		}

		internal static bool IsReadyForArrange(FrameworkElement element)
		{
			// In the designer, arranging is always allowed; at run time it depends on the
			// PassInitialMeasure attached value on the element's logical parent.
			if (DesignerProperties.GetIsInDesignMode(element))
			{
				return true;
			}

			if (element == null)
			{
				return false;
			}

			if (element.Parent == null || !(element.Parent is UIElement))
			{
				return false;
			}

			// A parent that is a UIElement but not a FrameworkElement casts to null, and
			// GetPassInitialMeasure(null) returns false.
			FrameworkElement parentElement = element.Parent as FrameworkElement;
			return GetPassInitialMeasure(parentElement);
		}

		/// <summary>
		/// Tell you whether an element is visible or not.
		/// True if the element and all its ancestors' Width, Height are not double.NaN.
		/// </summary>
		/// <param name="element">A FrameworkElement object.</param>
		/// <returns>Returns true if the element is visible, false otherwise.</returns>
        internal static bool IsVisible(FrameworkElement element)
		{
            // The walk goes up logical parents, not visual ones. It succeeds at the MDI frame, or
            // at a frame or client-area parent with a finite explicit size. Any ancestor with a
            // NaN or infinite explicit Width or Height fails it, so an auto-sized ancestor makes
            // the element count as not visible. The element's own size is never checked, and an
            // element with no parent fails unless it is the frame.
            if (DesignerProperties.GetIsInDesignMode(element))
			{
				return true;
			}

			if (element == null || element.Parent == null)
			{
				return false;
			}

			if (element is SyronixMDIFrame)
			{
				return true;
			}

			if(element.Parent is SyronixMDIFrame)
			{
				SyronixMDIFrame frame = element.Parent as SyronixMDIFrame;
				if (!double.IsNaN(frame.Width) && !double.IsNaN(frame.Height) && !double.IsInfinity(frame.Width) && !double.IsInfinity(frame.Height))
				{
					return true;
				}
			}

			if(element.Parent is MDIClientArea)
			{
				MDIClientArea mdiArea = element.Parent as MDIClientArea;
				if (!double.IsNaN(mdiArea.Width) && !double.IsNaN(mdiArea.Height) && !double.IsInfinity(mdiArea.Width) && !double.IsInfinity(mdiArea.Height))
				{
					return true;
				}
			}

			if(!(element.Parent is FrameworkElement))
			{
				return false;
			}

			FrameworkElement parentElement = element.Parent as FrameworkElement;
			if(double.IsNaN(parentElement.Width) || double.IsNaN(parentElement.Height) || double.IsInfinity(parentElement.Width) || double.IsInfinity(parentElement.Height))
			{
				return false;
			}

			return IsVisible(parentElement);
		}

		internal static bool IsElementToolItem(UIElement element)
		{
			if(element == null)
			{
				return false;
			}

			// Buttons and separators of the Flex toolbars, including their subclasses, count as
			// tool items.
			if(element is FlexToolBarBaseButton || element is FlexSeparator)
			{
				return true;
			}

			return false;
		}

		public static bool InitializeAssembly(string csAssemblyFullName, string csClassFullName, string csInitiazationFunctionName , object[] args)
		{
			// Returns false only when the file does not exist. An already loaded, non-dynamic
			// assembly with the same Location, compared case-insensitively, is reused; otherwise
			// the file is loaded with LoadFrom. True is returned even when the class is not found
			// and no method runs.
			if(System.IO.File.Exists(csAssemblyFullName))
			{
				Assembly[] aAssem = AppDomain.CurrentDomain.GetAssemblies();
				var assems = aAssem.Where(assembly => assembly.IsDynamic == false && string.Compare(assembly.Location, csAssemblyFullName, true) == 0);
				Assembly assem = assems.FirstOrDefault();

				if (assem == null)
				{
					assem = Assembly.LoadFrom(csAssemblyFullName);
				}
				if (csClassFullName != null && csInitiazationFunctionName != null)
				{
					Type type = assem.GetType(csClassFullName);
					if (type != null)
					{
						// A static class counts as abstract to reflection, so no instance is
						// created and the method is invoked with a null target; concrete types
						// need a parameterless constructor. The method is found by
						// case-insensitive name among public and non-public, static and instance
						// members, and a missing name throws.
						object objCreated = type.IsAbstract ? null : Activator.CreateInstance(type);
						type.InvokeMember(csInitiazationFunctionName, BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase, null, objCreated, args);
					}
				}

				return true;
			}

			return false;
		}

        internal static bool IsContainerFirstLayoutDone(DependencyObject container)
		{
			// Documents and panels report their own first-layout flag; null or any other container
			// falls back to the main window's flag.
			if(container == null)
			{
				return TallaTorDockingManager.MDIParent.FirstLayoutDone;
			}

			if(container is FlexPanel)
			{
				FlexPanel panel = container as FlexPanel;
				return panel.FirstLayoutDone;
			}
			else if(container is FlexDocument)
			{
				FlexDocument document = container as FlexDocument;
				return document.FirstLayoutDone;
			}

			return TallaTorDockingManager.MDIParent.FirstLayoutDone;
		}

        internal static long GetVirtualID(DependencyObject container, int? nBand, FLEX_DOCKING_ALIGN nDock)
		{
			// Same dispatch as IsContainerFirstLayoutDone: documents and panels answer themselves,
			// and everything else is resolved by the main window. nBand is passed through
			// unchanged, null included.
			if(container is FlexPanel)
			{
				FlexPanel panel = container as FlexPanel;
				return panel.GetVirtualToolStripID(nBand, nDock);
			}
			else if(container is FlexDocument)
			{
				FlexDocument document = container as FlexDocument;
				return document.GetVirtualToolStripID(nBand, nDock);
			}

			return TallaTorDockingManager.MDIParent.GetVirtualToolStripID(nBand, nDock);
		}

		public static void RefreshAscendants(FrameworkElement element)
		{
			// Only the immediate logical parent is re-arranged, not further ancestors.
			if (element == null || element.Parent == null)
			{
				return;
			}

			if (!(element.Parent is FrameworkElement))
			{
				return;
			}

			FrameworkElement parent = element.Parent as FrameworkElement;
			Rect rectLayout = LayoutInformation.GetLayoutSlot(parent);
			// Before its first layout pass, the parent has an empty or zero-sized slot, and
			// arranging into it would collapse it, so the call is skipped.
			if (rectLayout.IsEmpty || rectLayout.Width == 0 || rectLayout.Height == 0)
			{
				return;
			}
			parent.Arrange(rectLayout);
		}

		public static System.Windows.Media.FontFamily GetFont(string szFontName)
		{
			// Parsing is done by the shared FontFamilyConverter; unlike the style and weight
			// getters, almost any family name is accepted. Strings like "Italic" and "Bold" are
			// what the style and weight converters expect.
			return (System.Windows.Media.FontFamily)m_FontFamilyConverter.ConvertFromString(szFontName);
		}

		public static System.Windows.FontStyle GetFontStyle(string szFontStyleName)
		{
			return (System.Windows.FontStyle)m_FontStyleConverter.ConvertFromString(szFontStyleName);
		}

		public static System.Windows.FontWeight GetFontWeight(string szFonWeighttName)
		{
			return (System.Windows.FontWeight)m_FontWeightConverter.ConvertFromString(szFonWeighttName);
		}

		private static void CreateColorAndNameDictionary()
		{
			// Built once from every public static property of Colors, keyed by property name.
			// Lookups are case-sensitive, so "red" does not find "Red". The property getter is
			// static, so the target argument passed to GetValue is ignored.
			if (m_ColorAndNameDictionary != null)
			{
				return;
			}

			Type colorType = typeof(System.Windows.Media.Colors);

			PropertyInfo[] propInfos = colorType.GetProperties();

			m_ColorAndNameDictionary = new Dictionary<string, Color>();

			foreach (PropertyInfo prop in propInfos)
			{
				m_ColorAndNameDictionary.Add(prop.Name, (Color)prop.GetValue(prop));
			}
		}

		public static string[] FontColorsList
		{
			get
			{
				// A new array is returned on each read, so callers may change it without affecting
				// the dictionary. The dictionary must already exist, through Initialize or
				// LoadResources, or this getter throws.
				string[] colorNames = new string[m_ColorAndNameDictionary.Count];
				m_ColorAndNameDictionary.Keys.CopyTo(colorNames, 0);
				return colorNames;
			}
		}

		public static Color GetColorByName(string colorName)
		{
			// Null, empty and unknown names all return Transparent, so a result of Transparent
			// does not show whether the name was found or was "Transparent" itself.
			if(string.IsNullOrEmpty(colorName))
			{
				return Colors.Transparent;
			}

			Color color;
			if(!m_ColorAndNameDictionary.TryGetValue(colorName, out color))
			{
				return Colors.Transparent;
			}

			return color;
		}

		public static string GetNameByColor(Color color)
		{
			// This is a linear search returning the first matching entry, and null for a color
			// Colors does not name, such as one with partial alpha. Colors holds aliases with
			// equal values (Aqua and Cyan, Fuchsia and Magenta), and either name may come back,
			// whichever the dictionary enumerates first.
			foreach (KeyValuePair<string, Color> item in m_ColorAndNameDictionary)
			{
				if (item.Value.Equals(color))
				{
					return item.Key;
				}
			}
			return null;
		}

		internal static bool IsSubContainerListBox(object obj)
		{
			if(obj == null)
			{
				return false;
			}

			// The match is on the runtime type's simple name, ignoring case, so a class with this
			// name in any namespace or assembly counts, but a subclass with a different name does
			// not.
			return string.Compare(obj.GetType().Name, "SubContainerListBox", true) == 0;
		}

		internal static bool IsTaskListBoxListBox(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			return string.Compare(obj.GetType().Name, "TaskListBox", true) == 0;
		}

		internal static void SetPassInitialMeasure(FrameworkElement element, bool value)
		{
			if(element == null)
			{
				return;
			}

			// Null elements are ignored. Because the property is registered with AffectsArrange,
			// changing the value invalidates the element's arrange pass.
			element.SetValue(PassInitialMeasureProperty, value);
		}

		internal static bool GetPassInitialMeasure(FrameworkElement element)
		{
			if(element == null)
			{
				return false;
			}

			return (bool)element.GetValue(PassInitialMeasureProperty);
		}

		private static bool m_bDuringLoadResource = false;

		/// <summary>
		/// The attached flag defaults to false, so a parent that never had it set makes
		/// IsReadyForArrange return false at run time.
		/// </summary>
		public static readonly DependencyProperty PassInitialMeasureProperty =
			DependencyProperty.RegisterAttached("PassInitialMeasure", typeof(bool), typeof(TallaTorUtil),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange));

		/// <summary>
		/// Stays null until CreateColorAndNameDictionary runs; the color getters rely on it having
		/// been built.
		/// </summary>
		private static Dictionary<string, System.Windows.Media.Color> m_ColorAndNameDictionary = null;

		/// <summary>
		/// One shared converter instance per kind serves all the font getters instead of creating
		/// one per call.
		/// </summary>
		private static FontFamilyConverter m_FontFamilyConverter = new FontFamilyConverter();
		private static FontStyleConverter m_FontStyleConverter = new FontStyleConverter();
		private static FontWeightConverter m_FontWeightConverter = new FontWeightConverter();
	}
}
