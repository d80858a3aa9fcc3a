/*
 * Keeps an editable copy of a toolbar button's text, tooltip, help, font, icon and layout
 * settings. Initialize copies the values from the selected FlexToolBarBaseButton and subscribes to
 * its name and icon change events, so renames and icon changes made elsewhere flow back into the
 * copy; Dispose removes those handlers. Every property setter raises a change notification and
 * sets IsDirty. Apply compares each value with the button, writes only the differences to both the
 * button and its ToolItemCustomizationSettings record, then calls base.Apply.
 */
using System.IO;
using TallaTor;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Customization.Models.Editor
{
    public class ButtonContainerPropertiesEditorModel : ContainerPropertiesEditorModel
    {
        private ImageSource m_Icon;
        private string m_szToolTipText;
        private string m_szHelpContext;
        private string m_szHelpFile;
        private string m_szIconFileName;
        /// <summary>
        /// These font defaults come from the global toolbar parameters, so until Initialize
        /// succeeds the editor shows the system toolbar font rather than the button's.
        /// </summary>
        private FontFamily m_Font = TallaTor.SystemManager.FlexParameters.ToolBarFont;
        private FontStyle? m_FontStyle = TallaTor.SystemManager.FlexParameters.ToolBarFontStyle;
        private FontWeight? m_FontWeight = TallaTor.SystemManager.FlexParameters.ToolBarFontWeight;
        private string m_szFontColor = TallaTor.TallaTorUtil.GetNameByColor(TallaTor.SystemManager.FlexParameters.ToolBarFontColor);
        private string m_szText = string.Empty;
        private double? m_dFontSize = TallaTor.SystemManager.FlexParameters.ToolBarFontSize;
        /// <summary>
        /// Icon size, appearance and text/image relation start as null and get values only from
        /// Initialize.
        /// </summary>
        private double? m_dIconSize = null;
        private ToolBarItemDisplayStyle? m_Appearence = null;
        private TextImageRelation? m_Relation = null;

        public ButtonContainerPropertiesEditorModel(TallaTor.TOOLCONTAINER_TYPEID nSelectedToolContainerTypeID, UIElement selectedContainer)
            : base(nSelectedToolContainerTypeID, selectedContainer)
        {

        }

        protected override void Initialize()
        {
            // A null container also fails the `is` test. In either case the method returns before
            // base.Initialize, and no handlers are attached.
            if (m_SelectedContainer == null || !(m_SelectedContainer is TallaTor.FlexToolBarBaseButton))
            {
                return;
            }

            TallaTor.FlexToolBarBaseButton container = m_SelectedContainer as TallaTor.FlexToolBarBaseButton;

            // These subscriptions must be matched by the removals in Dispose, or the button keeps
            // a reference to this model.
            container.NameChangedEvent += new TallaTor.NameChangedEventHandler(ToolItem_NameChangedEvent);
            container.IconChangedEvent += new TallaTor.IconChangedEventHandler(ToolItem_IconChangedEvent);

            TallaTor.ToolItemCustomizationSettings settings = null;
            // If the button has no stored customization record, settings stays null and
            // IconFileName keeps its current value.
            TallaTor.TorsaVoToolItemManager.GetToolItemSettingByID(container.ID, ref settings);

            // Each assignment goes through the property setter, so loading the values also raises
            // change notifications and sets IsDirty.
            this.Text = container.Text;
            this.FontSize = container.FontSize;
            this.FontStyle = container.FontStyle;
            this.FontWeight = container.FontWeight;
            this.Font = container.Font;
            this.FontColor = TallaTor.TallaTorUtil.GetNameByColor(container.FontColor);
            this.ToolTipText = container.ToolTipText;
            this.HelpContext = container.HelpContext;
            this.HelpFile = container.HelpFile;
            this.IconSize = container.IconSize;
            // Icon is set before IconFileName because the IconFileName setter may replace it with
            // the image loaded from the named file.
            this.Icon = container.Icon;
            if (settings != null)
            {
                this.IconFileName = settings.IconFileName;
            }
            this.Appearence = container.Appearence;
            this.Relation = container.Relation;

            // Base initialization runs only after every property holds the button's values.
            base.Initialize();
        }

        public override void Dispose()
        {
            if (m_SelectedContainer != null && m_SelectedContainer is TallaTor.FlexToolBarBaseButton)
            {
                TallaTor.FlexToolBarBaseButton container = m_SelectedContainer as TallaTor.FlexToolBarBaseButton;
                // Removing a new delegate instance works because delegate removal matches on
                // target and method, not on the instance.
                container.NameChangedEvent -= new TallaTor.NameChangedEventHandler(ToolItem_NameChangedEvent);
                container.IconChangedEvent -= new TallaTor.IconChangedEventHandler(ToolItem_IconChangedEvent);
            }

            base.Dispose();
        }

        /// <summary>
        /// Reloads the icon from the button and then the file name from the stored settings. If no
        /// settings exist, the file name is cleared. Because these go through the setters, an icon
        /// change made outside the editor also marks it dirty.
        /// </summary>
        protected void ToolItem_IconChangedEvent(object sender, TallaTor.ItemChangedEventArgs e)
        {
            if (m_SelectedContainer != null && m_SelectedContainer is TallaTor.FlexToolBarBaseButton)
            {
                TallaTor.FlexToolBarBaseButton container = m_SelectedContainer as TallaTor.FlexToolBarBaseButton;
                this.Icon = container == null ? null : container.Icon;
                if (container == null)
                {
                    this.IconFileName = null;
                    return;
                }
                TallaTor.ToolItemCustomizationSettings settings = null;
                // When the file name is unchanged, the IconFileName setter returns early, so Icon
                // keeps the button's image. A changed name that points to an existing file
                // replaces Icon with that file's image.
                if (TallaTor.TorsaVoToolItemManager.GetToolItemSettingByID(container.ID, ref settings))
                {
                    this.IconFileName = settings.IconFileName;
                }
                else
                {
                    this.IconFileName = null;
                }
            }
        }

        /// <summary>
        /// Keeps Text in step with the button's name when it is changed outside the editor. This
        /// also sets IsDirty.
        /// </summary>
        protected void ToolItem_NameChangedEvent(object sender, TallaTor.ItemChangedEventArgs e)
        {
            if (m_SelectedContainer != null && m_SelectedContainer is TallaTor.FlexToolBarBaseButton)
            {
                TallaTor.FlexToolBarBaseButton container = m_SelectedContainer as TallaTor.FlexToolBarBaseButton;
                this.Text = container == null ? null : container.Text;
            }
        }

        #region Properties

        public double? FontSize
        {
            get
            {
                return m_dFontSize;
            }

            set
            {
                // This guard, repeated in each setter below, means that assigning the current
                // value raises no notification and leaves IsDirty unchanged.
                if (m_dFontSize == value)
                {
                    return;
                }

                m_dFontSize = value;
                OnPropertyChanged("FontSize");
                this.IsDirty = true;
            }
        }

        public FontFamily Font
        {
            get
            {
                return m_Font;
            }

            set
            {
                if (m_Font == value)
                {
                    return;
                }

                m_Font = value;
                OnPropertyChanged("Font");
                this.IsDirty = true;
            }
        }

        public FontStyle? FontStyle
        {
            get
            {
                return m_FontStyle;
            }

            set
            {
                if (m_FontStyle == value)
                {
                    return;
                }

                m_FontStyle = value;
                OnPropertyChanged("FontStyle");
                this.IsDirty = true;
            }
        }

        public FontWeight? FontWeight
        {
            get
            {
                return m_FontWeight;
            }

            set
            {
                if (m_FontWeight == value)
                {
                    return;
                }

                m_FontWeight = value;
                OnPropertyChanged("FontWeight");
                this.IsDirty = true;
            }
        }

        public string FontColor
        {
            get
            {
                return m_szFontColor;
            }

            set
            {
                if (m_szFontColor == value)
                {
                    return;
                }

                m_szFontColor = value;
                OnPropertyChanged("FontColor");
                this.IsDirty = true;
            }
        }

        public string Text
        {
            get
            {
                return m_szText;
            }

            set
            {
                if (m_szText == value)
                {
                    return;
                }

                m_szText = value;
                OnPropertyChanged("Text");
                this.IsDirty = true;
            }
        }

        public string ToolTipText
        {
            get
            {
                return m_szToolTipText;
            }

            set
            {
                if (m_szToolTipText == value)
                {
                    return;
                }

                m_szToolTipText = value;
                OnPropertyChanged("ToolTipText");
                this.IsDirty = true;
            }
        }

        public string HelpContext
        {
            get
            {
                return m_szHelpContext;
            }

            set
            {
                if (m_szHelpContext == value)
                {
                    return;
                }

                m_szHelpContext = value;
                OnPropertyChanged("HelpContext");
                this.IsDirty = true;
            }
        }

        public string HelpFile
        {
            get
            {
                return m_szHelpFile;
            }

            set
            {
                if (m_szHelpFile == value)
                {
                    return;
                }

                m_szHelpFile = value;
                OnPropertyChanged("HelpFile");
                this.IsDirty = true;
            }
        }


        public double? IconSize
        {
            get
            {
                return m_dIconSize;
            }

            set
            {
                if (m_dIconSize == value)
                {
                    return;
                }

                m_dIconSize = value;
                OnPropertyChanged("IconSize");
                this.IsDirty = true;
            }
        }

        public ImageSource Icon
        {
            get
            {
                return m_Icon;
            }

            // Unlike the other setters, this one has no equality check, so every assignment raises
            // a notification and sets IsDirty, even when the image is the same.
            set
            {
                m_Icon = value;
                OnPropertyChanged("Icon");
                this.IsDirty = true;
            }
        }

        public string IconFileName
        {
            get
            {
                return m_szIconFileName;
            }

            set
            {
                if (m_szIconFileName == value)
                {
                    return;
                }

                m_szIconFileName = value;
                // The name is resolved under the default images folder, so "save.png" becomes
                // DefaultImagesPath\save.png. If the name is already rooted, Path.Combine returns
                // it unchanged.
                string imagePath = m_szIconFileName == null ? null : Path.Combine(FlexUISettings.DefaultImagesPath, m_szIconFileName);
                // File.Exists returns false for a null path, so a null name leaves Icon as it was.
                // A name whose file is missing also leaves Icon unchanged, even though the name
                // itself has changed.
                if (File.Exists(imagePath))
                {
                    this.Icon = BitmapFrame.Create(new System.Uri(imagePath, System.UriKind.Absolute));
                }
                OnPropertyChanged("IconFileName");
                this.IsDirty = true;
            }
        }

        public ToolBarItemDisplayStyle? Appearence
        {
            get
            {
                return m_Appearence;
            }

            set
            {
                if (m_Appearence == value)
                {
                    return;
                }

                m_Appearence = value;
                OnPropertyChanged("Appearence");
                this.IsDirty = true;
            }
        }

        public TextImageRelation? Relation
        {
            get
            {
                return m_Relation;
            }

            set
            {
                if (m_Relation == value)
                {
                    return;
                }

                m_Relation = value;
                OnPropertyChanged("Relation");
                this.IsDirty = true;
            }
        }
        #endregion

        internal override bool Apply()
        {
            // IsDirty is cleared before the container check, so a call that returns false also
            // leaves the model clean.
            this.IsDirty = false;

            TallaTor.FlexToolBarBaseButton container = m_SelectedContainer as TallaTor.FlexToolBarBaseButton;

            if (container == null)
            {
                return false;
            }

            TallaTor.ToolItemCustomizationSettings settings = null;
            // The record is looked up by the button's ID. Every block below writes into it and
            // into the button only when the editor's value differs from the button's current
            // value.
            CustomizationManager.GetToolItemSettingByID(container.ID, ref settings, true);

            if (this.Text != container.Text)
            {
                settings.CommandName = this.Text;
                container.Text = this.Text;
            }
            if (this.ToolTipText != container.ToolTipText)
            {
                settings.ToolTipText = this.ToolTipText;
                container.ToolTipText = this.ToolTipText;
            }
            if (this.HelpContext != container.HelpContext)
            {
                settings.HelpContext = this.HelpContext;
                container.HelpContext = this.HelpContext;
            }
            if (this.HelpFile != container.HelpFile)
            {
                settings.HelpFile = this.HelpFile;
                container.HelpFile = this.HelpFile;
            }
            if (this.FontSize != container.FontSize)
            {
                settings.FontSize = this.FontSize;
                // A null size is stored as null in settings, while the button gets 0 through
                // GetValueOrDefault.
                container.FontSize = this.FontSize.GetValueOrDefault();
            }
            if (this.Font != container.Font)
            {
                settings.Font = this.Font.ToString();
                container.Font = this.Font;
            }
            // When FontStyle has no value, this block always runs. Nullable ToString gives an
            // empty string for settings, and the button gets the type's default value. FontWeight
            // below follows the same rule.
            if (!this.FontStyle.HasValue || this.FontStyle != container.FontStyle)
            {
                settings.FontStyle = this.FontStyle.ToString();
                container.FontStyle = this.FontStyle.GetValueOrDefault();
            }
            if (!this.FontWeight.HasValue || this.FontWeight != container.FontWeight)
            {
                settings.FontWeight = this.FontWeight.ToString();
                container.FontWeight = this.FontWeight.GetValueOrDefault();
            }
            // Colors are compared by name. The button's color is converted to a name first, and
            // the editor's name is turned back into a Color before it is assigned.
            if (this.FontColor != TallaTorUtil.GetNameByColor(container.FontColor))
            {
                settings.FontColor = this.FontColor;
                container.FontColor = TallaTorUtil.GetColorByName(this.FontColor);
            }
            if (this.IconSize != container.IconSize)
            {
                settings.IconSize = this.IconSize;
                container.IconSize = this.IconSize.GetValueOrDefault();
            }
            // The file name is compared with the stored settings rather than the button. A null
            // name never clears the stored one. The name is saved and the button's icon reloaded
            // only when the file exists under the images folder.
            if (this.IconFileName != null && this.IconFileName != settings.IconFileName)
            {
                string imagePath = Path.Combine(FlexUISettings.DefaultImagesPath, this.IconFileName);
                if (File.Exists(imagePath))
                {
                    settings.IconFileName = this.IconFileName;
                    container.Icon = BitmapFrame.Create(new System.Uri(imagePath, System.UriKind.Absolute));
                }
            }
            if (this.Appearence != container.Appearence)
            {
                settings.Appearence = this.Appearence;
                // A null appearance or relation is stored as null in settings, while the button
                // gets the enum's default value.
                container.Appearence = this.Appearence.GetValueOrDefault();
            }
            if (this.Relation != container.Relation)
            {
                settings.Relation = this.Relation;
                container.Relation = this.Relation.GetValueOrDefault();
            }
            return base.Apply();
        }
    }
}
