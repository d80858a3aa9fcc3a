/*
 * Defines the event-argument payloads the controls pass to their handlers. Each class derives from
 * EventArgs and carries the value of one change: a theme, a selection index or item, a dock style,
 * an alignment, a visibility, a drop-down height or a generic value. Most classes have a
 * parameterless constructor and public setters, so the raiser creates an instance, fills its
 * properties and then hands it to the handlers. HelpButtonEventArgs and DockStyleChangedEventArgs
 * instead take an ID in the constructor and expose it read-only. Fields the raiser leaves unset
 * read back as their declared starting values: -1, NaN, UNDEFINED, Visible, or the type's default.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace TallaTor
{
    /// <summary>
    /// 主题改变事件
    /// </summary>
    public class ThemeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both theme names start as null and stay so until the raiser assigns them. Nothing
        /// compares old with new, so an identical pair is accepted.
        /// </summary>
        private string m_csNewTheme;
        private string m_csOldTheme;
        public string NewTheme
        {
            get
            {
                return m_csNewTheme;
            }
            set
            {
                m_csNewTheme = value;
            }
        }
        public string OldTheme
        {
            get
            {
                return m_csOldTheme;
            }
            set
            {
                m_csOldTheme = value;
            }
        }
        public ThemeChangedEventArgs()
            : base()
        {
        }
    }
    /// <summary>
    /// 删除项事件
    /// </summary>
    public class ItemDeletedEventArgs : EventArgs
    {
        public ItemDeletedEventArgs()
            : base()
        {
        }
        /// <summary>
        /// Typed as object, so a handler must cast it to the item type it expects. It is null until
        /// set.
        /// </summary>
        private object m_ItemDeleted;
        /// <summary>
        /// 被删除的项
        /// </summary>
        public object ItemDeleted
        {
            get
            {
                return m_ItemDeleted;
            }
            set
            {
                m_ItemDeleted = value;
            }
        }
    }
    /// <summary>
    /// 子项取代事件
    /// </summary>
    public class ItemReplacedEventArgs : EventArgs
    {
        /// <summary>
        /// Old and new items are UIElement references, stored as given. Setting one never touches
        /// the other, and either may be left null.
        /// </summary>
        private UIElement m_nOldItem;
        private UIElement m_nNewItem;
        public ItemReplacedEventArgs():base()
        {
        }
        /// <summary>
        /// 被取代项
        /// </summary>
        public UIElement OldItem
        {
            set
            {
                m_nOldItem = value;
            }
            get
            {
                return m_nOldItem;
            }
        }
        /// <summary>
        /// 替换项
        /// </summary>
        public UIElement NewItem
        {
            get
            {
                return m_nNewItem;
            }
            set
            {
                m_nNewItem = value;
            }
        }
    }
    /// <summary>
    /// 子项选中事件消息参数类型
    /// </summary>
    public class SelectedIndexChangedEventArgs : EventArgs
    {
        /// <summary>
        /// -1 is the starting value of both indices, so a side that was never assigned reads -1.
        /// For example, if only NewSelectedIndex = 0 is set, OldSelectedIndex still returns -1.
        /// </summary>
        private int m_nOldSelectedIndex = -1;
        private int m_nNewSelectedIndex = -1;
        public SelectedIndexChangedEventArgs()
            : base()
        {
        }
        /// <summary>
        /// 旧选中索引
        /// </summary>
        public int OldSelectedIndex
		{
            get
			{
				return m_nOldSelectedIndex;
			}
            set
			{
				m_nOldSelectedIndex = value;
			}
		}
        /// <summary>
        /// 新的选中索引
        /// </summary>
		public int NewSelectedIndex
		{
            get { return m_nNewSelectedIndex; }
            set { m_nNewSelectedIndex = value; }
		}
    }
    /// <summary>
    /// 子项选中事件消息参数类型
    /// </summary>
    public class ItemChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both items are plain object references, null until assigned. Nothing checks that they
        /// differ.
        /// </summary>
        private object m_OldSelectedItem;
        private object m_nNewSelectedItem;
        public ItemChangedEventArgs():base()
		{
		}
        /// <summary>
        /// 旧选中项
        /// </summary>
        public object OldSelectedItem
		{
			set
			{
				m_OldSelectedItem = value;
			}
			get
			{
				return m_OldSelectedItem;
			}
		}
        /// <summary>
        /// 新选中项
        /// </summary>
        public object NewSelectedItem
		{
            get
			{
				return m_nNewSelectedItem;
			}
            set
			{
				m_nNewSelectedItem = value;
			}
		}
    }
    /// <summary>
    /// 单选按钮选中属性改变事件消息参数类型
    /// </summary>
    public class SelectedEventArgs : EventArgs
    {
        /// <summary>
        /// Only the resulting state is carried, false until set. No previous value is kept.
        /// </summary>
        private bool m_bSelected;
        public SelectedEventArgs() : base()
        {
        }
        /// <summary>
        /// 属性值
        /// </summary>
        public bool Selected
        {
            get
            {
                return m_bSelected;
            }
            set
            {
                m_bSelected = value;
            }
        }
    }
    /// <summary>
    /// 复选按钮选中属性改变事件消息参数类型
    /// </summary>
    public class CheckedEventArgs:EventArgs
    {
        /// <summary>
        /// Like SelectedEventArgs, only the resulting checked state is stored, false until
        /// assigned.
        /// </summary>
        private bool m_bChecked;
        public CheckedEventArgs() : base()
        {
        }
        /// <summary>
        /// 属性值
        /// </summary>
        public bool Checked
        {
            get
            {
                return m_bChecked;
            }
            set
            {
                m_bChecked = value;
            }
        }
    }
    /// <summary>
    /// 菜单子项按钮被单击的消息通知事件参数类型
    /// </summary>
    public class ItemClickedEventArgs : EventArgs
    {
		
		/// <summary>
		/// Holds the FlexMenuItem reported as clicked. It is null until the raiser sets it.
		/// </summary>
		private FlexMenuItem m_ClickedItem;
        public ItemClickedEventArgs() : base()
        {
        }
        public FlexMenuItem ClickedItem
        {
            get
            {
                return m_ClickedItem;
            }
            set
            {
                m_ClickedItem = value;
            }
        }
    }
    /// <summary>
    /// 帮助事件
    /// </summary>
    public class HelpButtonEventArgs : EventArgs
    {
        /// <summary>
        /// The -1 start value is overwritten by the constructor, so ID returns exactly what was
        /// passed in. With no setter, it is fixed for the life of the instance.
        /// </summary>
        private long m_nID = -1;
        public HelpButtonEventArgs(long nID)
            : base()
        {
            m_nID = nID;
        }
        public long ID
        {
            get
            {
                return m_nID;
            }
        }
    }
    /// <summary>
    /// 停靠样式改变事件
    /// </summary>
    public class DockStyleChangedEventArgs : EventArgs
    {
        private long m_nID = -1;
        /// <summary>
        /// The ID is fixed by the constructor, while both dock styles start as UNDEFINED and stay
        /// writable, so the raiser can fill them after construction.
        /// </summary>
        private FLEX_DOCKING_ALIGN m_PreDockStyle = FLEX_DOCKING_ALIGN.UNDEFINED;
        private FLEX_DOCKING_ALIGN m_NewDockStyle = FLEX_DOCKING_ALIGN.UNDEFINED;
        public DockStyleChangedEventArgs(long nID)
            : base()
        {
            m_nID = nID;
        }
        public long ID
        {
            get
            {
                return m_nID;
            }
        }
        public FLEX_DOCKING_ALIGN PreDockStyle
        {
            get
            {
                return m_PreDockStyle;
            }
            set
            {
                m_PreDockStyle = value;
            }
        }
        public FLEX_DOCKING_ALIGN NewDockStyle
        {
            get
            {
                return m_NewDockStyle;
            }
            set
            {
                m_NewDockStyle = value;
            }
        }
    }
    /// <summary>
    /// 下拉列表控件展开区域高度属性改变事件消息参数
    /// </summary>
    public class DropDownHeightChangedEventArgs : EventArgs
    {
        /// <summary>
        /// NaN marks an unset height. NaN compares unequal to every value, itself included, so a
        /// handler must test it with double.IsNaN rather than ==.
        /// </summary>
        private double m_dOldValue = double.NaN;
        private double m_dNewValue = double.NaN;
        public DropDownHeightChangedEventArgs()
            : base()
        {
        }
        public double OldValue
        {
			get 
			{
				return m_dOldValue;
			}
            set
			{
				m_dOldValue = value;
			}
        }
        public double NewValue
        {
            get
                {
                    return m_dNewValue;
                }
            set
			{
				m_dNewValue = value;
			}
        }
    }
    /// <summary>
    /// 对齐方式属性改变事件消息参数
    /// </summary>
    public class AlignmentChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both alignments start as UNDEFINED until the raiser assigns them.
        /// </summary>
        private ALIGNMENT m_nOldValue = ALIGNMENT.UNDEFINED;
        private ALIGNMENT m_nNewValue = ALIGNMENT.UNDEFINED;
        public AlignmentChangedEventArgs()
            : base()
        {
        }
        /// <summary>
        /// 旧值
        /// </summary>
        public ALIGNMENT OldValue
        {
            get
            {
                return m_nOldValue;
            }
            set
            {
                m_nOldValue = value;
            }
        }
        /// <summary>
        /// 新值
        /// </summary>
        public ALIGNMENT NewValue
        {
            get
            {
                return m_nNewValue;
            }
            set
            {
                m_nNewValue = value;
            }
        }
    }
    /// <summary>
    /// 描述项子孙元素中某项被单击时的消息通知事件
    /// </summary>
    public class DescendantItemClickedEventArgs : EventArgs
    {
        private UIElement m_ClickedItem;
        public DescendantItemClickedEventArgs()
            : base()
        {
        }
        /// <summary>
        /// 被单击项
        /// </summary>
        public UIElement ClickedItem
        {
            get
            {
                return m_ClickedItem;
            }
            set
            {
                m_ClickedItem = value;
            }
        }
    }
    
    /// <summary>
    /// 自动隐藏被改变的消息通知事件参数类型
    /// </summary>
    public class AutoHideChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Only the new auto-hide value is carried. It is false until set.
        /// </summary>
        private bool m_bNewValue;
        public AutoHideChangedEventArgs()
            : base()
        {
        }

        /// <summary>
        /// 设置新的属性值
        /// </summary>
        public bool NewValue
        {
            get { return m_bNewValue; }
            set { m_bNewValue = value; }
        }
    }
    /// <summary>
    /// 可见性被改变的消息通知事件参数类型
    /// </summary>
    public class VisibilityChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both sides default to Visible, so a side that was never assigned cannot be told apart
        /// from a real Visible value.
        /// </summary>
        private Visibility m_nOldVisibility = Visibility.Visible;
        private Visibility m_nNewVisibility = Visibility.Visible;

        public VisibilityChangedEventArgs()
            : base()
        {
        }

        /// <summary>
        /// 旧的可见性
        /// </summary>
        public Visibility OldVisibility
        {
            get { return m_nOldVisibility; }
            set { m_nOldVisibility = value; }
        }
        /// <summary>
        /// 新的可见性
        /// </summary>
        public Visibility NewVisibility
        {
            get { return m_nNewVisibility; }
            set { m_nNewVisibility = value; }
        }

    }
    /// <summary>
    /// 通用数值属性变更的消息通知事件
    /// </summary>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// 新值 
        /// </summary>
        private T newValue;
        /// <summary>
        /// 旧值
        /// </summary>
        private T oldValue;

        /// <summary>
        /// With no arguments, both values start as default(T): null for reference types, zero or
        /// false for value types. For example, ValueChangedEventArgs&lt;int&gt; reads 0 for both
        /// until they are set.
        /// </summary>
        public ValueChangedEventArgs():base()
        {

        }

        /// <summary>
        /// 新值
        /// </summary>
        public T NewValue
        {
            get { return newValue; }
            set { newValue = value; }
        }
        /// <summary>
        /// 旧值
        /// </summary>
        public T OldValue
        {
            get { return oldValue; }
            set { oldValue = value; }
        }
    }
}
