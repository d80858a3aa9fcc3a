/*
 * Computes a toolbar's size for a dock orientation, lays out and clips its items, moves it between
 * shown, hidden and previewer states, and handles its mouse hit-testing and drag. MeasureSize only
 * works out a size, and touches Children only when asked to add or remove the title border and the
 * two buttons. ReCalculateSize writes sizes onto the items and clips whatever runs past
 * VisibleArea. The show paths register or unregister the toolbar with TallaTorDockingManager, load
 * settings, and set the Hidden, SettingsLoaded and FirstLayoutDone flags that HideToolBar later
 * resets. OnMouseMove runs HitTest while no button is pressed, then starts an item drag, moves the
 * toolbar, or updates the hovered item and its hover timer.
 */
using TallaTor.MathUtil;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace TallaTor
{
    public partial class FlexToolBar : Panel
    {
        /// <summary>
        /// Before call this. 2 things need to do:
        /// 1. set flex tool bar margin to 0 in order to determine min size of flex tool bar
        /// 2. SHRINK visible area
        /// </summary>
        public virtual Size MeasureSize(bool bAddRemoveChildren, FLEX_DOCKING_ALIGN nDockStyle)
        {
            // Counts real tool items only, to detect an empty toolbar; helper children are not
            // counted.
            int nItemCount = 0;

            foreach (UIElement item in Children)
            {
                if (TallaTorUtil.IsElementToolItem(item))
                {
                    nItemCount++;
                }
            }

            // An empty toolbar gets the fixed empty-container size plus the caption height, even
            // when ShowTitle is false, with the axes swapped for side docks. Example: a 40x20
            // container with a 16 caption gives 36x40 for LEFT/RIGHT and 40x36 otherwise.
            if (nItemCount == 0)
            {
                switch (nDockStyle)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        {
                            return new Size(TallaTor.SystemManager.FlexParameters.EmptyToolItemContainerSize.Height + CaculateCaptionHeight(), TallaTor.SystemManager.FlexParameters.EmptyToolItemContainerSize.Width);
                        }

                    default:
                        return new Size(TallaTor.SystemManager.FlexParameters.EmptyToolItemContainerSize.Width, TallaTor.SystemManager.FlexParameters.EmptyToolItemContainerSize.Height + CaculateCaptionHeight());
                }
            }

            // Children is changed only when the caller asks; a plain measure leaves the title
            // border wherever it is.
            if (bAddRemoveChildren)
            {
                if (ShowTitle)
                {
                    if (m_Border.Parent == null)
                    {
                        Children.Add(m_Border);
                    }
                }
                else
                {
                    if (m_Border.Parent != null)
                    {
                        TallaTorUtil.DisConnectFromParent(m_Border);
                    }
                }
            }
            //下面计算文本工具条的整个大小
            bool bDesignMode = DesignMode;
            // In design mode the toolbar is always measured as horizontal, even when docked left
            // or right.
            bool bVerticalToolBar = !bDesignMode && (nDockStyle == FLEX_DOCKING_ALIGN.LEFT || nDockStyle == FLEX_DOCKING_ALIGN.RIGHT);
            double dbCaptionHeight = ShowTitle ? CaculateCaptionHeight() : 0;
            double dbGripSize = GetGripSize();
            Rect rectAddRemoveBtn = GetAddRemoveButtonArea();
            // The cross-axis accumulator starts at the default button height, so the toolbar is
            // never thinner than one default button. The main-axis accumulator starts at zero and
            // is summed.
            double dbMaxWidth = bVerticalToolBar ? TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Height : 0;
            double dbTotalHeight = bVerticalToolBar ? 0 : TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;

            foreach (UIElement item in Children)
            {
                // Skips the insertion marker, the close and add/remove buttons, the title border
                // and the shader panel, so only content items count toward the size.
                if (item == null || item == TorsaVoToolItemManager.InsertedItemSymbol || item == m_AddRemoveButton || item == m_CloseButton || item == m_Border || item == m_ShaderPanel)
                {
                    continue;
                }

                double dbWidth = 0;
                double dbHeight = 0;

                // Only FlexToolBarBaseButton items add to the size; any other element counts as
                // 0x0. A button whose measured size is empty is skipped.
                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = item as FlexToolBarBaseButton;
                    Size itemSize = button.MeasureSize(false, nDockStyle);

                    if (itemSize.IsEmpty) continue;

                    dbWidth = itemSize.Width;
                    dbHeight = itemSize.Height;
                }

                // Vertical bars stack heights and keep the widest width; horizontal bars do the
                // reverse. Example: horizontal items 24x22 and 30x22 with a default height of 22
                // give 54x22.
                if (bVerticalToolBar)
                {
                    dbMaxWidth = Math.Max(dbMaxWidth, dbWidth);
                    dbTotalHeight += dbHeight;
                }
                else
                {
                    dbMaxWidth += dbWidth;
                    dbTotalHeight = Math.Max(dbTotalHeight, dbHeight);
                }
            }

            // Design mode adds one default button width and the caption, then returns before the
            // grip, dock-specific caption and minimum-length rules are applied.
            if (bDesignMode) //Used to keep ToolBar from effect it's size at design mode
            {
                dbMaxWidth += TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                dbTotalHeight += dbCaptionHeight;
                return new Size(Math.Ceiling(dbMaxWidth), Math.Ceiling(dbTotalHeight));
            }

            // The grip sits at the start of the main axis, so it lengthens the bar along its
            // orientation.
            if (bVerticalToolBar)
            {
                dbTotalHeight += dbGripSize;
            }
            else
            {
                dbMaxWidth += dbGripSize;
            }

            // Floating bars add the caption to the height, where it is 0 if no title is shown.
            // Side docks add the caption to the width. Top and bottom docks add it to the height.
            // Without a title, docked bars grow by the add/remove button along their length.
            switch (nDockStyle)
            {
                case FLEX_DOCKING_ALIGN.NONE:
                    dbTotalHeight += dbCaptionHeight;
                    break;

                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (ShowTitle)
                    {
                        dbMaxWidth += dbCaptionHeight;
                    }
                    else
                    {
                        if (!rectAddRemoveBtn.IsEmpty)
                        {
                            dbTotalHeight += rectAddRemoveBtn.Height;
                        }
                    }
                    break;

                default:
                    if (ShowTitle)
                    {
                        dbTotalHeight += dbCaptionHeight;
                    }
                    else
                    {
                        if (!rectAddRemoveBtn.IsEmpty)
                        {
                            dbMaxWidth += rectAddRemoveBtn.Width;
                        }
                    }
                    break;
            }

            // A button is parented to this panel only when its area is non-empty, so hidden
            // buttons take no part in layout.
            if (bAddRemoveChildren)
            {
                Rect closeBtnArea = GetCloseButtonArea();
                if (closeBtnArea.IsEmpty)
                {
                    m_CloseButton.SetParent(null);
                }
                else
                {
                    m_CloseButton.SetParent(this);
                }

                if (rectAddRemoveBtn.IsEmpty)
                {
                    m_AddRemoveButton.SetParent(null);
                }
                else
                {
                    m_AddRemoveButton.SetParent(this);
                }
            }

            // The main axis is forced to at least one default button width, so a bar with tiny
            // items still has a usable length.
            if (bVerticalToolBar)
            {
                dbTotalHeight = Math.Max(TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Width, dbTotalHeight);
            }
            else
            {
                dbMaxWidth = Math.Max(TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Width, dbMaxWidth);
            }


            // Rounds up so the result is whole units; for example 53.4x22 becomes 54x22.
            return new Size(Math.Ceiling(dbMaxWidth), Math.Ceiling(dbTotalHeight));
        }

        /// <summary>
        /// call this function when this toolbar is docked and pre dock style is not equal to new dock style
        /// make sure your map m_ToolBarSettings: map ToolBarTabItemSettings to ToolBarItemSettings
        /// </summary>
        protected void ReCalculateSize()
        {
            // Unlike MeasureSize, this always syncs the title border with ShowTitle and stretches
            // it to the toolbar's current Width and Height.
            if (ShowTitle)
            {
                if (m_Border.Parent == null)
                {
                    Children.Add(m_Border);
                }

                m_Border.InvalidateMeasure();
                m_Border.Width = Width;
                m_Border.Height = Height;
                m_Border.Margin = new Thickness(0);//This line is important, it make sure border know the real size
            }
            else
            {
                if (m_Border.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(m_Border);
                }
            }

            bool bDesignMode = DesignMode;
            bool bVerticalToolBar = !bDesignMode && (FlexDock == FLEX_DOCKING_ALIGN.LEFT || FlexDock == FLEX_DOCKING_ALIGN.RIGHT);
            double dbCaptionHeight = ShowTitle ? CaculateCaptionHeight() : 0;
            double dbGripSize = GetGripSize();
            Rect rectAddRemoveBtn = GetAddRemoveButtonArea();
            // The main-axis space left for items, used to decide clipping; it stays unbounded when
            // VisibleArea is empty, so nothing is clipped.
            double dbMaxAvailableSize = Double.MaxValue;

            if (!VisibleArea.IsEmpty)
            {
                if (bVerticalToolBar)
                {
                    // Offset plus extent gives the far edge of the visible region in toolbar
                    // coordinates. Example: Top 10 with Height 100 allows 110.
                    dbMaxAvailableSize = VisibleArea.Height + VisibleArea.Top;
                }
                else
                {
                    dbMaxAvailableSize = VisibleArea.Width + VisibleArea.Left;
                }
            }

            if (!bDesignMode)
            {
                // Reserves the grip and, when there is no title, the fixed add/remove button size
                // before items are placed.
                dbMaxAvailableSize -= dbGripSize;

                if (!rectAddRemoveBtn.IsEmpty && !ShowTitle)
                {
                    dbMaxAvailableSize -= TallaTor.SystemManager.FlexParameters.ToolBarAddRemoveButtonSize;
                }
            }

            double dbMaxWidth = bVerticalToolBar ? TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Height : 0;
            double dbMaxHeight = bVerticalToolBar ? 0 : TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;

            // Walks Items in their logical order but skips any item not currently among Children,
            // so clipping follows the order in which items are laid out.
            foreach (UIElement item in (IEnumerable<UIElement>)Items)
            {
                if (item == null || item == TorsaVoToolItemManager.InsertedItemSymbol || !Children.Contains(item) || item == m_AddRemoveButton || item == m_CloseButton || item == m_Border || item == m_ShaderPanel)
                {
                    continue;
                }

                FrameworkElement itemBase = item as FrameworkElement;
                double dbWidth = 0;
                double dbHeight = 0;

                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = item as FlexToolBarBaseButton;
                    Size itemSize = button.MeasureSize(false, FlexDock);

                    if (itemSize.IsEmpty) continue;

                    // Each button takes its measured size; measure is invalidated only when the
                    // size really changes. The margin is zeroed so the size is the full slot.
                    if (button.Width != itemSize.Width || button.Height != itemSize.Height)
                    {
                        button.InvalidateMeasure();
                        button.Width = itemSize.Width;
                        button.Height = itemSize.Height;
                    }
                    button.Margin = new Thickness(0);
                    dbWidth = button.Width;
                    dbHeight = button.Height;

                }
                else if (item is FrameworkElement)
                {
                    // Other framework elements fall back to the default button size for any
                    // dimension left unset (NaN); explicit sizes are kept.
                    itemBase.InvalidateMeasure();

                    if (Double.IsNaN(itemBase.Width))
                    {
                        itemBase.Width = TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                    }

                    if (Double.IsNaN(itemBase.Height))
                    {
                        itemBase.Height = TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                    }
                    itemBase.Margin = new Thickness(0);
                    dbWidth = itemBase.Width;
                    dbHeight = itemBase.Height;
                }

                if (bVerticalToolBar)
                {
                    dbMaxWidth = Math.Max(dbMaxWidth, dbWidth);

                    // An item longer than the space left is clipped to that space, and a later
                    // item sees 0 after the clamp below. Example: 50 available with 30-wide items:
                    // the first is unclipped, the second is clipped to 20, and a third is clipped
                    // to 0.
                    if (dbMaxAvailableSize < dbHeight)
                    {
                        // The clip's cross size is the toolbar's own Width, so only the main axis
                        // is cut.
                        RectangleGeometry rect = new RectangleGeometry(new Rect(0, 0, Width, dbMaxAvailableSize));

                        itemBase.ClipToBounds = true;
                        itemBase.Clip = rect;
                    }
                    else
                    {
                        // Clearing the clip matters because an item clipped by an earlier,
                        // narrower layout would otherwise stay cut after the space grows.
                        itemBase.ClipToBounds = false;
                        itemBase.Clip = null;
                    }

                    dbMaxAvailableSize -= dbHeight;
                }
                else
                {
                    dbMaxHeight = Math.Max(dbMaxHeight, dbHeight);

                    if (dbMaxAvailableSize < dbWidth)
                    {
                        RectangleGeometry rect = new RectangleGeometry(new Rect(0, 0, dbMaxAvailableSize, Height));

                        itemBase.ClipToBounds = true;
                        itemBase.Clip = rect;
                    }
                    else
                    {
                        itemBase.ClipToBounds = false;
                        itemBase.Clip = null;
                    }

                    dbMaxAvailableSize -= dbWidth;
                }
                // Clamps at zero so the space left never goes negative and later clip rectangles
                // never get a negative size.
                dbMaxAvailableSize = Math.Max(dbMaxAvailableSize, 0);
            }

            // A second pass gives every content child the common cross size found above, so all
            // items line up across the bar.
            foreach (UIElement item in Children)
            {
                if (item != null && item != m_AddRemoveButton && item != m_CloseButton && item != m_Border && item != m_ShaderPanel && item != TorsaVoToolItemManager.InsertedItemSymbol && item is FrameworkElement)
                {
                    FrameworkElement button = item as FrameworkElement;

                    if (bVerticalToolBar)
                    {
                        button.Width = dbMaxWidth;
                    }
                    else
                    {
                        button.Height = dbMaxHeight;
                    }
                }
            }

            // Design mode keeps the item sizes but skips the grip, caption and button sizing
            // below.
            if (bDesignMode) return;

            // Mirrors MeasureSize's grip and per-dock caption additions.
            if (bVerticalToolBar)
            {
                dbMaxHeight += dbGripSize;
            }
            else
            {
                dbMaxWidth += dbGripSize;
            }

            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.NONE:
                    dbMaxHeight += dbCaptionHeight;
                    break;

                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (ShowTitle)
                    {
                        dbMaxWidth += dbCaptionHeight;
                    }
                    break;

                default:
                    if (ShowTitle)
                    {
                        dbMaxHeight += dbCaptionHeight;
                    }
                    break;
            }

            // The close and add/remove buttons are parented and sized to their computed areas, or
            // detached when an area is empty.
            Rect closeBtnArea = GetCloseButtonArea();
            if (closeBtnArea.IsEmpty)
            {
                m_CloseButton.SetParent(null);
            }
            else
            {
                m_CloseButton.SetParent(this);
                m_CloseButton.Width = closeBtnArea.Width;
                m_CloseButton.Height = closeBtnArea.Height;
            }

            if (rectAddRemoveBtn.IsEmpty)
            {
                m_AddRemoveButton.SetParent(null);
            }
            else
            {
                m_AddRemoveButton.SetParent(this);
                m_AddRemoveButton.Width = rectAddRemoveBtn.Width;
                m_AddRemoveButton.Height = rectAddRemoveBtn.Height;
            }
        }

        internal virtual void HideToolBar()
        {
            // Returns at once if the toolbar is already hidden, so hiding twice neither saves
            // settings nor re-registers it.
            if (Hidden) return;

            Visibility = Visibility.Collapsed;
            Hidden = true;
            SettingsLoaded = false;
            TallaTorDockingManager.RemoveToolBar(this);

            // A toolbar with a persistent layout saves its settings only after its first layout
            // has run, then is listed as invisible so later show paths can remove it by ID.
            if (ResourcesManager.IsObjectLayoutPersistent(ID))
            {
                if (FirstLayoutDone)
                {
                    SaveSettings();
                }

                TallaTorDockingManager.AddInvisibleToolBar(this);
            }

            // Cleared so the next ShowToolBar repeats the first-layout step once the MDI frame has
            // done its own first layout.
            FirstLayoutDone = false;
        }

        internal void ShowCustomCreateToolBar()
        {
            if (TallaTorDockingManager.MDIParent.MDIClosing) return; //窗口正在关闭，不再响应这个事件

            // The bounds are read before disconnecting, because they serve as the start rectangle
            // of the show animation.
            Rect oldBoundsAtMDIFrame = BoundsAtMDIFrame;        
            InsideContainerPreviewer = false;
            TallaTorUtil.DisConnectFromParent(this);        
            ResourcesManager.RemoveUnCreatedToolBarInfo(ID);
            Hidden = false;

            // The stored settings are marked not hidden before LoadSettings reads them.
            if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(ID, ref m_ToolBarSettings))
            {
                m_ToolBarSettings.Hidden = false;
            }

            // If the settings fail to load, the method sets Hidden back to true and returns with
            // SettingsLoaded left unchanged.
            if (!LoadSettings(true))
            {
                Hidden = true;
                return;
            }

            Closing = false;

            // Persistent toolbars are dropped from the invisible and hibernant lists, so the same
            // ID is not also kept there.
            if (ResourcesManager.IsObjectLayoutPersistent(ID))
            {
                TallaTorDockingManager.RemoveInvisibleToolBarByID(ID);
                TallaTorDockingManager.RemoveHibernantToolBarByID(ID);
            }

            SettingsLoaded = true;
            // Start info points at the MDI frame with no band, so the toolbar is placed as a
            // floating bar.
            ToolbarStartInfo = new ToolbarStartInfo();
            ToolbarStartInfo.Container = TallaTorDockingManager.MDIParent;
            ToolbarStartInfo.Band = null;
            ToolbarStartInfo.BandIndex = null;

            ToolbarStartInfo.ContainerFirstLayoutDone = TallaTorUtil.IsContainerFirstLayoutDone(TallaTorDockingManager.MDIParent);
            SetDefaultLocation();
            LoadVisibleItems();
            Point screenPos = ToolBarLocation_UnDocked;
            // The animation target is the undocked location at the toolbar's current size.
            Rect target = new Rect(screenPos, new Size(Width, Height));

            Visibility = Visibility.Visible;
            // The toolbar is made visible before it is animated from its old bounds to the target.
            m_AnimateToolBar.Animated(null, null, null, oldBoundsAtMDIFrame, target, 0, true, false);

            //为了提气速度，UI线程立刻完成。
            Event.Reset();
            Thread thread = new Thread(new ThreadStart(DoFirstShowThreadProc));
            m_lsThreads.Add(thread);
            thread.Start();
        }

        internal void RestoreFromContainerPreviewer()
        {
            // Leaves previewer mode and detaches from the previewer grid before the edited data is
            // written back.
            InsideContainerPreviewer = false;
            TallaTorUtil.DisConnectFromParent(this);

            //根据编辑的数据更新m_ToolBarSettings;
            UpdateItemsInfoForSettings(ref m_ToolBarSettings);
            UpdateVisibleItemsIndexForSettings(ref m_ToolBarSettings);

            // A hidden toolbar is only collapsed; UpdateFromSettings runs only for toolbars that
            // should be shown.
            if (Hidden)
            {
                Visibility = System.Windows.Visibility.Collapsed;
                return;
            }          

            UpdateFromSettings(false);
        }

        //Please make sure dockstyle is Nondock before show in container previewer            
        internal void ShowInContainerPreviewer(Grid containerPreviewer)
        {
            // A hidden toolbar is made visible and gets its items from stored settings, or from
            // newly created ones. A visible toolbar saves its current settings first.
            if(Hidden)
            {
                Visibility = Visibility.Visible;

                //加载菜单项的信息                
                if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(ID, ref m_ToolBarSettings))
                {
                    LoadItems();
                }
                else
                {
                    CreateSettings();
                }
                ReloadItems();
            }
            else
            {
                SaveSettings();
            }

            //临时设置          
            InsideContainerPreviewer = true;
            
            // Must come before the toolbar is added to the previewer grid, because a WPF element
            // can have only one logical parent and adding it to a second panel throws.
            TallaTorUtil.DisConnectFromParent(this);

            // The dock style is set through the field, and DockStyleChanged subscribers are then
            // told the previous and new styles.
            FLEX_DOCKING_ALIGN predock = m_nFlexDock;
            m_nFlexDock = FLEX_DOCKING_ALIGN.NONE;
            // An empty VisibleArea keeps ReCalculateSize from clipping items in the previewer.
            VisibleArea = Rect.Empty;

            if (DockStyleChanged != null)
            {
                DockStyleChangedEventArgs args = new DockStyleChangedEventArgs(ID);
                args.PreDockStyle = predock;
                args.NewDockStyle = m_nFlexDock;
                DockStyleChanged(this, args);
            }

            CreateBackgroundBrush();

            // Measured as floating; Width and Height are applied only for a non-empty result, and
            // the shader panel is refreshed only if it is parented.
            Size size = MeasureSize(false, m_nFlexDock);

            if (!size.IsEmpty)
            {
                Width = size.Width;
                Height = size.Height;
                Refresh();
                if (!DesignMode && m_ShaderPanel.Parent != null)
                {
                    UpdateShaderPanel();
                    m_ShaderPanel.Refresh();
                }
            }
           
            containerPreviewer.Children.Add(this);
        }

        #region Show/Hide ToolBar

        /// <summary>
        /// [2007-7-26] 这里无法实现锚定，因为代码无法将FlexClientInterface转换到相应的容器
        /// [2007-9-30] 加入了均衡处理策略
        /// </summary>
        public virtual bool ShowToolBar()
        {
            // The overloads forward to the full form with no parent, band or band index, and with
            // immediate showing off unless given.
            return ShowToolBar(null, null, null, false);
        }

        public virtual bool ShowToolBar(DependencyObject parent, int? nBand, int? nBandIndex)
        {
            return ShowToolBar(parent, nBand, nBandIndex, false);
        }

        internal virtual bool ShowToolBar(bool bShowImmediately)
        {
            return ShowToolBar(null, null, null, bShowImmediately);
        }

        public virtual bool ShowToolBar(DependencyObject parent, int? nBand, int? nBandIndex, bool bShowImmediately)
        {
            // Design mode never shows a toolbar and reports failure.
            if (DesignMode) return false;

            //check if tool bar already created
            FlexToolBar exsistToolBar = TallaTorDockingManager.GetToolBarFromAllPlacesByID(ID);

            // Another instance with the same ID decides the outcome. A hibernant one is destroyed
            // and unregistered so this one can continue. An active one wins, and this instance is
            // marked Discarded and returns false.
            if (exsistToolBar != null && exsistToolBar != this)
            {
                if (exsistToolBar.Hibernant)
                {
                    exsistToolBar.Destroy();
                    TallaTorDockingManager.RemoveHibernantToolBarByID(ID);
                    exsistToolBar = null;
                    GC.Collect();
                }
                else
                {
                    Discarded = true;
                    return false;
                }
            }

            // An already visible toolbar reports success without doing anything.
            if (!Hidden)
            {
                return true;
            }

            // Guards against re-entry while a show is in progress; a nested call reports success.
            if (DuringShowToolBar) return true;

            DuringShowToolBar = true;

            ResourcesManager.RemoveUnCreatedToolBarInfo(ID);
            Hidden = false;

            if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(ID, ref m_ToolBarSettings))
            {
                if (bShowImmediately)
                {
                    //Hidden 为True还会在添加的时候执行某些逻辑
                    m_ToolBarSettings.Hidden = false;
                }
            }

            // On a failed load, Hidden and the re-entry flag are restored so a later call can try
            // again.
            if (!LoadSettings(bShowImmediately))
            {
                Hidden = true;
                DuringShowToolBar = false;
                return false;
            }

            Closing = false;

            if (ResourcesManager.IsObjectLayoutPersistent(ID))
            {
                TallaTorDockingManager.RemoveInvisibleToolBarByID(ID);
                TallaTorDockingManager.RemoveHibernantToolBarByID(ID);
            }

            SettingsLoaded = true;

            // First-layout setup runs now only if this toolbar has not been laid out and the MDI
            // frame has finished its own first layout. Otherwise the requested parent and band are
            // kept in ToolbarStartInfo for later.
            if (!FirstLayoutDone && TallaTorDockingManager.MDIParent.FirstLayoutDone)
            {
                // The caller's parent and band are used only when no loaded settings exist; with
                // loaded settings they are ignored.
                if (ToolBarSettings == null || !ToolBarSettings.Loaded)
                {
                    DoFirstLayoutInit(parent, nBand, nBandIndex);
                }
                else
                {
                    DoFirstLayoutInit(null, null, null);
                }
            }
            else
            {
                ToolbarStartInfo = new ToolbarStartInfo();
                ToolbarStartInfo.Container = parent;
                ToolbarStartInfo.Band = nBand;
                ToolbarStartInfo.BandIndex = nBandIndex;
            }

            DuringShowToolBar = false;
            return true;
        }

        #endregion

        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            // A toolbar with no parent never counts as hit.
            if (Parent == null)
            {
                return false;
            }

            VirtualToolStrip virtualToolBar = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
            //虚拟工具栏两端的两个按钮有不曾覆盖的空间，会导致当鼠标位于虚拟工具条之上，当仍被当作悬浮工具栏的提示.
            //下面代码屏蔽这种行为
            if (virtualToolBar != null && virtualToolBar.HitTestScrollBar(ptMousePosAtMDIFrame))
            {
                return false;
            }

            // Both the point and the bounds are in MDI frame coordinates, so a plain containment
            // test is enough.
            Rect bounds = this.BoundsAtMDIFrame;

            if (bounds.IsEmpty)
            {
                return false;
            }

            return bounds.Contains(ptMousePosAtMDIFrame);
        }

        protected virtual void HitTest(MouseEventArgs e)
        {
            // During a move or resize, the cursor and HitResult are left as they are.
            if (TallaTorDockingManager.MovingControl || TallaTorDockingManager.ResizingControl)
            {
                return;
            }

            // Reset first, so every path that does not find a caption region ends at HTNOWHERE.
            HitResult = HitTestValues.HTNOWHERE;

            // Over the add/remove or close button, or inside the previewer, the toolbar offers no
            // drag region.
            if (m_AddRemoveButton.Hit || m_CloseButton.Hit || InsideContainerPreviewer)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }

            Point ptCursorPosAtToolBar = e.GetPosition(this);
            Rect rectCaptionArea = GetCaptionArea();

            // A docked bar is dragged by its caption when a title is shown, otherwise by its grip
            // strip. Floating bars use only the caption. Example: grip 6 on a 200x24 horizontal
            // bar gives the strip 0,0,6,24.
            if (IsDocked())
            {
                //下面计算Gripsize
                double dbGripSize = GetGripSize();
                Rect rect = new Rect(0, 0, dbGripSize, Height);

                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        rect = new Rect(0, 0, Width, dbGripSize);
                        break;

                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        rect = new Rect(0, 0, dbGripSize, Height);
                        break;

                    default:
                        break;
                }

                if (ShowTitle)
                {
                    if (rectCaptionArea.Contains(ptCursorPosAtToolBar))
                    {
                        this.Cursor = System.Windows.Input.Cursors.SizeAll;
                        HitResult = HitTestValues.HTCAPTION;
                        return;
                    }
                }
                else if (rect.Contains(ptCursorPosAtToolBar))
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeAll;
                    HitResult = HitTestValues.HTCAPTION;
                    return;
                }
            }
            else
            {
                if (rectCaptionArea.Contains(ptCursorPosAtToolBar))
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeAll;
                    HitResult = HitTestValues.HTCAPTION;
                    return;
                }
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        protected virtual bool AllowDrag(MouseEventArgs e)
        {
            // Item dragging needs customization mode, a pressed left button and an item under the
            // cursor.
            if (!TorsaVoToolItemManager.CustomizationMode || e.LeftButton != MouseButtonState.Pressed
                 || HitItem == null)
            {
                return false;
            }

            Point orgPtAtMDIFrame = LeftButtonDownCursorPosAtMDIFrameCoord;

            // An invalid press point means no press is recorded; it is invalidated once a drag
            // starts, so one press starts only one drag.
            if (MyUtil.IsPointInvalid(orgPtAtMDIFrame))
            {
                return false;
            }

            Point newPtAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            double cx = System.Math.Abs(newPtAtMDIFrame.X - orgPtAtMDIFrame.X);
            double cy = System.Math.Abs(newPtAtMDIFrame.Y - orgPtAtMDIFrame.Y);

            // The drag starts once the cursor moves 5 units on either axis. Example: a press at
            // 100,100 and a cursor at 103,105 gives cy 5, which starts the drag.
            if (cx >= 5 || cy >= 5)
            {
                return true;
            }

            return false;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Clears hover state, the hover timer and the tooltip. In customization mode it also
            // clears the highlight on every item.
            HitResult = HitTestValues.HTNOWHERE;
            HitItem = null;
            DestroyMouseHoverTimer();
            if (ToolTipControl != null)
            {
                ToolTipControl.Hide();
            }

            if (TorsaVoToolItemManager.CustomizationMode)
            {
                foreach (UIElement item in Children)
                {
                    if (item is FlexBaseToolItem)
                    {
                        FlexBaseToolItem flexItem = item as FlexBaseToolItem;
                        flexItem.Hit = false;
                    }
                }
            }

            base.OnMouseLeave(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // While animating or translating, only base handling runs, unless the toolbar is
            // itself being moved.
            if (IsAnimating || IsTranslating)
            {
                if (!DuringMoving)
                {
                    base.OnMouseMove(e);
                    return;
                }
            }

            base.OnMouseMove(e);

            Point newMDIFrameCursorPos = TallaTorUtil.GetMousePosAtMDIFrame();

            // A repeated position returns early, so hit state and the hover timer are not reset
            // when the cursor has not actually moved.
            if (PreviousMousePosAtMDIFrame == newMDIFrameCursorPos)
            {
                return;
            }
            PreviousMousePosAtMDIFrame = newMDIFrameCursorPos;

            // Hit-testing runs only while the left button is up, so the cursor and HitResult stay
            // fixed during a press.
            if (e.LeftButton == MouseButtonState.Released)
            {
                HitTest(e);
            }

            // No new drag or hover handling starts while any item drag is under way.
            if (TorsaVoToolItemManager.DuringDragging)
            {
                return;
            }

            if (AllowDrag(e))
            {
                // The flag is set and capture released before DoDragDrop, and the press point is
                // invalidated so AllowDrag stays false until the next press.
                TorsaVoToolItemManager.DuringDragging = true;
                ReleaseMouseCapture();
                MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);
                TorsaVoToolItemManager.SelectedItemDuringCustomization = this.HitItem;

                UIElement draggedItem = this.HitItem; //DoDragDrop is a blocking call, will wait until the drop completed. so the HitItem may be changed

                if (HitItem is BaseDropDownButton)
                {
                    BaseDropDownButton button = HitItem as BaseDropDownButton;
                    button.CloseSubMenu(true);
                }

                DraggedData data = new DraggedData();
                data.Source = this;
                data.DraggedItem = draggedItem;
                DragDropEffects effects = DragDrop.DoDragDrop(this, (object)(data), DragDropEffects.Copy | DragDropEffects.Move);
                TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();//This line cope with its parent doesn't gotton DragLeave message

                // A Move result removes the item from this toolbar after the drop; with Copy the
                // item stays.
                if (effects == DragDropEffects.Move)
                {
                    DeleteItem(draggedItem, true);
                }

                TorsaVoToolItemManager.DuringDragging = false;
                return;
            }
            else if (CanMove(e))
            {
                MovingToolBar();
                return;
            }

            if (e.LeftButton == MouseButtonState.Released)
            {
                UIElement hitItem = HitTestItem();

                // If the hovered item has not changed and neither button is hit, states and the
                // hover timer are left untouched.
                if (HitItem == hitItem && !m_AddRemoveButton.Hit && !m_CloseButton.Hit)
                {
                    return;
                }

                //Reset Button state                
                foreach (UIElement item in Children)
                {
                    if (item is FlexBaseToolItem)
                    {
                        FlexBaseToolItem flexItem = item as FlexBaseToolItem;

                        // Every other item loses its highlight and closes its submenu without
                        // focus handling, so only one item stays active.
                        if (flexItem != hitItem)
                        {
                            flexItem.Hit = false;

                            if (flexItem is BaseDropDownButton)
                            {
                                BaseDropDownButton button = flexItem as BaseDropDownButton;
                                button.CloseSubMenu(false);
                            }
                        }
                    }
                }

                HitItem = hitItem;

                // Hover timing runs only outside customization mode. With a tooltip showing, the
                // interval is a twentieth, for example 500 becomes 25.
                if (!TorsaVoToolItemManager.CustomizationMode)
                {
                    //To avoid mouse flash indicator to other item before close double drop down other, we speed up the timer in this scenario
                    if (ToolTipControl.Parent != null)
                    {
                        CreateMouseHoverTimer(m_nHoverTimerInterval / 20);
                    }
                    else
                    {
                        CreateMouseHoverTimer(m_nHoverTimerInterval);
                    }
                }
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Presses are ignored, and base handling skipped, while the toolbar is detached or
            // moving on its own.
            if (this.Parent == null || IsAnimating || IsTranslating)
            {
                return;
            }

            // The toolbar is marked focused and raised above its siblings before normal press
            // handling runs.
            IsFocused = true;
            TallaTorUtil.BringToFront(this);       
            base.OnPreviewMouseDown(e);
        }
    }
}
