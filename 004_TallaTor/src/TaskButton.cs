/*
 * A tile-style task button for a WPF toolbar surface. It sizes itself from its ButtonType and
 * shows a hover border and a centred GoButton. When clicked, it starts worker threads that marshal
 * a screen switch, command execution and centring of a linked view back to the main window's
 * dispatcher. A button built from another TaskButton is a clone: it forwards ButtonType, ViewID,
 * ClickToSwitchScreen, Text and click handling to that original, and renders the original's first
 * child as its own content. When ownership is lost, a non-cloned button is parked in the task
 * panel's TaskButtonsInventory, and it is taken out again when an owner is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.ComponentModel;
using System.Threading;
using TallaTor.MathUtil;
using Microsoft.Windows.Design.Interaction;
using TallaTor.ToolCustomizationSettings;

namespace TallaTor
{
    /// <summary>
    /// Visible to the designer toolbox. DesignMode is checked throughout so that designer instances
    /// skip ownership tracking and parent checks.
    /// </summary>
    [Microsoft.Windows.Design.ToolboxBrowsable(true)]
    [DesignTimeVisible(true)]
    [ToolboxItem(true)]
    public class TaskButton : FlexToolBarBaseButton
    {
        public event ClickEventhandler ClickEvent;
        /// <summary>
        /// Declared with new, so it hides a base member of the same name. All reads and writes in
        /// this class go through this registration.
        /// </summary>
        protected static readonly new DependencyProperty ButtonTypeProperty;

        /// <summary>
        /// Stores the ID of the linked document. -1 means no linked view, and RaiseClickEvent,
        /// ScrollViewToCenter and SwitchScreen all test for that value.
        /// </summary>
        protected static readonly DependencyProperty ViewIdentityProperty;
        protected static readonly DependencyProperty ClickToSwitchScreenProperty;

        /// <summary>
        /// Created once and reused. Hit adds it as a child only while the mouse hovers over an
        /// enabled button. Measure and arrange size it only while its Parent is this button.
        /// </summary>
        private GoButton m_GoButton = new GoButton();
        /// <summary>
        /// NaN marks an unset position. DoAnimation does nothing until both points are set, and
        /// ResetAnimationInformation returns them to NaN.
        /// </summary>
        private Point m_ptStartAnimationPos = new Point(Double.NaN, Double.NaN);
        private Point m_ptEndAnimationPos = new Point(Double.NaN, Double.NaN);

        /// <summary>
        /// Clone constructor. It copies the original's type and listens to the original's size and
        /// ownership events, so the clone's TaskGroup refreshes when the original resizes. Destroy
        /// removes both handlers.
        /// </summary>
        internal TaskButton(TaskButton originalButton) : base(originalButton)
        {
            ButtonType = originalButton.ButtonType;
            // Handlers are added to the original, not to this clone. Destroy must detach them, or
            // the original keeps this clone alive and keeps calling into it.
            originalButton.SizeChanged += new SizeChangedEventHandler(OriginalButton_SizeChanged);
            originalButton.OwnershipChangedEvent += new OwnershipButtonChangedEventHandler(TaskButton_OwnershipChangedEvent);
        }

        public TaskButton(TaskButtonType nButtonType)
        {
            ButtonType = nButtonType;
        }

        public TaskButton()
        {
        }

        /// <summary>
        /// Registers the dependency properties once for the type, and points the default style key
        /// at TaskButton so its own style is looked up instead of the base class style.
        /// </summary>
        static TaskButton()
        {
            // ButtonType defaults to SMALL. Its change callback recomputes the size through
            // UpdateSize, so setting the property resizes the button.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TaskButton), new FrameworkPropertyMetadata(typeof(TaskButton)));

            ButtonTypeProperty =
                 DependencyProperty.Register("ButtonType", typeof(TaskButtonType), typeof(TaskButton),
                 new PropertyMetadata(TaskButtonType.SMALL, TaskButtonTypeChangedEvent));

            ViewIdentityProperty = DependencyProperty.Register("ViewD", typeof(long), typeof(TaskButton),
                new PropertyMetadata(-1L));

            ClickToSwitchScreenProperty = DependencyProperty.Register("ClickToSwitchScreen", typeof(bool), typeof(TaskButton),
                new PropertyMetadata(true));
        }

        /// <summary>
        /// Undoes the subscriptions made in Initialize and in the clone constructor. base.Destroy
        /// runs first, and the unsubscriptions follow.
        /// </summary>
        public override void Destroy(bool bForced)
        {
            base.Destroy(bForced);
            // Removing a freshly constructed delegate works because delegate equality compares
            // target and method, so this matches the handler added in Initialize.
            SizeChanged -= new SizeChangedEventHandler(TaskButton_SizeChanged);

            if (OriginalButton != null)
            {
                OriginalButton.SizeChanged -= new SizeChangedEventHandler(OriginalButton_SizeChanged);
                OriginalButton.OwnershipChangedEvent -= new OwnershipButtonChangedEventHandler(TaskButton_OwnershipChangedEvent);
            }

            // The ownership handler was subscribed to this button only when it is not a clone (see
            // Initialize), so only that case is unsubscribed here.
            if (IsClonedItem == false)
            {
                OwnershipChangedEvent -= new OwnershipButtonChangedEventHandler(TaskButton_OwnershipChangedEvent);
            }
        }

        /// <summary>
        /// Keeps unowned buttons in the task panel inventory. A non-null new owner removes the
        /// button from the inventory. A null owner detaches it from its current parent and adds it
        /// to the inventory. It silently does nothing until the main surface slider, tasks panel
        /// and inventory all exist.
        /// </summary>
        protected void TaskButton_OwnershipChangedEvent(Object sender, ValueChangedEventArgs<Object> e)
        {
            // 如果是複製的項目,更新自己的狀態,然後離開
            if (IsClonedItem == true)
            {
                Refresh();
                return;
            }
            else if (TallaTorDockingManager.MDIParent.MainSurfaceSlider == null ||
                 TallaTorDockingManager.MDIParent.MainSurfaceSlider.TasksPanel == null ||
                TallaTorDockingManager.MDIParent.MainSurfaceSlider.TasksPanel.TaskButtonsInventory == null)
                return;

            // The button now has an owner, so it must not also sit in the inventory. A WPF element
            // can have only one logical parent.
            if (e.NewValue != null)
            {
                if (TallaTorDockingManager.MDIParent.MainSurfaceSlider.TasksPanel.TaskButtonsInventory.Children.Contains(this) == true)
                    TallaTorDockingManager.MDIParent.MainSurfaceSlider.TasksPanel.TaskButtonsInventory.Children.Remove(this);
            }
            else
            {
                // DisConnectFromParent must run before Add, because adding an element that still
                // has a parent throws in WPF.
                if (TallaTorDockingManager.MDIParent.MainSurfaceSlider.TasksPanel.TaskButtonsInventory.Children.Contains(this) == false)
                {
                    TallaTorUtil.DisConnectFromParent(this);

                    TallaTorDockingManager.MDIParent.MainSurfaceSlider.TasksPanel.TaskButtonsInventory.Children.Add(this);
                }
                // Width and Height here are the type-derived sizes from MeasureSize, so the parked
                // button is laid out at its nominal size at the origin.
                Arrange(new Rect(0, 0, Width, Height));
            }
        }

        /// <summary>
        /// Clears Text, hooks SizeChanged for TaskGroup refresh, and tracks ownership only for
        /// real, non-designer buttons. The base initialization runs last, after these hooks are in
        /// place.
        /// </summary>
        protected override void Initialize()
        {
            Text = null;

            SizeChanged += new SizeChangedEventHandler(TaskButton_SizeChanged);

            if (!DesignMode && !IsClonedItem)
            {
                OwnershipChangedEvent += new OwnershipButtonChangedEventHandler(TaskButton_OwnershipChangedEvent);
            }

            base.Initialize();
        }

        /// <summary>
        /// Re-clones the theme brushes first, so the animation blend starts from the new theme. It
        /// then re-applies the size, because sizing parameters may differ per theme.
        /// </summary>
        protected override void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            SetDefaultBackground();
            UpdateSize();
            Refresh();
            InvalidateVisual();
            base.Resource_ThemeChanged(sender, e);
        }


        /// <summary>
        /// Any resize of a button inside a TaskGroup makes the group refresh, so the group's layout
        /// follows the button's type.
        /// </summary>
        protected void TaskButton_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.Parent is TaskGroup)
            {
                TaskGroup group = (TaskGroup)this.Parent;
                group.Refresh();
            }
        }

        /// <summary>
        /// Raised by the original button on a clone. It refreshes the clone's group just as a
        /// resize of the clone would.
        /// </summary>
        protected void OriginalButton_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.Parent is TaskGroup)
            {
                TaskGroup group = (TaskGroup)this.Parent;
                group.Refresh();
            }
        }

        [Category("Identity"),
        Bindable(true),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]

        public TaskButtonType ButtonType
        {
            // Resolution order: an original TaskButton's type wins, then a ButtonType from
            // customization settings for this ID, then the dependency property. A value written
            // through the setter is therefore not returned while either override exists.
            get
            {
                if (OriginalButton != null && OriginalButton is TaskButton)
                {
                    TaskButton taskButton = OriginalButton as TaskButton;
                    return taskButton.ButtonType;
                }

                TaskButtonCustomizationSettings settings = null;
                // Customization settings are looked up by ID, and a null ButtonType in them means
                // "not customized", so the local value is used.
                if (TorsaVoToolItemManager.GetTaskButtonCustomizationSettingByID(ID, ref settings) == true)
                {
                    if (settings.ButtonType != null)
                        return settings.ButtonType.Value;
                }

                return (TaskButtonType)GetValue(ButtonTypeProperty);
            }
            set
            {
                SetValue(ButtonTypeProperty, value);
            }
        }

        [Category("Identity"),
        Bindable(true),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public virtual Int64 ViewID
        {
            get
            {
                // Clones always report the original's view, so clicking a clone centres the same
                // document.
                if (OriginalButton != null && OriginalButton is TaskButton)
                {
                    TaskButton taskButton = OriginalButton as TaskButton;
                    return taskButton.ViewID;
                }

                return (Int64)GetValue(ViewIdentityProperty);
            }
            set
            {
                SetValue(ViewIdentityProperty, value);
            }
        }

        /// <summary>
        /// Ignores the base result and returns the whole available size. It sizes the hover border
        /// to GetBorder's rectangle and the GoButton to its configured size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            base.MeasureOverride(availableSize);

            Rect rec = GetBorder();
            // GetBorder can return an empty rect after its negative inflations. Assigning an empty
            // rect's infinite-negative size would throw, so that case keeps the previous border
            // size.
            if (rec.IsEmpty == false)
            {
                m_Border.Width = rec.Width;
                m_Border.Height = rec.Height;
            }

            if (m_GoButton.Parent == this)
            {
                m_GoButton.Width = SystemManager.FlexParameters.GoButtonSize.Width;
                m_GoButton.Height = SystemManager.FlexParameters.GoButtonSize.Height;
            }

            return availableSize;
        }

        /// <summary>
        /// Marks the button as having passed its first measure, then places the border at
        /// GetBorder's rectangle and centres the GoButton.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            TallaTorUtil.SetPassInitialMeasure(this, true);
            base.ArrangeOverride(finalSize);

            if (m_Border.Parent != null)
            {
                Rect rect = GetBorder();
                if (rect.IsEmpty == false)
                {
                    m_Border.Arrange(rect);
                }
            }

            if (m_GoButton.Parent == this)
            {
                // Centres using the type-derived Width and Height. For example, an 80 by 80 button
                // with a 24 by 24 GoButton gives the rect (28, 28, 24, 24).
                Rect rect1 = new Rect((this.Width - m_GoButton.Width) / 2.0f, (this.Height - m_GoButton.Height) / 2.0f, m_GoButton.Width, m_GoButton.Height);
                m_GoButton.Arrange(rect1);
            }

            return finalSize;
        }

        /// <summary>
        /// Static dependency property callback. It forwards to the virtual instance method so
        /// derived buttons can extend the reaction to a type change.
        /// </summary>
        private static void TaskButtonTypeChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender is TaskButton) == false)
                return;

            TaskButton button = sender as TaskButton;
            button.TaskButtonTypeChangedEvent();
        }

        protected virtual void TaskButtonTypeChangedEvent()
        {
            UpdateSize();
        }

        /// <summary>
        /// Walks logical parents upward until it finds a SurfaceSlider, or returns null at the
        /// root. Each intermediate parent is cast to FrameworkElement to reach its Parent.
        /// </summary>
        private SurfaceSlider SurfaceSlider
        {
            get
            {
                DependencyObject tempParent = this.Parent;
                while (tempParent != null)
                {
                    if (tempParent is SurfaceSlider)
                        return tempParent as SurfaceSlider;
                    tempParent = ((FrameworkElement)tempParent).Parent;
                }
                return null;
            }
        }

        /// <summary>
        /// Writes the type-derived size into the base Width and Height through the protected
        /// setters, which raises the size change events, and clears the margin. The mapping must
        /// stay identical to MeasureSize, because the public Width and Height getters read from
        /// MeasureSize.
        /// </summary>
        internal void UpdateSize()
        {
            InvalidateMeasure();
            switch (ButtonType)
            {
                case TaskButtonType.SMALL:
                    Width = SystemManager.FlexParameters.SmallTaskButtonWidth;
                    // Both dimensions use the width parameters. SMALL is a small square, the
                    // MEDIUM types are one small and one large side, and LARGE or any unknown
                    // value is a large square.
                    Height = SystemManager.FlexParameters.SmallTaskButtonWidth;
                    break;
                case TaskButtonType.VERTICAL_MEDIUM:
                    Width = SystemManager.FlexParameters.SmallTaskButtonWidth;
                    Height = SystemManager.FlexParameters.LargeTaskButtonWidth;
                    break;
                case TaskButtonType.HORIZONTAL_MEDIUM:
                    Width = SystemManager.FlexParameters.LargeTaskButtonWidth;
                    Height = SystemManager.FlexParameters.SmallTaskButtonWidth;
                    break;
                case TaskButtonType.LARGE:
                default:
                    Width = SystemManager.FlexParameters.LargeTaskButtonWidth;
                    Height = SystemManager.FlexParameters.LargeTaskButtonWidth;
                    break;
            }

            this.Margin = new Thickness(0);
        }

        /// <summary>
        /// Pure calculation of the nominal size for the current ButtonType, without touching
        /// layout. Width, Height, GetBorder, ArrangeOverride and DoAnimation all size the button
        /// from it.
        /// </summary>
        public Size MeasureSize()
        {
            double width = Double.NaN;
            double height = Double.NaN;

            switch (ButtonType)
            {
                case TaskButtonType.SMALL:
                    width = SystemManager.FlexParameters.SmallTaskButtonWidth;
                    height = SystemManager.FlexParameters.SmallTaskButtonWidth;
                    break;
                case TaskButtonType.VERTICAL_MEDIUM:
                    width = SystemManager.FlexParameters.SmallTaskButtonWidth;
                    height = SystemManager.FlexParameters.LargeTaskButtonWidth;
                    break;
                case TaskButtonType.HORIZONTAL_MEDIUM:
                    width = SystemManager.FlexParameters.LargeTaskButtonWidth;
                    height = SystemManager.FlexParameters.SmallTaskButtonWidth;
                    break;
                case TaskButtonType.LARGE:
                default:
                    width = SystemManager.FlexParameters.LargeTaskButtonWidth;
                    height = SystemManager.FlexParameters.LargeTaskButtonWidth;
                    break;
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Hides FrameworkElement.Width. Reads through this class return the type-derived width,
        /// not the laid-out value. The setter writes the real base property.
        /// </summary>
        new public double Width
        {
            get
            {
                return MeasureSize().Width;
            }
            // Protected, so outside code cannot give the button a size that disagrees with its
            // type. UpdateSize is the writer here.
            protected set
            {
                base.Width = value;
            }
        }

        new public double Height
        {
            get
            {
                return MeasureSize().Height;
            }
            protected set
            {
                base.Height = value;
            }
        }

        /// <summary>
        /// Mirrors the new base width into m_rectBounds and asks a parent TaskGroup to resize. It
        /// does nothing while the bounds rect is empty.
        /// </summary>
        protected override void WidthChangedEvent()
        {
            if (m_rectBounds.IsEmpty == true)
                return;

            // Uses base.Width, the value actually set, rather than the hiding Width property.
            m_rectBounds.Width = base.Width;

            UpdateParentSize();
        }

        protected override void HeightChangedEvent()
        {
            if (m_rectBounds.IsEmpty == true)
                return;

            m_rectBounds.Height = base.Height;

            UpdateParentSize();
        }

        private void UpdateParentSize()
        {
            if (this.Parent is TaskGroup)
            {
                TaskGroup group = (TaskGroup)this.Parent;
                group.UpdateSize();
            }
        }

        /// <summary>
        /// Entry point for a click. It is ignored while a screen switch is in progress. A clone
        /// passes the click to its original. Otherwise up to three worker threads are started, each
        /// posting its UI work back to the main dispatcher.
        /// </summary>
        internal void RaiseClickEvent()
        {
            if (TallaTorDockingManager.DuringSwitchScreen == true)
                return;

            // Forwarding means only the original ever runs the threads below, so a click on a
            // clone and a click on the original behave alike.
            if (OriginalButton != null && OriginalButton is FlexToolBarButton)
            {
                FlexToolBarButton originalButton = OriginalButton as FlexToolBarButton;
                originalButton.RaiseClickEvent();
            }
            else
            {
                Thread t1 = null;
                // The switch thread only posts a dispatcher call, so it does not wait for anything
                // itself.
                if (ClickToSwitchScreen == true)
                {
                    t1 = new Thread(new ThreadStart(SwitchScreenThreadProc));
                    t1.Start();
                }

                // Receives the flag so it knows whether to wait for pending panel and document
                // loads before running the command.
                Thread t3 = new Thread(new ParameterizedThreadStart(ExecuteCommandThreadProc));
                t3.Start(ClickToSwitchScreen);

                // Only a linked view needs centring. That thread always waits for pending loads
                // before posting.
                if (ViewID != -1)
                {
                    Thread t2 = new Thread(new ThreadStart(ScrollViewToCenterThreadProc));
                    t2.Start();
                }
            }
        }

        /// <summary>
        /// Worker thread body. When a screen switch was requested it blocks in WaitForAllEvents,
        /// then posts ExecuteCommand at Send priority so it runs ahead of normal queued UI work.
        /// </summary>
        internal virtual void ExecuteCommandThreadProc(Object data)
        {
            // Unboxing the bool passed to Thread.Start. Any other argument type would throw here.
            bool clickToSwitchScreen = (bool)(data);

            if (clickToSwitchScreen == true) // 如果有呼叫SwitchScreen,等待SwitchScreen完成，第二個程序才開始
                WaitForAllEvents();

            // Tells the host that the posting code is a critical region, so an abort during it can
            // be treated as affecting more than this thread.
            Thread.BeginCriticalRegion();
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Send, new System.Action(() => ExecuteCommand(this)) // 不能直接把UI轉交給async，會出Exception
            );
            Thread.EndCriticalRegion();
        }

        internal static void ExecuteCommand(TaskButton botton)
        {
            botton.ExecuteCommand();
        }

        /// <summary>
        /// Runs on the UI thread. Subscribers of ClickEvent run first, then the tool item command
        /// registered for CommandID receives EXECUTE.
        /// </summary>
        protected void ExecuteCommand()
        {
            // 呼叫ClickEvent
            if (ClickEvent != null)
            {
                EventArgs e1 = new EventArgs();
                ClickEvent(this, e1);
            }

            // 呼叫LinsUIToolItemManager的ClickEvent
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.EXECUTE, new EventArgs());
        }

        /// <summary>
        /// Worker thread body for centring. It always waits for pending loads first, and posts at
        /// Normal priority, so Send-priority switch and command calls already queued run before it.
        /// </summary>
        internal virtual void ScrollViewToCenterThreadProc()
        {
            WaitForAllEvents();

            Thread.BeginCriticalRegion();
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() => ScrollViewToCenter(this)) // 不能直接把UI轉交給async，會出Exception
            );
            Thread.EndCriticalRegion();
        }

        internal static void ScrollViewToCenter(TaskButton botton)
        {
            botton.ScrollViewToCenter();
        }


        /// <summary>
        /// Brings the linked document, or the tab sheet that holds it, to the foreground. It
        /// restores it from minimized and matches the maximized state of the current layout,
        /// selects its tab, then optionally scrolls the client area to it.
        /// </summary>
        protected void ScrollViewToCenter()
        {
            if (ViewID == -1)
                return;

            FlexDocument document = TallaTorDockingManager.GetDocumentByID(ViewID);
            if (document != null)
            {
                // Scrolling is skipped while the document animates, and later also when it is
                // restored from minimized, because its position is not final then.
                bool scroll = !document.IsAnimating;

                // 檢查是否為Tabsheet
                if (document.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    // 設定Active Control
                    FlexDocumentTabSheet tabSheet = TallaTorDockingManager.GetParentDocumentTabSheet(document);
                    TallaTorDockingManager.ForcedActiveControl = tabSheet;

                    // If another docked document is maximized, this one is maximized too, so it
                    // replaces that one instead of showing behind it.
                    if (tabSheet.IsDocked())
                    {
                        FlexDocument maximizedDocument = TallaTorDockingManager.GetMaximizedDocument();
                        if (maximizedDocument != null && maximizedDocument != tabSheet)
                            tabSheet.DocumentState = WindowState.Maximized;
                    }

                    // 把WindowState設為normal
                    if (tabSheet.DocumentState == WindowState.Minimized)
                    {
                        tabSheet.DocumentState = WindowState.Normal;
                        scroll = false;
                    }

                    // 設定Focus
                    TallaTorUtil.SetFocus(tabSheet);

                    TallaTorUtil.BringToFront(tabSheet);

                    // 選中
                    int index = tabSheet.GetPageIndex(document.ID);
                    // Selects the page by its index in the tab sheet, so the linked document
                    // becomes the visible tab.
                    tabSheet.SelectedIndex = index;
                }
                else
                {
                    // 設定Active Control
                    TallaTorDockingManager.ForcedActiveControl = document;

                    // Same maximize rule as the tab branch, applied to the document itself.
                    if (document.IsDocked())
                    {
                        FlexDocument maximizedDocument = TallaTorDockingManager.GetMaximizedDocument();
                        if (maximizedDocument != null && maximizedDocument != document)
                            document.DocumentState = WindowState.Maximized;
                    }

                    // 還原大小
                    if (document.DocumentState == WindowState.Minimized)
                    {
                        document.DocumentState = WindowState.Normal;
                        scroll = false;
                    }

                    TallaTorUtil.BringToFront(document);
                    TallaTorUtil.SetFocus(document);
                }

                // Scroll到中心
                if (TallaTorDockingManager.Settings.FullView == true)
                {
                    if (scroll == true)
                    {
                        // ForcedActiveControl holds whichever of the tab sheet or document was
                        // chosen above, so the cast always sees a FlexDocument set in this method.
                        TallaTorDockingManager.MDIParent.MDIClientArea.ScrollWindowIntoViewArea((FlexDocument)(TallaTorDockingManager.ForcedActiveControl));
                    }
                }

                // Cleared at the end, so the forced choice only covers the steps of this call.
                TallaTorDockingManager.ForcedActiveControl = null;
            }
        }

        /// <summary>
        /// Blocks the calling worker thread until the content-loaded and first-layout events of
        /// selected panels and documents are set. Only panels directly under this button are
        /// included, and only documents that have a parent. Both kinds count only once
        /// FirstLayoutDone is true. It must not run on the UI thread, because the dispatcher work
        /// it waits for could not proceed.
        /// </summary>
        protected void WaitForAllEvents()
        {
            List<FlexPanel> panelList = new List<FlexPanel>();
            int panelCount = TallaTorDockingManager.GetPanelsCount();
            for (int i = 0; i < panelCount; ++i)
            {
                FlexPanel panel = TallaTorDockingManager.GetPanel(i);
                if (panel.FirstLayoutDone == true)
                {
                    if (panel.Parent == this) // 找出parent是此TaskButton的Panel,因為我們只要等比按鈕低一層的物件
                        panelList.Add(panel);
                }
            }

            List<FlexDocument> documentList = new List<FlexDocument>();
            int documentCount = TallaTorDockingManager.GetDocumentsCount();
            for (int i = 0; i < documentCount; ++i)
            {
                FlexDocument document = TallaTorDockingManager.GetDocument(i);
                if (document.FirstLayoutDone == true)
                {
                    // Unlike panels, documents are not restricted to this button: any parented
                    // document counts.
                    if (document.Parent != null)
                        documentList.Add(document);
                }
            }

            // Returns at once when there is nothing to wait for.
            if (panelList.Count == 0 && documentList.Count == 0)
                return;

            // Two handles for each element. For example, 1 panel and 3 documents give 8 handles.
            ManualResetEvent[] arrEvent = new ManualResetEvent[panelList.Count * 2 + documentList.Count * 2];
            int n = 0;
            foreach (FlexPanel panel in panelList)
            {
                arrEvent[n++] = panel.ContentLoadedEvent;
                arrEvent[n++] = panel.FirstLayoutDoneEvent;
            }
            foreach (FlexDocument document in documentList)
            {
                arrEvent[n++] = document.ContentLoadedEvent;
                arrEvent[n++] = document.FirstLayoutDoneEvent;
            }

            // Waits for every handle in the array, not just the first one signalled.
            TallaTorUtil.WaitAll(arrEvent);
        }

        /// <summary>
        /// Posts SwitchScreen at Send priority. It does not wait for loads, so the toggle happens
        /// before the command and centring threads finish waiting.
        /// </summary>
        internal virtual void SwitchScreenThreadProc()
        {
            Thread.BeginCriticalRegion();
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Send, new System.Action(() => SwitchScreen(this))  // 不能直接把UI轉交給async，會出Exception
            );
            Thread.EndCriticalRegion();
        }

        internal static void SwitchScreen(TaskButton botton)
        {
            botton.SwitchScreen();
        }

        /// <summary>
        /// Toggles between the task surface and the client area. When ViewID names an existing
        /// document it stops after the toggle, and ScrollViewToCenter positions the view. Otherwise
        /// it scrolls the extended scroll bar to the panel that is now shown.
        /// </summary>
        protected void SwitchScreen()
        {
            // 切換畫面
            TallaTorDockingManager.ShowSurfaceSlider = !TallaTorDockingManager.ShowSurfaceSlider;

            // A ViewID of -1, or an ID with no document, falls through to the plain scroll below.
            if (ViewID != -1)
            {
                FlexDocument document = TallaTorDockingManager.GetDocumentByID(ViewID);

                if (document != null)
                    return;
            }

            // The scroll amount is the negated stored position of the panel to reveal: the task
            // browser when the slider is shown, the MDI client area otherwise.
            if (TallaTorDockingManager.ShowSurfaceSlider == true)
            {
                TallaTorDockingManager.MDIParent.MDIFrame.ScrollExtendedScrollBar(-TallaTorDockingManager.TaskBrowserPanelPos);
            }
            else
            {
                TallaTorDockingManager.MDIParent.MDIFrame.ScrollExtendedScrollBar(-TallaTorDockingManager.MDIClientAreaPos);
            }
        }

        /// <summary>
        /// Prepares background brushes and the hover border's look after WPF initialization, then
        /// sends INITIALIZE for CommandID with the same event args.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            SetDefaultBackground();

            // A transparent fill keeps the border from covering the content. It is only an
            // outline, and UpdateBorder later changes its thickness and corners.
            m_Border.Background = System.Windows.Media.Brushes.Transparent;
            m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
            m_Border.BorderThickness = new Thickness(4);
            m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.INITIALIZE, e);
        }

        /// <summary>
        /// Refreshes for the pressed look, and records where the press happened in MDI frame
        /// coordinates. Release compares against this point to tell a click from a drag.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Refresh();
            base.OnMouseLeftButtonDown(e);

            Point pt = TallaTorUtil.GetMousePosAtMDIFrame(); // 用比較絕對的位置表示
            LeftButtonDownCursorPosAtMDIFrameCoord = pt;
        }

        /// <summary>
        /// Treats the release as a click only if the pointer moved less than 5 units on both axes
        /// since the press, and the press happened while hovered.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            Refresh();
            bool mouseHasMove = false;
            Point ptMDIFrameStart = LeftButtonDownCursorPosAtMDIFrameCoord;
            // An invalid start point leaves mouseHasMove false, so the release can still count as
            // a click.
            bool invalidFlag = MyUtil.IsPointInvalid(ptMDIFrameStart);
            if (invalidFlag == false)
            {
                Point ptMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
                double distanceX = Math.Abs(ptMDIFrame.X - ptMDIFrameStart.X);
                double distanceY = Math.Abs(ptMDIFrame.Y - ptMDIFrameStart.Y);

                // For example, a press at (100, 100) and a release at (104, 103) is a click. A
                // release at (106, 100) moves 6 on X and is taken as a drag.
                if (distanceX >= 5 || distanceY >= 5)
                {
                    mouseHasMove = true;
                }
            }

            if (mouseHasMove == false)
            {
                // HitWhenLeftButtonDown is required, so a press that began outside the button and
                // was released over it does not click.
                if (HitWhenLeftButtonDown == true)
                {
                    RaiseClickEvent();
                }
            }
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Hover highlighting starts only if no left button is held, so dragging something across
        /// the button does not light it up. The command is notified either way.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
                Hit = true;
            base.OnMouseEnter(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_ENTER, e);
        }

        /// <summary>
        /// Clearing Hit removes the GoButton and the hover border through the Hit setter before the
        /// command is notified.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Hit = false;
            base.OnMouseLeave(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_LEAVE, e);
        }

        /// <summary>
        /// The remaining mouse overrides only forward each event to the command for CommandID with
        /// its own event code, after the base handling.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_MOVE, e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_DOWN, e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_UP, e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_WHEEL, e);
        }

        /// <summary>
        /// Draws the background shape, then mirrors the original button's first child. Nothing is
        /// drawn at zero size, or outside the designer when the button has no parent.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // 沒有大小,就不畫
            if (Width == 0 || Height == 0)
                return;

            bool designMode = DesignMode;
            if (designMode == false)
            {
                if (Parent == null)
                    return;
            }

            // The fill depends on state: checked and enabled gets a gold vertical gradient,
            // enabled gets the current Background, and disabled gets only a 1-unit inactive
            // outline.
            if (IsEnabled == true)
            {
                if (Checked == true)
                {
                    // Gradient runs top to bottom from Gold, to LightGoldenrodYellow at the
                    // middle, to Goldenrod at the bottom.
                    LinearGradientBrush gradientBrush = new LinearGradientBrush();
                    Color c1 = Colors.Gold;
                    Color c2 = Colors.Goldenrod;
                    Color c3 = Colors.LightGoldenrodYellow;
                    gradientBrush.StartPoint = new Point(0.5, 0);
                    gradientBrush.EndPoint = new Point(0.5, 1.0);
                    gradientBrush.GradientStops.Add(new GradientStop(c1, 0.0));
                    gradientBrush.GradientStops.Add(new GradientStop(c3, 0.5));
                    gradientBrush.GradientStops.Add(new GradientStop(c2, 1.0));

                    Rect rec = GetBorder();
                    RectangleGeometry geometry = new RectangleGeometry(rec, SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
                    drawingContext.DrawGeometry(gradientBrush, null, geometry);
                }
                else
                {
                    Rect rec = GetBorder();
                    RectangleGeometry geometry = new RectangleGeometry(rec, SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
                    drawingContext.DrawGeometry(Background, null, geometry);
                }
            }
            else
            {
                Rect rec = GetBorder();
                RectangleGeometry geometry = new RectangleGeometry(rec, SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
                drawingContext.DrawGeometry(null, new Pen(SystemColors.InactiveBorderBrush, 1), geometry);
            }

            // This path is for clones: the original's first child is painted here through a
            // VisualBrush, so the clone looks like the original without sharing the element.
            if (OriginalButton != null && OriginalButton.Children.Count > 0)
            {
                Visual v = OriginalButton.Children[0];
                Rect bounds = TallaTorUtil.GetBounds((FrameworkElement)v);
                if (bounds.IsEmpty == false)
                {
                    VisualBrush brush = null;
                    DrawingVisual brushVisual = new DrawingVisual();
                    DrawingContext brushContext = brushVisual.RenderOpen();
                    brush = new VisualBrush(v);
                    brush.Stretch = Stretch.None;

                    brush.AlignmentX = AlignmentX.Center;
                    brush.AlignmentY = AlignmentY.Center;
                    brush.AutoLayoutContent = false;
                    // Viewbox and Viewport are the same absolute rect with Stretch None, so the
                    // child is painted 1:1 at its own bounds rather than scaled to the button.
                    brush.Viewbox = bounds;
                    brush.ViewboxUnits = BrushMappingMode.Absolute;
                    brush.Viewport = bounds;
                    brush.ViewportUnits = BrushMappingMode.Absolute;

                    brushContext.DrawRectangle(brush, null, bounds);

                    brushContext.Close();
                    drawingContext.DrawRectangle(brush, null, bounds);
                }
            }
        }

        /// <summary>
        /// Rectangle for the border and background. For an 80 by 80 button: hovered gives (-3, -3,
        /// 86, 86), hovered and pressed gives (2, 2, 76, 76), checked gives (0, 3, 80, 74), and
        /// checked and pressed gives (5, 8, 70, 64). Hover takes precedence over checked.
        /// </summary>
        private Rect GetBorder()
        {
            double drawMargin = 0;
            double checkMargin = 3;

            Rect rec = new Rect(0, 0, Width, Height);
            if (Hit == true)
            {//Mouse Hover
                rec.Inflate(3, 3);
                if (LeftDown == true)
                {
                    rec.Inflate(-5, -5);
                }
            }
            else if (Checked == true)
            {
                rec.Inflate(-drawMargin, -checkMargin);
                if (LeftDown == true)
                {
                    rec.Inflate(-5, -5);
                }
            }

            return rec;
        }

        [Browsable(false)]
        internal override bool Hit
        {
            // Raw field read. The setter keeps the border and GoButton in step with it.
            get
            {
                return m_bHit;
            }
            set
            {
                // Returns early on no change, so repeated mouse events do not re-add children or
                // restart the animation.
                if (m_bHit == value)
                    return;

                m_bHit = value;
                UpdateBorder();

                if (this.IsEnabled == true)
                {
                    // Children only change while enabled. IsEnabledChangedEvent removes a GoButton
                    // left over from hover when the button becomes disabled.
                    if (m_bHit == true)
                    {
                        if (Children.Contains(m_GoButton) == false)
                            Children.Add(m_GoButton);
                    }
                    else
                    {
                        if (Children.Contains(m_GoButton) == true)
                            Children.Remove(m_GoButton);
                    }

                    AnimateHitItem();
                }
            }
        }

        /// <summary>
        /// Adds, styles or removes the border child. The item selected during customization always
        /// shows a thick square border. Otherwise the border appears for hover, checked or
        /// AlwaysShowBorder, and hover's brush takes precedence over the checked brush.
        /// </summary>
        internal override void UpdateBorder()
        {
            if (TorsaVoToolItemManager.CustomizationMode == true && TorsaVoToolItemManager.SelectedItemDuringCustomization == this)
            {
                if (m_Border.Parent == null)
                    Children.Add(m_Border);
                m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                m_Border.BorderThickness = new Thickness(4);
                m_Border.CornerRadius = new CornerRadius(0);
            }
            else
            {
                // Normal mode resets the thickness and corners each time, undoing the
                // customization look once the item is no longer selected.
                m_Border.BorderThickness = new Thickness(2);
                m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);

                if (Hit == true || Checked == true || AlwaysShowBorder == true)
                {
                    if (m_Border.Parent == null)
                        Children.Add(m_Border);

                    if (Hit == true)
                        m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                    else
                        m_Border.BorderBrush = SystemManager.FlexBrushes.CheckedBorderBrush;
                }
                else
                {
                    Children.Remove(m_Border);
                }
            }

            base.UpdateBorder();
        }

        /// <summary>
        /// Fresh clones of the theme brushes. The default brush is the one shown and blended. The
        /// animated brush only supplies target colours.
        /// </summary>
        Brush m_brsDefaultBrush = null;
        Brush m_brsAnimatedBrush = null;
        /// <summary>
        /// One animation frame. The step ratio blends each gradient stop of the default brush
        /// toward the matching stop of the animated brush. For example, step 3 of 10 gives 0.3, and
        /// stop R values of 200 (default) and 100 (animated) give 0.3 times 100 plus 0.7 times 200,
        /// which is 170.
        /// </summary>
        internal override void CreateBackgroundForAnimatedItem()
        {
            double dRatio = (double)m_nAnimationStep / (double)m_nMaxAnimationSteps;

            // Step 0 or below re-clones both theme brushes, restoring the unblended colours.
            if (m_nAnimationStep <= 0)
            {
                SetDefaultBackground();
            }
            else
            {
                Brush defaultBrush = m_brsDefaultBrush;
                Brush animatedBrush = m_brsAnimatedBrush;

                if (defaultBrush is GradientBrush)
                {
                    GradientBrush gdBrush = defaultBrush as GradientBrush;
                    GradientBrush gdBrushAnimated = animatedBrush as GradientBrush;
                    // The animated brush is indexed by the default brush's stop count, so it must
                    // be a GradientBrush with at least that many stops.
                    int count = gdBrush.GradientStops.Count;
                    for (int i = 0; i < count; ++i)
                    {
                        GradientStop gs = gdBrush.GradientStops[i];
                        Color color1 = gs.Color;
                        GradientStop gsAnimated = gdBrushAnimated.GradientStops[i];
                        // Blends in place on the default clone, so each frame starts from the
                        // colours the previous frame left. Alpha is forced to 255 and each channel
                        // is truncated by the byte cast.
                        gdBrush.GradientStops[i].Color = Color.FromArgb((byte)(255),
                             (byte)(gsAnimated.Color.R * dRatio + color1.R * (1 - dRatio)),
                             (byte)(gsAnimated.Color.G * dRatio + color1.G * (1 - dRatio)),
                             (byte)(gsAnimated.Color.B * dRatio + color1.B * (1 - dRatio)));
                    }
                }

                Background = defaultBrush;
            }

            Refresh();
        }

        /// <summary>
        /// Replaces both brush fields with new clones, so blending never alters the shared theme
        /// brushes, and shows the default one.
        /// </summary>
        private void SetDefaultBackground()
        {

            m_brsDefaultBrush = SystemManager.FlexBrushes.ToolItemBackgroundBrush.Clone();

            m_brsAnimatedBrush = SystemManager.FlexBrushes.ToolItemBackgroundAnimatedBrush.Clone();

            Background = m_brsDefaultBrush;
        }

        [Category("Appearance"),
        Bindable(true),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ClickToSwitchScreen
        {
            // Clones report the original's setting, but a clone forwards clicks to the original
            // anyway (see RaiseClickEvent).
            get
            {
                if (OriginalButton != null && OriginalButton is TaskButton)
                {
                    TaskButton taskButton = OriginalButton as TaskButton;
                    return taskButton.ClickToSwitchScreen;
                }

                return (bool)GetValue(ClickToSwitchScreenProperty);
            }
            set
            {
                SetValue(ClickToSwitchScreenProperty, value);
            }
        }

        private Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private Point LeftButtonDownCursorPosAtMDIFrameCoord
        {
            get
            {
                return m_ptLeftButtonDownCursorPosAtMDIFrameCoord;
            }
            set
            {
                m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value;
            }
        }

        /// <summary>
        /// Only removal is handled here. The GoButton comes back on the next hover while enabled.
        /// </summary>
        protected override void IsEnabledChangedEvent()
        {
            if (IsEnabled == false && Children.Contains(m_GoButton) == true)
                Children.Remove(m_GoButton);
        }

        internal Point StartAnimationPos
        {
            get
            {
                return m_ptStartAnimationPos;
            }
            set
            {
                m_ptStartAnimationPos = value;
            }
        }

        internal Point EndAnimationPos
        {
            get
            {
                return m_ptEndAnimationPos;
            }
            set
            {
                m_ptEndAnimationPos = value;
            }
        }

        /// <summary>
        /// Places the button along an L-shaped path from start to end, using a ratio of the total
        /// path length. It returns without moving if either point is unset, the points are equal,
        /// or the ratio is 0.
        /// </summary>
        internal void DoAnimation(Double dRatio)
        {
            if (TallaTorUtil.IsPointValid(m_ptStartAnimationPos) == false ||
                TallaTorUtil.IsPointValid(m_ptEndAnimationPos) == false ||
                TallaTorUtil.IsPointEqual(m_ptStartAnimationPos, m_ptEndAnimationPos) == true || dRatio == 0)
                return;

            // Path length is the sum of both axis distances, so each leg gets a share of the ratio
            // equal to its share of that length.
            double dXDis = Math.Abs(m_ptStartAnimationPos.X - m_ptEndAnimationPos.X);
            double dYDis = Math.Abs(m_ptStartAnimationPos.Y - m_ptEndAnimationPos.Y);
            double dTotalDis = dXDis + dYDis;
            double dAnimationDis = dRatio * dTotalDis;

            // Moving right goes horizontal first, then vertical. Otherwise, including a straight
            // vertical move, it goes vertical first, then horizontal.
            bool isRight = m_ptEndAnimationPos.X > m_ptStartAnimationPos.X;

            double dX = Double.NaN;
            double dY = Double.NaN;
            // From (0, 0) to (100, 50) the total is 150. A ratio of 0.5 gives 75, which is within
            // the 100-unit horizontal leg, so the result is (75, 0). A ratio of 0.8 gives 120,
            // which is past that leg, so X is 100 and Y is 50 times (0.8 minus 2/3) divided by
            // 1/3, which is 20.
            if (isRight == true)
            {
                if (dAnimationDis <= dXDis)
                {
                    dY = m_ptStartAnimationPos.Y;
                    dX = m_ptStartAnimationPos.X + dAnimationDis;
                }
                else
                {
                    double dCurveRatio = dXDis / dTotalDis;
                    dX = m_ptEndAnimationPos.X;
                    dY = m_ptStartAnimationPos.Y + (m_ptEndAnimationPos.Y - m_ptStartAnimationPos.Y) * (dRatio - dCurveRatio) / (1 - dCurveRatio);
                }
            }
            else
            {
                // From (100, 0) to (0, 50) the vertical leg is a third of the path. A ratio of 0.2
                // gives (100, 30). A ratio of 0.5 gives Y 50 and X 100 minus 100 times (0.5 minus
                // 1/3) divided by 2/3, which is 75.
                double dCurveRatio = dYDis / dTotalDis;

                if (dAnimationDis <= dYDis)
                {
                    dX = m_ptStartAnimationPos.X;
                    dY = m_ptStartAnimationPos.Y + (m_ptEndAnimationPos.Y - m_ptStartAnimationPos.Y) * (dRatio / dCurveRatio);
                }
                else
                {
                    dY = m_ptEndAnimationPos.Y;
                    dX = m_ptStartAnimationPos.X + (m_ptEndAnimationPos.X - m_ptStartAnimationPos.X) * (dRatio - dCurveRatio) / (1 - dCurveRatio);
                }
            }

            // Arranges directly at the computed point at the type-derived size, bypassing the
            // parent's layout for this frame.
            Rect rect = new Rect(dX, dY, Width, Height);
            Arrange(rect);
        }

        /// <summary>
        /// Sets both points back to NaN, which stops DoAnimation from moving the button until new
        /// points are set.
        /// </summary>
        internal void ResetAnimationInformation()
        {
            StartAnimationPos = new Point(Double.NaN, Double.NaN);
            EndAnimationPos = new Point(Double.NaN, Double.NaN);
        }

        [Category("Name"),
        Bindable(true),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override String Text
        {
            // In the designer, the locally stored text is returned. At run time, a clone shows the
            // original's text unless it is a preview.
            get
            {
                if (DesignMode == true)
                {
                    return (String)GetValue(TextProperty);
                }
                else
                {
                    if (OriginalButton != null && IsPreview == false)
                        return OriginalButton.Text;

                    String strTxt = (String)GetValue(TextProperty);
                    return strTxt;
                }
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
    }
}
