/*
 * Edit model for one task button's type: it keeps a pending ButtonType, marks itself dirty when
 * that type changes and raises PropertyChanged for bindings. Apply then writes the pending type
 * into the button's customization setting, creating and registering that setting when none exists
 * for the button's ID. When the stored type really changes and the button's parent is a TaskGroup,
 * that group is refreshed.
 */
using System;
using System.Windows;
using System.ComponentModel;
using TallaTor;

namespace Customization.Models.Tasks
{
    public class TaskPropertiesEditorModel: INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        private TaskButton m_Button = null;

        private bool m_bIsDirty = false;

        /// <summary>
        /// Starts as UNKNOWN and is overwritten from the button in Initialize, so the constructor's
        /// button must not be null.
        /// </summary>
        private TaskButtonType? m_nButtonType = TaskButtonType.UNKNOWN;

        public TaskPropertiesEditorModel(TaskButton button)
        {
            m_Button = button;

            Initialize();
        }

        /// <summary>
        /// Copying the type makes the ButtonType setter mark the model dirty, so IsDirty is cleared
        /// afterwards. Because this virtual method is called from the constructor, an override runs
        /// before the derived constructor body.
        /// </summary>
        protected virtual void Initialize()
        {
            ButtonType = m_Button.ButtonType;

            IsDirty = false;
        }

        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void OnPropertyChanging(string propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        public TaskButtonType? ButtonType
        {
            get
            {
                return m_nButtonType;
            }
            set
            {
                if (m_nButtonType == value)
                {
                    return;
                }

                m_nButtonType = value;

                OnPropertyChanged("ButtonType");

                IsDirty = true;
            }
        }        

        public virtual bool IsDirty
        {
            get
            {
                return m_bIsDirty;
            }
            set
            {
                if (m_bIsDirty == value)
                {
                    return;
                }

                m_bIsDirty = value;

                OnPropertyChanged("IsDirty");
            }
        }

        /// <summary>
        /// Returns false only when there is no button. IsDirty is cleared first, so even that case
        /// leaves the model not dirty.
        /// </summary>
        internal bool Apply()
        {
            IsDirty = false;

            if (m_Button == null)
            {
                return false;
            }

            TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings setting = null;

            // With no setting found for this ID, a new one is created with the ID and registered
            // before it is updated below.
            if(!TorsaVoToolItemManager.GetTaskButtonCustomizationSettingByID(m_Button.ID, ref setting))
            {
                setting = new TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings();

                setting.ID = m_Button.ID;               

                TorsaVoToolItemManager.AddTaskButtonCustomizationSetting(ref setting);
            }

            bool bRefreshed = false;

            if(setting.ButtonType != ButtonType)
            {
                setting.ButtonType = ButtonType;

                bRefreshed = true;
            }


            // Only a real type change refreshes the parent group; an equal stored type leaves the
            // group untouched.
            if(bRefreshed)
            {
                if(m_Button.Parent is TaskGroup)
                {
                    TaskGroup taskGroup = m_Button.Parent as TaskGroup;

                    taskGroup.Refresh();
                }
            }

            return true;
        }
    }
}
