using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace TallaTor
{
    public sealed class ResourcesManager
    {
        public delegate void LoadingThemeEventHandler(object sender, EventArgs e);
        public delegate void ThemeChangedEventHandler(object sender, ThemeChangedEventArgs e);

        /// <summary>
        /// All the layout import flags default to true, so everything is imported unless a caller
        /// turns it off.
        /// </summary>
        private static bool m_bAlwaysShowToolbarTitle = true;
        private static bool m_bImportWindowsLayout = true;
        private static bool m_bImportPanelsLayout = true;
        private static bool m_bImportToolBarsLayout = true;
        private static bool m_bImportMenusLayout = true;
        private static bool m_bImportRibbonMenusLayout = true;
        private static string m_csCurrentTheme = null;
        /// <summary>
        /// Keys keep the spelling they were registered with. AddTheme and RemoveTheme keep them
        /// unique regardless of case.
        /// </summary>
        private static Dictionary<string, ResourceDictionary> m_ThemesDict = new Dictionary<string, ResourceDictionary>();

        public static event ThemeChangedEventHandler ThemeChanged;

        public static event LoadingThemeEventHandler LoadingTheme;

        /// <summary>
        /// An ID is persisted in the layout when it is user-defined, custom-defined or reserved.
        /// All other IDs are left out.
        /// </summary>
        internal static bool IsObjectLayoutPersistent(long nID)
        {
            if (TallaTorUtil.IsUserDefined(nID))
            {
                return true;
            }
            if (TallaTorUtil.IsCustomDefined(nID))
            {
                return true;
            }
            if (TallaTorUtil.IsReserved(nID))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A fixed name that LoadThemes uses to register the built-in dictionary, and that
        /// CurrentTheme falls back to.
        /// </summary>
        public static string DefaultTheme
        {
            get {
                return "Zallalia";
            }
        }

        public static string CurrentTheme
        {
            get
            {
                return m_csCurrentTheme;
            }
            set
            {
                // The previous name is kept so listeners get both the old and the new theme.
                string text = m_csCurrentTheme;
                // Null or blank names skip the lookup, so the current theme stays in place, or the
                // default is used if none is set.
                if ((value != null) && !string.IsNullOrWhiteSpace(value))
                {
                    string item = value.Trim().ToUpper();
                    // Names are matched case-insensitively after trimming, and the registered
                    // key's spelling is what gets stored.
                    foreach (KeyValuePair<string, ResourceDictionary> pair in m_ThemesDict)
                    {
                        if (pair.Key.ToUpper() == item)
                        {
                            if (m_csCurrentTheme == item)
                            {
                                return;
                            }
                            m_csCurrentTheme = pair.Key;
                            break;
                        }
                    }
                }
                // An unknown name leaves the current theme unchanged. This only falls back to
                // DefaultTheme when no theme was ever set.
                if (m_csCurrentTheme == null)
                {
                    m_csCurrentTheme = DefaultTheme;
                }
                // The active name is stored in the docking settings before the resources are
                // reloaded, so persisted settings follow the selection.
                if (TallaTorDockingManager.Settings != null)
                {
                    TallaTorDockingManager.Settings.ActiveTheme = m_csCurrentTheme;
                }
                // When the lookup did not return early, the shared settings are reloaded and
                // ThemeChanged is raised, even if the name did not change.
                LoadSelectedTheme();
                if (ThemeChanged != null)
                {
                    ThemeChangedEventArgs args = new ThemeChangedEventArgs();
                    args.NewTheme = m_csCurrentTheme;
                    args.OldTheme = text;
                    // The sender is null because the event is static.
                    ThemeChanged(null, args);
                }
            }
        }


        public static bool AlwaysShowToolbarTitle
        {
            get
            {
                return m_bAlwaysShowToolbarTitle;
            }
            set
            {
                m_bAlwaysShowToolbarTitle = value;
            }
        }

        internal static void RemoveUnCreatedToolBarInfo(long nID)
        {
        }

        internal static void Load()
        {
            LoadResourceItemInfos();
        }

        /// <summary>
        /// Registers or replaces a theme. Names are compared case-insensitively after trimming, so
        /// "Blue " replaces "blue" and takes its spelling. Null or blank names are ignored.
        /// </summary>
        public static void AddTheme(string csThemeName, ResourceDictionary resourceDictionary)
        {
            if ((csThemeName != null) && !string.IsNullOrWhiteSpace(csThemeName))
            {
                string encodeValue = csThemeName.Trim().ToUpper();
                foreach (KeyValuePair<string, ResourceDictionary> pair in m_ThemesDict)
                {
                    if (pair.Key.ToUpper() == encodeValue)
                    {
                        // Breaking right after Remove avoids enumerating the dictionary after it
                        // has changed, which would throw.
                        m_ThemesDict.Remove(pair.Key);
                        break;
                    }
                }
                // Add cannot throw for a duplicate key here, because any case-insensitive match
                // was removed above.
                m_ThemesDict.Add(csThemeName.Trim(), resourceDictionary);
            }
        }

        /// <summary>
        /// Removes a theme using the same trimmed, case-insensitive match as AddTheme. Unknown,
        /// null or blank names do nothing. The current theme name is not cleared.
        /// </summary>
        public static void RemoveTheme(string csThemeName)
        {
                if ((csThemeName != null) && !string.IsNullOrWhiteSpace(csThemeName))
                {
                    string encodeValue = csThemeName.Trim().ToUpper();
                    foreach (KeyValuePair<string, ResourceDictionary> pair in m_ThemesDict)
                    {
                        if (pair.Key.ToUpper() == encodeValue)
                        {
                            m_ThemesDict.Remove(pair.Key);
                            break;
                        }
                    }
                }
        }

        internal static void LoadThemes()
        {
            // The default theme is registered only when no theme already uses this source, so
            // calling this again neither duplicates it nor replaces a dictionary the host
            // registered under the same source.
            string uriString = string.Format("pack://application:,,,/TallaTor;component/Themes/ZallaliaDefaultTheme.xaml", new object[0]);
            Uri themeSource = new Uri(uriString, UriKind.RelativeOrAbsolute);
            if (GetThemeName(themeSource) == null)
            {
                ResourceDictionary resourceDictionary = new ResourceDictionary();
                resourceDictionary.Source = themeSource;
                AddTheme(DefaultTheme, resourceDictionary);
            }
            // Raised after the default theme exists, so listeners can add or replace themes with
            // AddTheme before one is selected.
            if (LoadingTheme != null)
            {
                EventArgs args = new EventArgs();
                LoadingTheme(null, args);
            }
        }

        /// <summary>
        /// Reads the design-time theme from the "ZallaliaTheme" section of Zallalia.ini. "Assembly"
        /// names the assembly, "Resource file" gives the path inside it and "Theme" gives the name
        /// to register. Returns the raw text of the resource, or an empty string when it cannot be
        /// read. Each value is read into a 256-character buffer, so longer values are cut off.
        /// </summary>
        internal static string LoadDesignTimeTheme()
        {
            string str = string.Empty;
            System.Text.StringBuilder lpReturnedString = new System.Text.StringBuilder(0x100);
            // A file name without a path makes GetPrivateProfileString look in the Windows
            // directory.
            int num = Win32Functions.GetPrivateProfileString("ZallaliaTheme", "Assembly", "", lpReturnedString, 0x100, "Zallalia.ini");
            string str2 = lpReturnedString.ToString();
            
            var dll = AppDomain.CurrentDomain;
            System.Reflection.Assembly[] ass = dll.GetAssemblies();
            // An assembly already loaded in the domain is reused before asking the domain to load
            // it by name.
            var ass_current = ass.FirstOrDefault(x => x.GetName().Name == str2);
            if (ass_current == null)
            {
                try
                {
                    ass_current = dll.Load(str2);
                }
                catch (Exception)
                {
                    ass_current = null;
                }
            }
            // num is reused here as a found flag and no longer holds the character count returned
            // above.
            num = (ass_current != null) ? 1 : 0;
            System.Text.StringBuilder builder2 = new System.Text.StringBuilder(0x100);
            bool flag = Win32Functions.GetPrivateProfileString("ZallaliaTheme", "Resource file", "", builder2, 0x100, "Zallalia.ini") > 0;
            ResourceDictionary resourceDictionary = null;

            string str3 = builder2.ToString();
            if (num != 0)
            {
                if (flag)
                {
                    string uriString = string.Format("pack://application:,,,/{0};component/{1}", str2, str3);
                    Uri themeSource = new Uri(uriString, UriKind.RelativeOrAbsolute);
                    System.Windows.Resources.StreamResourceInfo resourceStream = null;
                    try
                    {
                        resourceStream = Application.GetResourceStream(themeSource);
                        System.IO.StreamReader reader = new System.IO.StreamReader(resourceStream.Stream);
                        str = reader.ReadToEnd();
                        reader.Close();
                        reader.Dispose();
                    }
                    catch(Exception e)
                    {
                        // Read failures are shown to the user rather than thrown, and str stays
                        // empty.
                        MessageBox.Show(e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    // If the designer already holds exactly this text, the theme is not rebuilt or
                    // reselected, and the cached text is returned.
                    if (TallaTorDesigner.ThemeResourceStream == str)
                    {
                        return TallaTorDesigner.ThemeResourceStream;
                    }
                    GetThemeName(themeSource);
                    try
                    {
                        // Setting Source loads and parses the XAML. On failure the dictionary is
                        // dropped, so nothing is registered below.
                        resourceDictionary = new ResourceDictionary();
                        resourceDictionary.Source = themeSource;
                    }
                    catch (Exception e)
                    {
                        resourceDictionary = null;
                        MessageBox.Show(e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            System.Text.StringBuilder builder3 = new System.Text.StringBuilder(0x100);
            // The theme is only registered and selected when the dictionary loaded and the "Theme"
            // key is non-empty. Assigning CurrentTheme reloads the settings and raises
            // ThemeChanged.
            if ((resourceDictionary != null) && (Win32Functions.GetPrivateProfileString("ZallaliaTheme", "Theme", "", builder3, 0x100, "Zallalia.ini") > 0))
            {
                AddTheme(builder3.ToString(), resourceDictionary);
                CurrentTheme = builder3.ToString();
            }
            return str;
        }

        /// <summary>
        /// Returns the first registered theme whose dictionary Source equals the given URI, or
        /// null. Dictionaries built without a Source never match.
        /// </summary>
        public static string GetThemeName(Uri ThemeSource)
        {
            foreach (KeyValuePair<string, ResourceDictionary> pair in m_ThemesDict)
            {
                if (pair.Value.Source == ThemeSource)
                {
                    return pair.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// The copy is sorted with the current culture's ordinal rules and not in registration
        /// order. Changing the list does not change the registry.
        /// </summary>
        public static List<string> GetThemesName()
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, ResourceDictionary> pair in m_ThemesDict)
            {
                list.Add(pair.Key);
            }
            list.Sort();
            return list;
        }

        /// <summary>
        /// Copies each known key from the current theme into the shared settings. A resource found
        /// through the application wins over the theme dictionary's entry. A key found in neither
        /// place leaves the setting at its previous value, so switching themes does not reset
        /// values the new theme omits.
        /// </summary>
        internal static void LoadSelectedTheme()
        {
            ResourceDictionary dictionary;
            // The CurrentTheme setter never leaves the name null, so the lookup key is set after
            // any assignment. If the name is not registered, nothing is copied.
            if (m_ThemesDict.TryGetValue(m_csCurrentTheme, out dictionary))
            {
                object obj2 = Application.Current.TryFindResource("ExtendedPanelSize");
                // The dictionary indexer returns null for a missing key, so this test only checks
                // whether the key exists in one of the two places.
                if ((obj2 != null) || (dictionary["ExtendedPanelSize"] != null))
                {
                    // Size, double, FontStyle, FontWeight, FontFamily and Color values use direct
                    // casts, so a resource of another type throws here and stops the remaining
                    // keys from being copied.
                    TallaTor.SystemManager.FlexParameters.ExtendedPanelSize = (Size)((obj2 == null) ? dictionary["ExtendedPanelSize"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("TextBoxSize");
                if ((obj2 != null) || (dictionary["TextBoxSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TextBoxSize = (Size)((obj2 == null) ? dictionary["TextBoxSize"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("SliderSize");
                if ((obj2 != null) || (dictionary["SliderSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.SliderSize = (Size)((obj2 == null) ? dictionary["SliderSize"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ComboBoxSize");
                if ((obj2 != null) || (dictionary["ComboBoxSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ComboBoxSize = (Size)((obj2 == null) ? dictionary["ComboBoxSize"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("MinimizedDocumentViewSize");
                if ((obj2 != null) || (dictionary["MinimizedDocumentViewSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.MinimizedDocumentViewSize = (Size)((obj2 == null) ? dictionary["MinimizedDocumentViewSize"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("MaxAnimationSteps");
                if ((obj2 != null) || (dictionary["MaxAnimationSteps"] != null))
                {
                    // Convert.ToInt32 accepts any convertible value, such as a double 12.0 or the
                    // string "12", unlike the direct casts around it.
                    TallaTor.SystemManager.FlexParameters.MaxAnimationSteps = Convert.ToInt32((obj2 == null) ? dictionary["MaxAnimationSteps"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ViewScrollBarLength");
                if ((obj2 != null) || (dictionary["ViewScrollBarLength"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ViewScrollBarLength = (double)((obj2 == null) ? dictionary["ViewScrollBarLength"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("TasksGroupStartOffset");
                if ((obj2 != null) || (dictionary["TasksGroupStartOffset"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TasksGroupStartOffset = (double)((obj2 == null) ? dictionary["TasksGroupStartOffset"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("TaskGroupHeaderHeight");
                if ((obj2 != null) || (dictionary["TaskGroupHeaderHeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskGroupHeaderHeight = (double)((obj2 == null) ? dictionary["TaskGroupHeaderHeight"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("SmallTaskButtonWidth");
                if ((obj2 != null) || (dictionary["SmallTaskButtonWidth"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.SmallTaskButtonWidth = (double)((obj2 == null) ? dictionary["SmallTaskButtonWidth"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("TasksGroupGap");
                if ((obj2 != null) || (dictionary["TasksGroupGap"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TasksGroupGap = (double)((obj2 == null) ? dictionary["TasksGroupGap"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("TaskButtonGap");
                if ((obj2 != null) || (dictionary["TaskButtonGap"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskButtonGap = (double)((obj2 == null) ? dictionary["TaskButtonGap"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("SurfaceSliderHeaderHeight");
                if ((obj2 != null) || (dictionary["SurfaceSliderHeaderHeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.SurfaceSliderHeaderHeight = (double)((obj2 == null) ? dictionary["SurfaceSliderHeaderHeight"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("SurfaceSliderFooterHeight");
                if ((obj2 != null) || (dictionary["SurfaceSliderFooterHeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.SurfaceSliderFooterHeight = (double)((obj2 == null) ? dictionary["SurfaceSliderFooterHeight"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("RibbonCategoryFontSize");
                if ((obj2 != null) || (dictionary["RibbonCategoryFontSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.RibbonCategoryFontSize = (double)((obj2 == null) ? dictionary["RibbonCategoryFontSize"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ToolItemFontSize");
                if ((obj2 != null) || (dictionary["ToolItemFontSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolItemFontSize = (double)((obj2 == null) ? dictionary["ToolItemFontSize"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ToolBarFontSize");
                if ((obj2 != null) || (dictionary["ToolBarFontSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolBarFontSize = (double)((obj2 == null) ? dictionary["ToolBarFontSize"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("TaskGroupFontSize");
                if ((obj2 != null) || (dictionary["TaskGroupFontSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskGroupFontSize = (double)((obj2 == null) ? dictionary["TaskGroupFontSize"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ToolItemIconSize");
                if ((obj2 != null) || (dictionary["ToolItemIconSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolItemIconSize = (double)((obj2 == null) ? dictionary["ToolItemIconSize"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ToolItemFontStyle");
                if ((obj2 != null) || (dictionary["ToolItemFontStyle"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolItemFontStyle = (FontStyle)((obj2 == null) ? dictionary["ToolItemFontStyle"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ToolBarFontStyle");
                if ((obj2 != null) || (dictionary["ToolBarFontStyle"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolBarFontStyle = (FontStyle)((obj2 == null) ? dictionary["ToolBarFontStyle"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("TaskGroupFontStyle");
                if ((obj2 != null) || (dictionary["TaskGroupFontStyle"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskGroupFontStyle = (FontStyle)((obj2 == null) ? dictionary["TaskGroupFontStyle"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("RibbonCategoryFontStyle");
                if ((obj2 != null) || (dictionary["RibbonCategoryFontStyle"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.RibbonCategoryFontStyle = (FontStyle)((obj2 == null) ? dictionary["RibbonCategoryFontStyle"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ToolItemFont");
                if ((obj2 != null) || (dictionary["ToolItemFont"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolItemFont = (FontFamily)((obj2 == null) ? dictionary["ToolItemFont"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("RibbonCategoryFont");
                if ((obj2 != null) || (dictionary["RibbonCategoryFont"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.RibbonCategoryFont = (FontFamily)((obj2 == null) ? dictionary["RibbonCategoryFont"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ToolBarFont");
                if ((obj2 != null) || (dictionary["ToolBarFont"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolBarFont = (FontFamily)((obj2 == null) ? dictionary["ToolBarFont"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("TaskGroupFont");
                if ((obj2 != null) || (dictionary["TaskGroupFont"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskGroupFont = (FontFamily)((obj2 == null) ? dictionary["TaskGroupFont"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ToolItemFontWeight");
                if ((obj2 != null) || (dictionary["ToolItemFontWeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolItemFontWeight = (FontWeight)((obj2 == null) ? dictionary["ToolItemFontWeight"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("RibbonCategoryFontWeight");
                if ((obj2 != null) || (dictionary["RibbonCategoryFontWeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.RibbonCategoryFontWeight = (FontWeight)((obj2 == null) ? dictionary["RibbonCategoryFontWeight"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ToolBarFontWeight");
                if ((obj2 != null) || (dictionary["ToolBarFontWeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolBarFontWeight = (FontWeight)((obj2 == null) ? dictionary["ToolBarFontWeight"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("TaskGroupFontWeight");
                if ((obj2 != null) || (dictionary["TaskGroupFontWeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskGroupFontWeight = (FontWeight)((obj2 == null) ? dictionary["TaskGroupFontWeight"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ToolBarFontColor");
                if ((obj2 != null) || (dictionary["ToolBarFontColor"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolBarFontColor = (Color)((obj2 == null) ? dictionary["ToolBarFontColor"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("RibbonCategoryFontColor");
                if ((obj2 != null) || (dictionary["RibbonCategoryFontColor"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.RibbonCategoryFontColor = (Color)((obj2 == null) ? dictionary["RibbonCategoryFontColor"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ToolItemFontColor");
                if ((obj2 != null) || (dictionary["ToolItemFontColor"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolItemFontColor = (Color)((obj2 == null) ? dictionary["ToolItemFontColor"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("TaskGroupFontColor");
                if ((obj2 != null) || (dictionary["TaskGroupFontColor"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskGroupFontColor = (Color)((obj2 == null) ? dictionary["TaskGroupFontColor"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("PanelActiveColor");
                if ((obj2 != null) || (dictionary["PanelActiveColor"] != null))
                {
                    TallaTor.SystemManager.FlexColors.PanelActiveColor = (Color)((obj2 == null) ? dictionary["PanelActiveColor"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("PanelInactiveColor");
                if ((obj2 != null) || (dictionary["PanelInactiveColor"] != null))
                {
                    TallaTor.SystemManager.FlexColors.PanelInactiveColor = (Color)((obj2 == null) ? dictionary["PanelInactiveColor"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("DropdownButtonDecoratorColor");
                if ((obj2 != null) || (dictionary["DropdownButtonDecoratorColor"] != null))
                {
                    TallaTor.SystemManager.FlexColors.DropdownButtonDecoratorColor = (Color)((obj2 == null) ? dictionary["DropdownButtonDecoratorColor"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ListItemPopupToolTipBackgroundColor");
                if ((obj2 != null) || (dictionary["ListItemPopupToolTipBackgroundColor"] != null))
                {
                    TallaTor.SystemManager.FlexColors.ListItemPopupToolTipBackgroundColor = (Color)((obj2 == null) ? dictionary["ListItemPopupToolTipBackgroundColor"] : obj2);
                }
                obj2 = Application.Current.TryFindResource("ToolItemBackgroundBrush");
                if ((obj2 != null) || (dictionary["ToolItemBackgroundBrush"] != null))
                {
                    // Brushes use "as", so a resource of another type stores null instead of
                    // throwing.
                    TallaTor.SystemManager.FlexBrushes.ToolItemBackgroundBrush = ((obj2 == null) ? dictionary["ToolItemBackgroundBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("ToolItemBackgroundAnimatedBrush");
                if ((obj2 != null) || (dictionary["ToolItemBackgroundAnimatedBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.ToolItemBackgroundAnimatedBrush = ((obj2 == null) ? dictionary["ToolItemBackgroundAnimatedBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("DockingIndicatorBrush");
                if ((obj2 != null) || (dictionary["DockingIndicatorBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.DockingIndicatorBrush = ((obj2 == null) ? dictionary["DockingIndicatorBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("DockingIndicatorSelectedBrush");
                if ((obj2 != null) || (dictionary["DockingIndicatorSelectedBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.DockingIndicatorSelectedBrush = ((obj2 == null) ? dictionary["DockingIndicatorSelectedBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("PanelTabBackgroundBrush");
                if ((obj2 != null) || (dictionary["PanelTabBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.PanelTabBackgroundBrush = ((obj2 == null) ? dictionary["PanelTabBackgroundBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("DocumentTabBackgroundBrush");
                if ((obj2 != null) || (dictionary["DocumentTabBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.DocumentTabBackgroundBrush = ((obj2 == null) ? dictionary["DocumentTabBackgroundBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("MinimizedDocumentTabBackgroundBrush");
                if ((obj2 != null) || (dictionary["MinimizedDocumentTabBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.MinimizedDocumentTabBackgroundBrush = ((obj2 == null) ? dictionary["MinimizedDocumentTabBackgroundBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("DropdownIconAreaBackgroundBrush");
                if ((obj2 != null) || (dictionary["DropdownIconAreaBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.DropdownIconAreaBackgroundBrush = ((obj2 == null) ? dictionary["DropdownIconAreaBackgroundBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("DropdownMenuBackgroundBrush");
                if ((obj2 != null) || (dictionary["DropdownMenuBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.DropdownMenuBackgroundBrush = ((obj2 == null) ? dictionary["DropdownMenuBackgroundBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("DropdownCheckAreaBackgroundBrush");
                if ((obj2 != null) || (dictionary["DropdownCheckAreaBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.DropdownCheckAreaBackgroundBrush = ((obj2 == null) ? dictionary["DropdownCheckAreaBackgroundBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("AutoHidenBarBackgroundBrush");
                if ((obj2 != null) || (dictionary["AutoHidenBarBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.AutoHidenBarBackgroundBrush = ((obj2 == null) ? dictionary["AutoHidenBarBackgroundBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("ExtendedPanelBackgroundBrush");
                if ((obj2 != null) || (dictionary["ExtendedPanelBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.ExtendedPanelBackgroundBrush = ((obj2 == null) ? dictionary["ExtendedPanelBackgroundBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("TaskgroupHeaderBackgroundBrush");
                if ((obj2 != null) || (dictionary["TaskgroupHeaderBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.TaskgroupHeaderBackgroundBrush = ((obj2 == null) ? dictionary["TaskgroupHeaderBackgroundBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("HitBorderBrush");
                if ((obj2 != null) || (dictionary["HitBorderBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.HitBorderBrush = ((obj2 == null) ? dictionary["HitBorderBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("CheckedBorderBrush");
                if ((obj2 != null) || (dictionary["CheckedBorderBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.CheckedBorderBrush = ((obj2 == null) ? dictionary["CheckedBorderBrush"] : obj2) as Brush;
                }
                obj2 = Application.Current.TryFindResource("ListItemHighLightedBrush");
                if ((obj2 != null) || (dictionary["ListItemHighLightedBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.ListItemHighLightedBrush = ((obj2 == null) ? dictionary["ListItemHighLightedBrush"] : obj2) as Brush;
                }
            }
        }

        internal static void LoadResourceItemInfos()
        {
            TallaTorUtil.LoadResources();
        }

        /// <summary>
        /// Backed by the windows flag, so this property controls the import of document layouts.
        /// </summary>
        public static bool ImportDocumentsLayout
        {
            get
            {
                return m_bImportWindowsLayout;
            }
            set
            {
                m_bImportWindowsLayout = value;
            }
        }

        public static bool ImportPanelsLayout
        {
            get
            {
                return m_bImportPanelsLayout;
            }
            set
            {
                m_bImportPanelsLayout = value;
            }
        }

        public static bool ImportToolBarsLayout
        {
            get
            {
                return m_bImportToolBarsLayout;
            }
            set
            {
                m_bImportToolBarsLayout = value;
            }
        }

        public static bool ImportMenusLayout
        {
            get
            {
                return m_bImportMenusLayout;
            }
            set
            {
                m_bImportMenusLayout = value;
            }
        }

        public static bool ImportRibbonMenusLayout
        {
            get
            {
                return m_bImportRibbonMenusLayout;
            }
            set
            {
                m_bImportRibbonMenusLayout = value;
            }
        }
    }
}
