/*
 * Builds a tab sheet of six customization panels, reusing any panel the docking manager already
 * holds under the same ID and creating the rest as tab pages. ReloadTabs shows either the task and
 * task group tabs or the other four, depending on TallaTorDockingManager.ShowSurfaceSlider, and
 * remembers a selected index for each mode. It runs at construction, on every ShowPanel and on the
 * frame's slider-changed event. That event is subscribed in the constructor and removed in
 * CleanUp. Closing saves customization settings, ends customization mode and frees the
 * customization info.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TallaTor;

namespace Customization.Panels
{
    [DesignTimeVisible(false)]
    internal class CustomizationSheet : TallaTor.FlexPanelTabSheet
    {
        static CustomizationSheet()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomizationSheet), new FrameworkPropertyMetadata(typeof(CustomizationSheet)));
        }

        public CustomizationSheet()
        {
            VisibleOnTasksScreen = true;
            Splitable = false;
            m_bAllowChangeChild = false;
            CreatedByTallaTorSuite = true;

            ID = TallaTorResource.CUSTOMIZATIONSHEET_ID;
            Title = "Customization";

            // Each of the six panels follows this pattern: look up an existing panel by ID first
            // so no duplicate is created, and give the tab-page style only to a panel built here.
            m_GeneralPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, TallaTorResource.GENERALPANEL_ID);
            if (m_GeneralPanel == null)
            {
                m_GeneralPanel = new GeneralPanel();
                m_GeneralPanel.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE;
            }

            m_CommandPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, TallaTorResource.COMMANDSPANEL_ID);
            if (m_CommandPanel == null)
            {
                m_CommandPanel = new CommandsPanel();
                m_CommandPanel.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE;
            }

            m_CompositecommandPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, TallaTorResource.COMPOSITECOMMANDSPANEL_ID);
            if (m_CompositecommandPanel == null)
            {
                m_CompositecommandPanel = new CompositeCommandsPanel();
                m_CompositecommandPanel.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE;
            }

            m_ToolContainerPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, TallaTorResource.TOOLCONTAINERPANEL_ID);
            if (m_ToolContainerPanel == null)
            {
                m_ToolContainerPanel = new ToolContainerPanel();
                m_ToolContainerPanel.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE;
            }

            m_TaskPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, TallaTorResource.TASKEDITORPANEL_ID);
            if (m_TaskPanel == null)
            {
                m_TaskPanel = new TaskEditorPanel();
                m_TaskPanel.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE;
            }

            m_TaskGroupPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, TallaTorResource.TASKGROUPEDITORPANEL_ID);
            if (m_TaskGroupPanel == null)
            {
                m_TaskGroupPanel = new TaskGroupEditorPanel();
                m_TaskGroupPanel.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE;
            }

            NoAnimate = true;
            AddPage(m_GeneralPanel, true);
            AddPage(m_CommandPanel, false);
            AddPage(m_CompositecommandPanel, false);
            AddPage(m_ToolContainerPanel, false);
            AddPage(m_TaskPanel, false);
            AddPage(m_TaskGroupPanel, false);

            m_GeneralPanel.ShowPanel(true);
            m_CommandPanel.ShowPanel(true);
            m_CompositecommandPanel.ShowPanel(true);
            m_ToolContainerPanel.ShowPanel(true);
            m_TaskPanel.ShowPanel(true);
            m_TaskGroupPanel.ShowPanel(true);
            NoAnimate = false;

            // This has to come after all six panels exist, because ReloadTabs reads each panel's
            // ID.
            ReloadTabs();

            // If the parent or frame is missing, nothing is subscribed, and the tabs are then
            // refreshed only from ShowPanel.
            if (TallaTorDockingManager.MDIParent != null && TallaTorDockingManager.MDIParent.MDIFrame != null)
                TallaTorDockingManager.MDIParent.MDIFrame.ShowSurfaceSliderChangedEvent += MDIFrame_ShowSurfaceSliderChangedEvent;
        }

        /// <summary>
        /// The event value is ignored, and ReloadTabs reads ShowSurfaceSlider again itself.
        /// </summary>
        protected void MDIFrame_ShowSurfaceSliderChangedEvent(object sender, ValueChangedEventArgs<bool> e)
        {
            ReloadTabs();
        }

        /// <summary>
        /// Before switching sets of tabs, the current index is saved to the slot of the other mode
        /// and this mode's slot is restored. Example: in slider mode at index 5, turning the slider
        /// off stores 5 in m_nSelectedIndex_SurfaceSliderMode and selects
        /// m_nSelectedIndex_NonSurfaceSliderMode, which is 0 if it was never set.
        /// </summary>
        protected void ReloadTabs()
        {
            if (!TallaTorDockingManager.ShowSurfaceSlider)
            {
                m_nSelectedIndex_SurfaceSliderMode = SelectedIndex;
                SetTabsAttribute(m_TaskPanel.ID, TABATTRIBUTE.TAB_INVISIBLE);
                SetTabsAttribute(m_TaskGroupPanel.ID, TABATTRIBUTE.TAB_INVISIBLE);
                SetTabsAttribute(m_GeneralPanel.ID, TABATTRIBUTE.TAB_VISIBLE);
                SetTabsAttribute(m_CommandPanel.ID, TABATTRIBUTE.TAB_VISIBLE);
                SetTabsAttribute(m_CompositecommandPanel.ID, TABATTRIBUTE.TAB_VISIBLE);
                SetTabsAttribute(m_ToolContainerPanel.ID, TABATTRIBUTE.TAB_VISIBLE);
                SelectedIndex = m_nSelectedIndex_NonSurfaceSliderMode;
            }
            else
            {
                m_nSelectedIndex_NonSurfaceSliderMode = SelectedIndex;
                SetTabsAttribute(m_GeneralPanel.ID, TABATTRIBUTE.TAB_INVISIBLE);
                SetTabsAttribute(m_CommandPanel.ID, TABATTRIBUTE.TAB_INVISIBLE);
                SetTabsAttribute(m_CompositecommandPanel.ID, TABATTRIBUTE.TAB_INVISIBLE);
                SetTabsAttribute(m_ToolContainerPanel.ID, TABATTRIBUTE.TAB_INVISIBLE);
                SetTabsAttribute(m_TaskPanel.ID, TABATTRIBUTE.TAB_VISIBLE);
                SetTabsAttribute(m_TaskGroupPanel.ID, TABATTRIBUTE.TAB_VISIBLE);
                SelectedIndex = m_nSelectedIndex_SurfaceSliderMode;
            }
        }

        #region Public Methods
        /// <summary>
        /// The handler is removed under the same guard used when it was added, so the frame no
        /// longer calls back into this sheet after cleanup.
        /// </summary>
        protected override void CleanUp()
        {
            if (TallaTorDockingManager.MDIParent != null && TallaTorDockingManager.MDIParent.MDIFrame != null)
                TallaTorDockingManager.MDIParent.MDIFrame.ShowSurfaceSliderChangedEvent -= MDIFrame_ShowSurfaceSliderChangedEvent;
            base.CleanUp();
        }

        /// <summary>
        /// The base call runs first, then the tab visibility is applied again for the current mode,
        /// and the base result is returned unchanged.
        /// </summary>
        public override bool ShowPanel(bool bShowImmediately)
        {
            bool bRet = base.ShowPanel(bShowImmediately);
            ReloadTabs();
            return bRet;
        }

        /// <summary>
        /// Settings are saved before the base close. Customization mode is turned off and the info
        /// freed only after it.
        /// </summary>
        protected override void ClosePanel(bool bUpdateSettings)
        {
            CustomizationManager.SaveSettings();

            base.ClosePanel(bUpdateSettings);
            TorsaVoToolItemManager.CustomizationMode = false;
            CustomizationManager.FreeInfo();
        }

        /// <summary>
        /// A null old parent means the sheet has just gained a parent, so it is registered as the
        /// active sheet. Any change away from an existing parent, including a move to another
        /// parent, clears the registration.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (oldParent == null)
                TorsaVoToolItemManager.CustomizationSheet = this;
            else
                TorsaVoToolItemManager.CustomizationSheet = null;
        }
        #endregion

        #region Private Data
        /// <summary>
        /// These are assigned in the constructor, either to a reused panel or to a new one, so they
        /// are non-null once construction finishes.
        /// </summary>
        private FlexPanel m_GeneralPanel = null;
        private FlexPanel m_CommandPanel = null;
        private FlexPanel m_CompositecommandPanel = null;
        private FlexPanel m_ToolContainerPanel = null;
        private FlexPanel m_TaskPanel = null;
        private FlexPanel m_TaskGroupPanel = null;

        /// <summary>
        /// Each slot holds the index selected in one mode, saved when leaving that mode. Both start
        /// at 0.
        /// </summary>
        private int m_nSelectedIndex_SurfaceSliderMode = 0;
        private int m_nSelectedIndex_NonSurfaceSliderMode = 0;

        #endregion Private Data
    }
}
