namespace TallaTor
{
        using System;
        using System.Windows.Controls;
        using System.Xml.Serialization;

        /// <summary>
        /// Represents custom settings to your DropDownMenu.
        /// <para>Note: This class implements the IComparable interface and, therefore,
        /// allows settings objects to be compared by their ID.</para>
        /// </summary>
        [Serializable]
        public class DropDownMenuSettings : IComparable<DropDownMenuSettings>
        {
                private string m_csTitle;//Title
                private bool m_bLoaded = false;
                private bool m_bCreatedByTallaTorSuite;
                /// <summary>
                /// No default array is created, so ItemIDs is null until it is assigned.
                /// </summary>
                private long[] m_lsItemIDs;//ItemIDs
                private TSITEM_MODE m_nCreatedMode;//CreatedMode
                /// <summary>
                /// ID starts at -1, so an unassigned menu sorts before menus with non-negative IDs.
                /// </summary>
                private long m_nID = -1;//ID

                /// <summary>
                /// Constructs a new settings object.
                /// </summary>
                public DropDownMenuSettings() { }

                /// <summary>
                /// Compares the ID of this object with the ID of another one.
                /// </summary>
                /// <param name="settings">
                /// DropDownMenuSettings object.
                /// </param>
                /// <returns>The result of the comparison
                /// between two DropDownMenuSettings objects, where:
                /// <para>Less than zero indicates that
                /// this object's ID is less than the ID of the <paramref name="settings"/> object.</para>
                /// <para>Zero indicates the same ID.</para>
                /// <para>Greater than zero indicates this object's ID is greater
                /// than the ID of the <paramref name="settings"/> object.</para></returns>
                public int CompareTo(DropDownMenuSettings settings) { return m_nID.CompareTo(settings.ID); }


                /// <summary>
                /// Gets or sets a value that indicates whether a DropDownMenu
                /// is bound to the TallaTorSuite.
                /// </summary>
                public bool CreatedByTallaTorSuite
                {
                        get { return m_bCreatedByTallaTorSuite; }
                        set { m_bCreatedByTallaTorSuite = value; }
                }

                /// <summary>
                /// Gets or sets whether the DropDownMenu has been loaded.
                /// </summary>
                public bool Loaded
                {
                        get { return m_bLoaded; }
                        set { m_bLoaded = value; }
                }

                /// <summary>
                /// Gets or sets the DropDownMenu ID.
                /// </summary>
                public long ID { get { return m_nID; } set { m_nID = value; } }

                /// <summary>
                /// Gets or sets the DropDownMenu Title.
                /// </summary>
                public string Title { get { return m_csTitle; } set { m_csTitle = value; } }

                /// <summary>
                /// Gets or sets the item IDs contained in the DropDownMenu.
                /// </summary>
                public long[] ItemIDs
                {
                        get { return m_lsItemIDs; }
                        set { m_lsItemIDs = value; }
                }

                /// <summary>
                /// Gets or sets the Mode in which the DropDownMenu was created.
                /// </summary>
                public TSITEM_MODE CreatedMode
                {
                        get { return m_nCreatedMode; }
                        set
                        {
                                // Assigning the current mode does nothing.
                                if(m_nCreatedMode == value)//if new mode is the same as the old one, return
                                {
                                        return;
                                }

                                m_nCreatedMode = value;
                                // The field is updated first, so the check below sees the new
                                // mode.
                                if (m_nCreatedMode == TSITEM_MODE.FLY && TallaTorUtil.IsCustomCreated(m_nCreatedMode))
                                {
                                        var defaultSettings = TallaTorDockingManager.MDIParent.Settings;
                                }
                        }
                }
        }

        /// <summary>
        /// Inheritance of Expander that overrides OnCollapsed or OnExpanded.
        /// </summary>
        [System.ComponentModel.DesignTimeVisibleAttribute(true)]
        public class FlexExpander : Expander
        {
                /// <summary>
                /// Constructs a new Expander that overrides OnCollapsed or OnExpanded.
                /// </summary>
                public FlexExpander() { }

                /// <summary>
                /// Gets the flag that indicates whether the control is in DesignMode.
                /// </summary>
                [System.ComponentModel.DesignerSerializationVisibilityAttribute(
                        System.ComponentModel.DesignerSerializationVisibility.Hidden)]
                protected internal bool DesignMode
                {
                        // This uses WPF's designer attached property, which is true when the
                        // control is hosted in a visual designer.
                        get { return System.ComponentModel.DesignerProperties.GetIsInDesignMode(this); }
                }

                /// <summary>
                /// Gets the Bounds of the control.
                /// </summary>
                public virtual System.Windows.Rect Bounds
                {
                        // This returns the slot from the last layout pass, relative to the parent.
                        // It is empty before the first layout.
                        get { return System.Windows.Controls.Primitives.
                                LayoutInformation.GetLayoutSlot(this); }
                }

                /// <summary>
                /// Occurs when the Expander is collapsed.
                /// </summary>
                protected override void OnCollapsed()
                {
                        base.OnCollapsed();

                        // At design time no refresh is started, so the designer never touches
                        // TallaTorDockingManager.MDIParent.
                        if (DesignMode) { return; }
                        // A new thread is started on every toggle. It only posts the refresh to
                        // the UI dispatcher.
                        System.Threading.Thread threadRefreshParent =
                                new System.Threading.Thread(new
                                System.Threading.ThreadStart(RefreshParentThreadProc));
                        threadRefreshParent.Start();
                }

                /// <summary>
                /// Occurs when the Expander is expanded.
                /// </summary>
                protected override void OnExpanded()
                {
                        base.OnExpanded();

                        if (DesignMode) { return; }
                        System.Threading.Thread threadRefreshParent =
                                new System.Threading.Thread(new
                                System.Threading.ThreadStart(RefreshParentThreadProc));
                        threadRefreshParent.Start();
                }

                /// <summary>
                /// Method to act when refreshing the parent of an Expander.
                /// </summary>
                internal void RefreshParentThreadProc()
                {
                        // The critical region tells the host that an abort here could affect more
                        // than this thread.
                        System.Threading.Thread.BeginCriticalRegion();

                        // All UI access must be marshaled to the UI thread.
                        TallaTorDockingManager.MDIParent.Dispatcher.
                                BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                                (Action)(() =>
                                {
                                        // This runs on MDIParent's dispatcher at Send priority, so
                                        // MDIParent must be set when an expander toggles outside
                                        // design mode.
                                        RefreshParent(this);
                                }));
                        System.Threading.Thread.EndCriticalRegion();
                }

                /// <summary>
                /// Refresh parent of an Expander.
                /// </summary>
                /// <param name="expander">An Expander instance.</param>
                internal static void RefreshParent(FlexExpander expander)
                {
                        // The refresh goes through the expander's ascendants rather than the
                        // expander alone.
                        TallaTorUtil.RefreshAscendants(expander);
                }
        }
}
