/*
 * Gathers layout sizes, control id ranges, a sentinel integer and a numeric tolerance as public
 * const fields with no behaviour, so each value is compiled into its callers.
 */
namespace TallaTor
{
    public class FlexConstants
    {
        public const int m_nMenuItemEmptySpace = 16;
        public const int m_nSplitterWidth = 3;
        public const int m_nMargin = 5;
        /// <summary>
        /// This equals int.MinValue, so it cannot collide with a positive size or id. Negating it
        /// in unchecked arithmetic gives the same value back.
        /// </summary>
        public const int m_nInvalidInteger = -2147483648;
        public const int m_nButtonSpace = 1;
        public const int m_nTabSheetCaptionEmptySpace = 10;
        public const int m_nTabItemWidth = 120;
        public const int m_nBorderWidth = 2;
        public const int m_nPadding = 3;
        public const int m_nDefaultPaneWidth = 200;
        public const int m_nDefaultPaneHeight = 300;
        public const int m_nDockingSideBarWidth = 24;
        public const int m_nDockingSideBarHeight = 100;
        public const int m_nDefaultWindowWidth = 250;
        public const int m_nDefaultWindowHeight = 350;
        public const double m_dTolerance = 0.0002;
        public const int m_nToolbarButtonWidth = 12;
        public const int m_nMinToolBarLength = 50;
        public const int m_nMinToolBarWidth = 25;
        /// <summary>
        /// The three id ranges are reserved 0 to 1000, user-defined 1001 to 10000000, and
        /// custom-defined 10000001 to 1000000000. Each range starts one past the end of the
        /// previous one, so they meet without overlapping.
        /// </summary>
        public const int m_nUserDefinedControlStartID = 1001;
        public const int m_nUserDefinedControlEndID = 10000000;
        public const int m_nCustomDefinedControlStartID = 10000001;
        public const int m_nCustomDefinedControlEndID = 1000000000;
        public const int m_nReservedControlStartID = 0;
        public const int m_nReservedControlEndID = 1000;
        public const int m_nFormCaptionButtonWidth = 28;
        public const int m_nFormCaptionButtonHeight = 18;
        public const int m_nFormCaptionDropDownButtonWidth = 18;
        public const int m_nMaxToolTipWidth = 350;
        public const int m_nToolTipVerticalWhiteSpace = 12;
        public const int m_nDockingSymbolWidth = 48;
        public const int m_nDockingSymbolHeight = 30;
        public const int m_nVirtualTabItemWidth = 60;
        public const int m_nDockedToolbarCaptionHeight = 18;
        public const int m_nSyronixSystemButtonWidth = 48;
        public const int m_nTabLeftMargin = 20;
        public const int m_nTabRightMargin = 15;
        public const int m_nSmallTabButtonWidth = 12;
        public const int m_nTabHeight = 25;
        public const int m_nTabCaptionHeight = 18;
    }
}
