/*
 * Base command that ties each instance to TorsaVoCommandManager. Assigning CommandID removes the
 * previous registration and adds the new one, and assigning a key gesture does the same for
 * gestures. CanExecuteChanged is forwarded to WPF's CommandManager.RequerySuggested, so bound
 * controls re-query CanExecute whenever WPF suggests it. Data carries the object that subclasses
 * act on, such as a dialog view model.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;

namespace TallaTor
{
    /// <summary>
    /// Base command that registers itself with TorsaVoCommandManager under its CommandID;
    /// subclasses override CanExecute and Execute, which by default always allows and does nothing.
    /// </summary>
    public class TorsaVoCommand : ICommand
    {
        /// <summary>
        /// No handler list is kept here; subscribers attach directly to the static RequerySuggested
        /// event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// -1 marks a command that is not yet registered, so the first CommandID assignment skips
        /// RemoveCommand.
        /// </summary>
        private long m_lCommandID = -1;
        private string m_csHelpFile = null;
        private string m_csHelpContext = null;
        private KeyGesture m_InputKeyGesture = null;
        private object m_Data = null;

        public TorsaVoCommand( long nCommandID, object data )
        {
            CommandID = nCommandID;
            Data = data;

            // Set after CommandID, so the check in the setter sees the default false and rejects
            // reserved IDs for commands built with this constructor.
            CreatedByTallaTorSuite = false;
        }
        /// <summary>
        /// CreatedByTallaTorSuite is set before CommandID because the CommandID setter reads it to
        /// decide whether reserved IDs 0 to 1000 are allowed.
        /// </summary>
        internal TorsaVoCommand(long nCommandID, object data, bool bCreatedByTallaTorSuite)
        {
            CreatedByTallaTorSuite = bCreatedByTallaTorSuite;

            CommandID = nCommandID;
            Data = data;
        }

        public long CommandID
        {
            get
            {
                return m_lCommandID;
            }
            set
            {
                if ( m_lCommandID != -1 )
                {
                    TorsaVoCommandManager.RemoveCommand( this );
                }

                m_lCommandID = value;

                // Runs after the old registration is removed and the new ID stored, so a rejected
                // ID leaves the command unregistered while holding that ID.
                if ( !CreatedByTallaTorSuite && CommandID < FlexConstants.m_nUserDefinedControlStartID )
                {
                    string csErrorMessage = "The assigned command ID " + CommandID.ToString() + " is within the system reserved range ( 0 to " + FlexConstants.m_nReservedControlEndID.ToString() + " ).\n\nPlease select other number as a command ID!";
                    System.Windows.MessageBox.Show( csErrorMessage, "Error!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error );
                    // The message box is shown before throwing, so the user sees the error even if
                    // the caller catches the exception.
                    throw new Exception( csErrorMessage );
                }

                TorsaVoCommandManager.AddCommand(this);
            }
        }

        public object Data
        {
            get
            {
                return m_Data;
            }
            set
            {
                m_Data = value;
            }
        }

        public System.Windows.Input.KeyGesture InputKeyGesture
        {
            get
            {
                return m_InputKeyGesture;
            }
            set
            {
                // A gesture with the same Key and Modifiers as the current one is ignored; for
                // example, setting Ctrl+S twice registers it once.
                if ( value != null && m_InputKeyGesture != null && m_InputKeyGesture.Key == value.Key && m_InputKeyGesture.Modifiers == value.Modifiers )
                    return;

                if ( m_InputKeyGesture != null )
                {
                    TorsaVoCommandManager.RemoveKeyGesture(this, m_InputKeyGesture);
                }

                m_InputKeyGesture = value;
                // Also reached when value is null; in that case the old gesture is removed and
                // null is passed to AddKeyGesture.
                TorsaVoCommandManager.AddKeyGesture(this, m_InputKeyGesture);
            }
        }

        public virtual bool CanExecute( object parameter )
        {
            return true;
        }

        public virtual void Execute(object parameter)
        {
        }

        public string HelpFile
        {
            get
            {
                return m_csHelpFile;
            }
            set
            {
                m_csHelpFile = value;
                if ( m_csHelpFile != null )
                {
                    // Surrounding whitespace is removed, and null is stored unchanged.
                    m_csHelpFile = m_csHelpFile.Trim();
                }
            }
        }

        public string HelpContext
        {
            get
            {
                return m_csHelpContext;
            }
            set
            {
                m_csHelpContext = value;
                if (m_csHelpContext != null)
                {
                    m_csHelpContext = m_csHelpContext.Trim();
                }
            }
        }

        /// <summary>
        /// Hidden from designer serialization and from property browsers.
        /// </summary>
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [Browsable( false )]
        internal bool CreatedByTallaTorSuite
        { get; set; }
    }
}
