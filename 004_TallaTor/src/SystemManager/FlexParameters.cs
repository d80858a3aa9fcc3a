/*
 * Central store of layout sizes, fonts, cursors and ID counters, all static, so every control in
 * the process shares one set. It has three kinds of member. Settable auto-properties stay 0, null
 * or default until other code assigns them. Getters return fixed numbers, or sizes from private
 * static fields set once at type load. Counters hand out increasing IDs. The two split cursors are
 * loaded lazily from packed resources and cached, and nothing here validates input or raises
 * change notifications.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace TallaTor.SystemManager
{
    static public class FlexParameters
    {
        #region internal items

        /// <summary>
        /// Unset numeric values read 0 and unset FontFamily values read null, so each font group
        /// must be assigned before a reader relies on it.
        /// </summary>
        static internal double RibbonCategoryFontSize
        {
            get;
            set;
        }

        static internal Color RibbonCategoryFontColor
        {
            get;
            set;
        }

        static internal FontWeight RibbonCategoryFontWeight
        {
            get;
            set;
        }

        static internal FontStyle RibbonCategoryFontStyle
        {
            get;
            set;
        }

        static internal FontFamily RibbonCategoryFont
        {
            get;
            set;
        }

        static internal double ToolBarFontSize
        {
            get;
            set;
        }

        static internal Color ToolBarFontColor
        {
            get;
            set;
        }

        static internal FontWeight ToolBarFontWeight
        {
            get;
            set;
        }

        static internal FontStyle ToolBarFontStyle
        {
            get;
            set;
        }

        static internal FontFamily ToolBarFont
        {
            get;
            set;
        }

        static internal double TaskGroupFontSize
        {
            get;
            set;
        }

        static internal Color TaskGroupFontColor
        {
            get;
            set;
        }

        static internal FontWeight TaskGroupFontWeight
        {
            get;
            set;
        }

        static internal FontStyle TaskGroupFontStyle
        {
            get;
            set;
        }

        static internal FontFamily TaskGroupFont
        {
            get;
            set;
        }

        static internal double ToolItemIconSize
        {
            get;
            set;
        }

        static internal double ToolItemFontSize
        {
            get;
            set;
        }

        static internal Color ToolItemFontColor
        {
            get;
            set;
        }

        static internal FontWeight ToolItemFontWeight
        {
            get;
            set;
        }

        static internal FontStyle ToolItemFontStyle
        {
            get;
            set;
        }

        static internal FontFamily ToolItemFont
        {
            get;
            set;
        }

        /// <summary>
        /// Fixed-value getters like this have no setter and no backing field, so the only way to
        /// change one is to edit its return value.
        /// </summary>
        static internal double DefaultInsertedItemSymbolWidth
        {
            get
            {
                return 40.0;
            }
        }

        /// <summary>
        /// Size is a struct, so callers get a copy; changing the returned value leaves the stored
        /// 60 by 60 size untouched.
        /// </summary>
        static internal Size GoButtonSize
        {
            get
            {
                return m_szGoButtonSize;
            }
        }

        static internal double ExtendedPanelDetectHeight
        {
            get
            {
                return 10;
            }
        }

        static internal double DragScrollingDistance
        {
            get
            {
                return 25;
            }
        }
        #endregion

        #region public items

        static public double DesignTimeSurfaceSliderBorder
        {
            get
            {
                return 10;
            }
        }

        static public Size DefaultDocumentSizeDuringDesignTime
        {
            get
            {
                return m_szDefaultDocumentSizeDuringDesignTime;
            }
        }

        /// <summary>
        /// Public and settable, and also the input to LargeTaskButtonWidth, so a change here shows
        /// up in that derived width on its next read.
        /// </summary>
        public static double SmallTaskButtonWidth
        {
            get;
            set;
        }

        /// <summary>
        /// Derived on every read rather than stored: two small widths plus one gap. For example,
        /// SmallTaskButtonWidth 40 and TaskButtonGap 4 give 84. It follows later changes to either
        /// setting, and since both start at 0 it reads 0 until they are assigned.
        /// </summary>
        static public double LargeTaskButtonWidth
        {
            get
            {
                return SmallTaskButtonWidth * 2 + TaskButtonGap;
            }
        }

        static public double TaskGroupHeaderHeight
        {
            get;
            set;
        }

        static public double TasksGroupStartOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Enters LargeTaskButtonWidth once, added after the small width is doubled.
        /// </summary>
        static public double TaskButtonGap
        {
            get;
            set;
        }

        static public double TasksGroupGap
        {
            get;
            set;
        }

        static public double TasksPanelAddGroupButtonWidth
        {
            get
            {
                return 120;
            }
        }

        public static double SurfaceSliderHeaderHeight
        {
            get;
            set;
        }

        public static double SurfaceSliderFooterHeight
        {
            get;
            set;
        }
        #endregion

        #region for development

        static internal double PrecisionTol
        {
            get
            {
                return 0.001;
            }
        }

        static internal double MinimumToolBarVirtualPageWidth
        {
            get
            {
                return 30;
            }
        }

        /// <summary>
        /// The only setter here backed by an explicit field; it starts at 0 and accepts any value,
        /// negative included.
        /// </summary>
        static internal double TableStyleRightEdgeMargin
        {
            get
            {
                return m_dTableStyleRightEdgeMargin;
            }
            set
            {
                m_dTableStyleRightEdgeMargin = value;
            }
        }
       
        internal static double MinExtendedPanelVisibleWidth
        {
            get
            {
                return 20;
            }
        }
 
        internal static int BorderBrushThickness
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// TabCloseButton reads this as both the due time and the period of its animation timer, in
        /// milliseconds.
        /// </summary>
        internal static int RefreshingAnimationInterval
        {
            get
            {
                return 15;
            }
        }

        static internal double DropDownButtonSymbolSize
        {
            get
            {
                return 5;
            }
        }

        static internal double RibbonCategorySeparatorWidth
        {
            get
            {
                return 2;
            }
        }

        static internal double ScrollBarThickness
        {
            get
            {
                return 16;
            }
        }

        static internal double ComboBoxDropDownButtonThickness
        {
            get
            {
                return 12;
            }
        }

        static internal double SplitDropDownButtonThickness
        {
            get
            {
                return  11;
            }
        }

        /// <summary>
        /// On first read this opens the cursor resource in the TallaTor assembly and builds the
        /// Cursor; later reads return that same cached instance.
        /// </summary>
        static internal Cursor HSplitCursor
        {
            get
            {
                if (m_HSplitCursor == null)
                {
                    Uri resourceLocater = new Uri("pack://application:,,,/TallaTor;component/Resource/splitv.cur", UriKind.Absolute);
                    // GetResourceStream resolves the pack URI against the application's resources,
                    // and the Cursor is built from the returned stream.
                    System.Windows.Resources.StreamResourceInfo streamInfo = Application.GetResourceStream(resourceLocater);

                    m_HSplitCursor = new Cursor(streamInfo.Stream);
                }
                return m_HSplitCursor;
            }
        }

        static internal Cursor VSplitCursor
        {
            get
            {
                if (m_VSplitCursor == null)
                {
                    Uri resourceLocater = new Uri("pack://application:,,,/TallaTor;component/Resource/splith.cur", UriKind.Absolute);
                    System.Windows.Resources.StreamResourceInfo streamInfo = Application.GetResourceStream(resourceLocater);

                    m_VSplitCursor = new Cursor(streamInfo.Stream);
                }
                return m_VSplitCursor;
            }
        }

        static internal int MaxAnimationSteps
        {
            get;
            set;
        }

        internal static int ToolBarAddRemoveButtonSize
        {
            get
            {
                return 12;
            }
        }

        internal static int ToolBarGripSize
        {
            get
            {
                return 8;
            }
        }
        #region ids

        /// <summary>
        /// Peeks at the value the next Get call will hand out, without consuming it.
        /// </summary>
        static internal long NextRibbonMenuCategoryID
        {
            get
            {
                return m_nNextRibbonMenuCategoryID;
            }
        }

        /// <summary>
        /// Post-increment: returns the current value, then advances it, so the first call returns
        /// 10000002 and the next returns 10000003. IDs from one counter do not repeat unless the
        /// long overflows.
        /// </summary>
        static internal long GetNextRibbonMenuCategoryID()
        {
            return m_nNextRibbonMenuCategoryID++;
        }

        /// <summary>
        /// Only ever raises the counter, because Math.Max keeps the larger value. Set(10000051) on
        /// a counter at 10000005 moves it to 10000051, while Set(5) leaves it unchanged. Raising it
        /// past IDs already in use keeps later Get calls from returning them.
        /// </summary>
        static internal void SetNextRibbonMenuCategoryID(long nNextID)
        {
            m_nNextRibbonMenuCategoryID = Math.Max(nNextID, m_nNextRibbonMenuCategoryID);
        }

        static internal long NextRibbonMenuStripID
        {
            get
            {
                return m_nNextRibbonMenuStripID;
            }
        }

        static internal long GetNextRibbonMenuStripID()
        {
            return m_nNextRibbonMenuStripID++;
        }

        static internal void SetNextRibbonMenuStripID(long nNextID)
        {
            m_nNextRibbonMenuStripID = Math.Max(nNextID, m_nNextRibbonMenuStripID);
        }

        static internal long NextTaskGroupID
        {
            get
            {
                return m_nNextTaskGroupID;
            }
        }

        /// <summary>
        /// Same hand-out and raise-only pattern as the ribbon category counter. Each counter is
        /// separate, so a task group and a toolbar can receive the same number.
        /// </summary>
        static internal long GetNextTaskGroupID()
        {
            return m_nNextTaskGroupID++;
        }

        static internal void SetNextTaskGroupID(long nNextID)
        {
            m_nNextTaskGroupID = Math.Max(nNextID, m_nNextTaskGroupID); 
        }
 
        static internal long NextToolItemID
        {
            get
            {
                return m_nNextToolItemID;
            }
        }

        static internal long GetNextToolItemID()
        {
            return m_nNextToolItemID++;
        }

        static internal void SetNextToolItemID(long nNextID)
        {
            m_nNextToolItemID = Math.Max(nNextID, m_nNextToolItemID);
        }

        static internal long NextPresentationContainerID
        {
            get
            {
                return m_nNextPresentationContainerID;
            }
        }

        static internal long GetNextPresentationContainerID()
        {
            return m_nNextPresentationContainerID++;
        }

        static internal void SetNextPresentationContainerID(long nNextID)
        {
            m_nNextPresentationContainerID = Math.Max(nNextID, m_nNextPresentationContainerID);
        }

        static internal long NextContextMenuID
        {
            get
            {
                return m_nNextContextMenuID;
            }
        }

        static internal long GetNextContextMenuID()
        {
            return m_nNextContextMenuID++;
        }

        static internal void SetNextContextMenuID(long nNextID)
        {
            m_nNextContextMenuID = Math.Max(nNextID, m_nNextContextMenuID);
        }

        static internal long NextFlexMenuID
        {
            get
            {
                return m_nNextFlexMenuID;
            }
        }

        static internal long GetNextFlexMenuID()
        {
            return m_nNextFlexMenuID++;
        }

        static internal void SetNextFlexMenuID(long nNextID)
        {
            m_nNextFlexMenuID = Math.Max(nNextID, m_nNextFlexMenuID);
        }

        static internal long NextRibbonMenuID
        {
            get
            {
                return m_nNextRibbonMenuID;
            }
        }

        static internal long GetNextRibbonMenuID()
        {
            return m_nNextRibbonMenuID++;
        }

        static internal void SetNextRibbonMenuID(long nNextID)
        {
            m_nNextRibbonMenuID = Math.Max(nNextID, m_nNextRibbonMenuID);
        }

        static internal long NextToolbarID
        {
            get
            {
                return m_nNextToolbarID;
            }
        }

        static internal long GetNextToolbarID()
        {
            return m_nNextToolbarID++;
        }

        static internal void SetNextToolbarID(long nNextID)
        {
            m_nNextToolbarID = Math.Max(nNextID, m_nNextToolbarID);
        }

        static internal long NextCustomizationCommandID
        {
            get
            {
                return m_nNextCustomizationCommandID;
            }
        }

        static internal long GetNextCustomizationCommandID()
        {
            return m_nNextCustomizationCommandID++;
        }

        /// <summary>
        /// Last of ten counters; all follow the same Next, Get and Set trio and differ only in the
        /// field they touch.
        /// </summary>
        static internal void SetNextCustomizationCommandID(long nNextID)
        {
            m_nNextCustomizationCommandID = Math.Max(nNextID, m_nNextCustomizationCommandID);
        }
        #endregion

        #region sizes

        static internal int PanelBorderWidth
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Tab and bar sizes are fixed at type load and exposed read-only; each read returns a
        /// struct copy, so no caller can resize them for others.
        /// </summary>
        static internal Size DocumentTabItemSize
        {
            get
            {
                return m_szDocumentTabItemSize;
            }
        }

        static internal Size PanelTabItemSize
        {
            get
            {
                return m_szPanelTabItemSize;
            }
        }

        static internal Size AutoHidenTabItemSize
        {
            get
            {
                return m_szAutoHidenTabItemSize;
            }
        }

        static internal Size MinimizedDocumentBarSize
        {
            get
            {
                return m_szMinimizedDocumentBarSize;
            }
        }

        /// <summary>
        /// Unlike the neighbouring sizes, this one is settable and starts as a zero Size.
        /// </summary>
        static internal Size MinimizedDocumentViewSize
        {
            get;
            set;
        }

        /// <summary>
        /// Computed once from the 123 by 34 minimum document size plus 2 in each direction, giving
        /// 125 here and 36 for the height.
        /// </summary>
        static internal int MinimumDocumentWidth
        {
            get
            {
                return m_nMinimumDocumentWidth;
            }
        }

        static internal int MinimumDocumentHeight
        {
            get
            {
                return m_nMinimumDocumentHeight;
            }
        }

        static internal int CursorHotSpot
        {
            get
            {
                return 10;
            }
        }

        static public Size DefaultToolBarButtonSize
        {
            get
            {
                return m_szDefaultToolBarButtonSize;
            }
        }

        /// <summary>
        /// These control sizes are settable auto-properties and read as 0 by 0 until assigned.
        /// </summary>
        static internal Size TextBoxSize
        {
            get;
            set;
        }

        static public Size ComboBoxSize
        {
            get;
            set;
        }

        static internal Size SliderSize
        {
            get;
            set;
        }

        static internal Size ExtendedPanelSize
        {
            get;
            set;
        }

        static public Size EmptyToolItemContainerSize
        {
            get
            {
                return m_szEmptyToolItemContainerSize;
            }
        }

        /// <summary>
        /// Settable and 0 until assigned, separate from the fixed ScrollBarThickness of 16.
        /// </summary>
        static internal double ViewScrollBarLength
        {
            get;
            set;
        }
        #endregion

        #endregion

        #region ids

        /// <summary>
        /// Counters start at two values: tool items and presentation containers at 1000000001, the
        /// other eight at 10000002. Counters are independent, so the eight that share a start
        /// produce overlapping numbers.
        /// </summary>
        static long m_nNextToolItemID = 1000000001;
        static long m_nNextPresentationContainerID = 1000000001;
        static long m_nNextFlexMenuID = 10000002;
        static long m_nNextContextMenuID = 10000002;
        static long m_nNextRibbonMenuID = 10000002;
        static long m_nNextToolbarID = 10000002;
        static long m_nNextCustomizationCommandID = 10000002;
        static long m_nNextRibbonMenuCategoryID = 10000002;
        static long m_nNextRibbonMenuStripID = 10000002;
        static long m_nNextTaskGroupID = 10000002;

        #endregion

        #region sizes

        /// <summary>
        /// Static initialisers run in textual order, so this field must stay above the two that
        /// derive from it. Moved below them, they would read a zero Size and both become 2 instead
        /// of 125 and 36.
        /// </summary>
        static Size m_szMinimumDocumentSize = new Size(123, 34);
        static Size m_szDefaultDocumentSizeDuringDesignTime = new Size(300,400);
        static Size m_szMinimizedDocumentBarSize = new Size(180,32);
        static Size m_szDocumentTabItemSize = new Size(135,26);
        static Size m_szPanelTabItemSize = new Size(110, 23);
        static Size m_szAutoHidenTabItemSize = new Size(110,18);

        /// <summary>
        /// The (int) cast truncates any fraction before 2 is added: 123 becomes 125, and 34 becomes
        /// 36 on the next line.
        /// </summary>
        static int m_nMinimumDocumentWidth = (int)m_szMinimumDocumentSize.Width + 2;
        static int m_nMinimumDocumentHeight = (int)m_szMinimumDocumentSize.Height + 2;

        #endregion

        #region cursors

        /// <summary>
        /// Both start null, which tells the cursor getters to load their resource on first access.
        /// </summary>
        static Cursor m_HSplitCursor = null;
        static Cursor m_VSplitCursor = null;

        #endregion

        #region view

        /// <summary>
        /// Returned by DefaultToolBarButtonSize; there is no setter, so it stays 50 by 20 for the
        /// life of the process.
        /// </summary>
        static Size m_szDefaultToolBarButtonSize = new Size(50, 20);

        static Size m_szEmptyToolItemContainerSize = new Size(250,40);

        static Size m_szGoButtonSize = new Size(60,60);

        static double m_dTableStyleRightEdgeMargin = 0;

        #endregion

        #region fonts

        static FontFamily m_DefaultTabFont = SystemFonts.MenuFontFamily;

        #endregion

    }
}
