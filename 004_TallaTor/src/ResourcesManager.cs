/*
 * Keeps a process-wide registry of named WPF theme resource dictionaries and copies the selected
 * theme's values into the SystemManager parameter, colour and brush holders. Themes enter the
 * registry through AddTheme: LoadThemes registers the built-in default and then raises
 * LoadingTheme so subscribers can add more, and LoadDesignTimeTheme registers one read from
 * Zallalia.ini. Setting CurrentTheme resolves the name against the registry, records it in the
 * docking settings, runs LoadSelectedTheme and raises ThemeChanged. The class also holds static
 * layout-import flags and a layout-persistence test on object IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace TallaTor
{
    /// <summary>
    /// Every member is static, so the theme registry, current theme and flags are shared by the
    /// whole process.
    /// </summary>
    public sealed class ResourcesManager
    {
        public delegate void LoadingThemeEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Handlers receive a null sender and a ThemeChangedEventArgs carrying the previous and the
        /// newly applied theme names.
        /// </summary>
        public delegate void ThemeChangedEventHandler(object sender, ThemeChangedEventArgs e);

        /// <summary>
        /// Starts true and is changed only through AlwaysShowToolbarTitle; nothing in this class
        /// reads it otherwise.
        /// </summary>
        private static bool m_bAlwaysShowToolbarTitle = true;
        /// <summary>
        /// Backs ImportDocumentsLayout despite its name; this and the other import flags below all
        /// start true.
        /// </summary>
        private static bool m_bImportWindowsLayout = true;
        private static bool m_bImportPanelsLayout = true;
        private static bool m_bImportToolBarsLayout = true;
        private static bool m_bImportMenusLayout = true;
        private static bool m_bImportRibbonMenusLayout = true;
        /// <summary>
        /// Null until CurrentTheme is first set. After that it always holds a name, either a
        /// registry key in its stored casing or DefaultTheme.
        /// </summary>
        private static string m_csCurrentTheme = null;
        /// <summary>
        /// Keys are trimmed names in the casing they were added with. The dictionary compares keys
        /// case-sensitively, but AddTheme removes any case-insensitive match first, so at most one
        /// key exists per name ignoring case.
        /// </summary>
        private static Dictionary<string, ResourceDictionary> m_ThemesDict = new Dictionary<string, ResourceDictionary>();

        /// <summary>
        /// Raised from the CurrentTheme setter on every call that gets past the early return,
        /// including calls whose name matched no theme. Static handlers stay attached until
        /// removed.
        /// </summary>
        public static event ThemeChangedEventHandler ThemeChanged;

        /// <summary>
        /// Raised at the end of LoadThemes, after the default theme is registered, so handlers can
        /// call AddTheme to add themes or replace the default.
        /// </summary>
        public static event LoadingThemeEventHandler LoadingTheme;

        /// <summary>
        /// An ID counts as persistent when TallaTorUtil puts it in any of the user-defined,
        /// custom-defined or reserved groups; the checks are tried in that order and the first
        /// match returns true.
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
        /// This name is the key LoadThemes registers the built-in dictionary under, and the
        /// CurrentTheme setter falls back to it when nothing else has been chosen.
        /// </summary>
        public static string DefaultTheme
        {
            get {
                return "Zallalia";
            }
        }

        /// <summary>
        /// Reading gives null until the setter has run once.
        /// </summary>
        public static string CurrentTheme
        {
            get
            {
                return m_csCurrentTheme;
            }
            // Matching ignores case and surrounding spaces. A null, blank or unknown name keeps
            // the current theme, and falls back to DefaultTheme only when none is set yet. The
            // settings update, LoadSelectedTheme and ThemeChanged still run in those cases.
            set
            {
                // Saved before any change so ThemeChanged can report it as OldTheme.
                string text = m_csCurrentTheme;
                if ((value != null) && !string.IsNullOrWhiteSpace(value))
                {
                    // Example: " dark " becomes "DARK", which matches a key registered as "Dark".
                    string item = value.Trim().ToUpper();
                    foreach (KeyValuePair<string, ResourceDictionary> pair in m_ThemesDict)
                    {
                        // The loop compares upper-cased keys one by one, because the dictionary
                        // lookup itself is case-sensitive.
                        if (pair.Key.ToUpper() == item)
                        {
                            // This compares the stored name with the upper-cased request. It
                            // returns early without reloading or raising ThemeChanged only when
                            // they are equal character for character, as with a theme whose key is
                            // already all upper case.
                            if (m_csCurrentTheme == item)
                            {
                                return;
                            }
                            // Stores the key's own casing, so the TryGetValue in LoadSelectedTheme
                            // finds it. Example: registry {"Zallalia","Dark"}, current "Zallalia",
                            // value "dark" gives "Dark", and the event reports old "Zallalia", new
                            // "Dark".
                            m_csCurrentTheme = pair.Key;
                            break;
                        }
                    }
                }
                // Runs only on the first use, when no name matched; a later unknown name leaves
                // the earlier choice in place.
                if (m_csCurrentTheme == null)
                {
                    m_csCurrentTheme = DefaultTheme;
                }
                // Settings can be null, for instance before the docking manager has set it up, so
                // the active theme is persisted only when it exists.
                if (TallaTorDockingManager.Settings != null)
                {
                    TallaTorDockingManager.Settings.ActiveTheme = m_csCurrentTheme;
                }
                // Must come after m_csCurrentTheme is non-null, because LoadSelectedTheme passes
                // it as a dictionary key and a null key throws.
                LoadSelectedTheme();
                // The event is raised only after the new theme's values have been applied, so
                // handlers see the updated SystemManager parameters.
                if (ThemeChanged != null)
                {
                    ThemeChangedEventArgs args = new ThemeChangedEventArgs();
                    args.NewTheme = m_csCurrentTheme;
                    args.OldTheme = text;
                    ThemeChanged(null, args);
                }
            }
        }


        /// <summary>
        /// A plain flag with no side effects; setting it does not refresh any toolbar from here.
        /// </summary>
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

        /// <summary>
        /// Loads resource item information through LoadResourceItemInfos and does nothing with
        /// themes.
        /// </summary>
        internal static void Load()
        {
            LoadResourceItemInfos();
        }

        /// <summary>
        /// Adds a theme or replaces one whose name matches ignoring case and surrounding spaces; a
        /// null or blank name is ignored. The dictionary may be null, and it is stored without
        /// being loaded or checked.
        /// </summary>
        public static void AddTheme(string csThemeName, ResourceDictionary resourceDictionary)
        {
            if ((csThemeName != null) && !string.IsNullOrWhiteSpace(csThemeName))
            {
                // The name is normalized only for comparison; the trimmed original casing becomes
                // the stored key below.
                string encodeValue = csThemeName.Trim().ToUpper();
                foreach (KeyValuePair<string, ResourceDictionary> pair in m_ThemesDict)
                {
                    if (pair.Key.ToUpper() == encodeValue)
                    {
                        // Removing during the foreach is followed at once by break, so the
                        // enumeration is not continued after the dictionary changes.
                        m_ThemesDict.Remove(pair.Key);
                        break;
                    }
                }
                // Example: with "ZALLALIA" registered, AddTheme(" Zallalia ", d) removes that
                // entry and adds the key "Zallalia". Replacing the current theme here does not
                // reapply it; CurrentTheme must be set again.
                m_ThemesDict.Add(csThemeName.Trim(), resourceDictionary);
            }
        }

        /// <summary>
        /// Removes the entry whose name matches ignoring case and surrounding spaces; a null, blank
        /// or unknown name changes nothing. The current theme name is left as it is, so removing
        /// that theme makes later LoadSelectedTheme calls find no dictionary and apply nothing.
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

        /// <summary>
        /// Registers the built-in theme under DefaultTheme unless a dictionary with the same source
        /// URI is already registered, then raises LoadingTheme. Calling it again does not add a
        /// duplicate, because of the source check.
        /// </summary>
        internal static void LoadThemes()
        {
            // The format string has no placeholders and no arguments, so the string is used
            // unchanged as a pack URI into the TallaTor assembly.
            string uriString = string.Format("pack://application:,,,/TallaTor;component/Themes/ZallaliaDefaultTheme.xaml", new object[0]);
            Uri themeSource = new Uri(uriString, UriKind.RelativeOrAbsolute);
            // The check goes by URI, not by name, so a dictionary with this source under another
            // name also stops the default from being added.
            if (GetThemeName(themeSource) == null)
            {
                ResourceDictionary resourceDictionary = new ResourceDictionary();
                // Setting Source makes WPF load and parse the XAML; a missing or invalid resource
                // throws here, and the exception is not caught in this method.
                resourceDictionary.Source = themeSource;
                AddTheme(DefaultTheme, resourceDictionary);
            }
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
            string strThemeText = string.Empty;
            System.Text.StringBuilder sbAssemblyName = new System.Text.StringBuilder(0x100);
            int nFound = Win32Functions.GetPrivateProfileString("ZallaliaTheme", "Assembly", "", sbAssemblyName, 0x100, "Zallalia.ini");
            string strAssemblyName = sbAssemblyName.ToString();
            
            // Looks first among assemblies already loaded in the AppDomain by simple name, and
            // loads by name only when none matches.
            var domain = AppDomain.CurrentDomain;
            System.Reflection.Assembly[] assemblies = domain.GetAssemblies();
            var themeAssembly = assemblies.FirstOrDefault(x => x.GetName().Name == strAssemblyName);
            if (themeAssembly == null)
            {
                try
                {
                    // Any load failure is swallowed and leaves themeAssembly null, which skips the
                    // resource read and theme registration below.
                    themeAssembly = domain.Load(strAssemblyName);
                }
                catch (Exception)
                {
                    themeAssembly = null;
                }
            }
            // nFound is reused here as a found flag and no longer holds the character count
            // returned above.
            nFound = (themeAssembly != null) ? 1 : 0;
            System.Text.StringBuilder sbResourceFile = new System.Text.StringBuilder(0x100);
            // A positive return means the key was found with a non-empty value; without it no URI
            // is built and no dictionary is created.
            bool bHasResourceFile = Win32Functions.GetPrivateProfileString("ZallaliaTheme", "Resource file", "", sbResourceFile, 0x100, "Zallalia.ini") > 0;
            ResourceDictionary resourceDictionary = null;

            string strResourceFile = sbResourceFile.ToString();
            if (nFound != 0)
            {
                if (bHasResourceFile)
                {
                    string uriString = string.Format("pack://application:,,,/{0};component/{1}", strAssemblyName, strResourceFile);
                    Uri themeSource = new Uri(uriString, UriKind.RelativeOrAbsolute);
                    System.Windows.Resources.StreamResourceInfo resourceStream = null;
                    try
                    {
                        // GetResourceStream reads the raw XAML text; any failure, including a
                        // missing resource, ends in the catch below.
                        resourceStream = Application.GetResourceStream(themeSource);
                        System.IO.StreamReader reader = new System.IO.StreamReader(resourceStream.Stream);
                        strThemeText = reader.ReadToEnd();
                        reader.Close();
                        reader.Dispose();
                    }
                    catch(Exception e)
                    {
                        // Read failures are shown to the user rather than thrown, and strThemeText
                        // stays empty.
                        MessageBox.Show(e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    // When the text equals what TallaTorDesigner already holds, the method returns
                    // before building a dictionary, so an unchanged theme is not registered or
                    // applied again and ThemeChanged is not raised.
                    if (TallaTorDesigner.ThemeResourceStream == strThemeText)
                    {
                        return TallaTorDesigner.ThemeResourceStream;
                    }
                    GetThemeName(themeSource);
                    try
                    {
                        // Loading from the same URI parses the XAML a second time, now as a
                        // ResourceDictionary; on failure the dictionary stays null and the Theme
                        // key is never read.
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
            System.Text.StringBuilder sbThemeName = new System.Text.StringBuilder(0x100);
            // The Theme name is read only once a dictionary exists, so registration needs all
            // three ini values and both loads to succeed.
            if ((resourceDictionary != null) && (Win32Functions.GetPrivateProfileString("ZallaliaTheme", "Theme", "", sbThemeName, 0x100, "Zallalia.ini") > 0))
            {
                AddTheme(sbThemeName.ToString(), resourceDictionary);
                // Setting CurrentTheme with the just-added name finds that key, so the setter
                // stores it, updates the settings, applies the values through LoadSelectedTheme
                // and raises ThemeChanged.
                CurrentTheme = sbThemeName.ToString();
            }
            // Returned even on the early-return-free paths where nothing was registered, so the
            // caller gets whatever text was read.
            return strThemeText;
        }

        /// <summary>
        /// Finds a registered theme by its dictionary's Source URI. It returns the first matching
        /// key in dictionary enumeration order, or null when none matches.
        /// </summary>
        public static string GetThemeName(Uri ThemeSource)
        {
            foreach (KeyValuePair<string, ResourceDictionary> pair in m_ThemesDict)
            {
                // Uri's == operator compares values, so a separately built Uri with the same text
                // matches. Dictionaries created without a Source have a null Source and match only
                // a null argument.
                if (pair.Value.Source == ThemeSource)
                {
                    return pair.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new sorted list, so changes by the caller do not affect the registry. The sort
        /// uses the default string comparer, which is culture-sensitive.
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
        /// Copies named values from the current theme into SystemManager's FlexParameters,
        /// FlexColors and FlexBrushes. Each value from Application.Current's resources wins over
        /// the theme dictionary's entry. A key present in neither leaves that setting at its
        /// previous value, so values from an earlier theme can remain.
        /// </summary>
        internal static void LoadSelectedTheme()
        {
            ResourceDictionary dictionary;
            // When the current name is not registered, nothing is applied and no error is raised.
            // m_csCurrentTheme must be non-null here, because Dictionary.TryGetValue throws on a
            // null key.
            if (m_ThemesDict.TryGetValue(m_csCurrentTheme, out dictionary))
            {
                // TryFindResource returns null for a missing key rather than throwing. Searching
                // the application first lets application-level resources override any theme.
                object resource = Application.Current.TryFindResource("ExtendedPanelSize");
                // ResourceDictionary's indexer returns null for a missing key, so this test skips
                // settings the theme does not define.
                if ((resource != null) || (dictionary["ExtendedPanelSize"] != null))
                {
                    // This is an unboxing cast, so the resource must hold an actual Size value;
                    // any other type throws InvalidCastException and stops the remaining
                    // assignments.
                    TallaTor.SystemManager.FlexParameters.ExtendedPanelSize = (Size)((resource == null) ? dictionary["ExtendedPanelSize"] : resource);
                }
                resource = Application.Current.TryFindResource("TextBoxSize");
                if ((resource != null) || (dictionary["TextBoxSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TextBoxSize = (Size)((resource == null) ? dictionary["TextBoxSize"] : resource);
                }
                resource = Application.Current.TryFindResource("SliderSize");
                if ((resource != null) || (dictionary["SliderSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.SliderSize = (Size)((resource == null) ? dictionary["SliderSize"] : resource);
                }
                resource = Application.Current.TryFindResource("ComboBoxSize");
                if ((resource != null) || (dictionary["ComboBoxSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ComboBoxSize = (Size)((resource == null) ? dictionary["ComboBoxSize"] : resource);
                }
                resource = Application.Current.TryFindResource("MinimizedDocumentViewSize");
                if ((resource != null) || (dictionary["MinimizedDocumentViewSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.MinimizedDocumentViewSize = (Size)((resource == null) ? dictionary["MinimizedDocumentViewSize"] : resource);
                }
                resource = Application.Current.TryFindResource("MaxAnimationSteps");
                if ((resource != null) || (dictionary["MaxAnimationSteps"] != null))
                {
                    // Convert.ToInt32 accepts any convertible value, such as a double or a numeric
                    // string, unlike the unboxing casts around it. Example: 12.0 becomes 12.
                    TallaTor.SystemManager.FlexParameters.MaxAnimationSteps = Convert.ToInt32((resource == null) ? dictionary["MaxAnimationSteps"] : resource);
                }
                resource = Application.Current.TryFindResource("ViewScrollBarLength");
                if ((resource != null) || (dictionary["ViewScrollBarLength"] != null))
                {
                    // Unboxing to double needs a boxed double; a boxed integer, such as a resource
                    // declared as Int32, throws InvalidCastException.
                    TallaTor.SystemManager.FlexParameters.ViewScrollBarLength = (double)((resource == null) ? dictionary["ViewScrollBarLength"] : resource);
                }
                resource = Application.Current.TryFindResource("TasksGroupStartOffset");
                if ((resource != null) || (dictionary["TasksGroupStartOffset"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TasksGroupStartOffset = (double)((resource == null) ? dictionary["TasksGroupStartOffset"] : resource);
                }
                resource = Application.Current.TryFindResource("TaskGroupHeaderHeight");
                if ((resource != null) || (dictionary["TaskGroupHeaderHeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskGroupHeaderHeight = (double)((resource == null) ? dictionary["TaskGroupHeaderHeight"] : resource);
                }
                resource = Application.Current.TryFindResource("SmallTaskButtonWidth");
                if ((resource != null) || (dictionary["SmallTaskButtonWidth"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.SmallTaskButtonWidth = (double)((resource == null) ? dictionary["SmallTaskButtonWidth"] : resource);
                }
                resource = Application.Current.TryFindResource("TasksGroupGap");
                if ((resource != null) || (dictionary["TasksGroupGap"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TasksGroupGap = (double)((resource == null) ? dictionary["TasksGroupGap"] : resource);
                }
                resource = Application.Current.TryFindResource("TaskButtonGap");
                if ((resource != null) || (dictionary["TaskButtonGap"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskButtonGap = (double)((resource == null) ? dictionary["TaskButtonGap"] : resource);
                }
                resource = Application.Current.TryFindResource("SurfaceSliderHeaderHeight");
                if ((resource != null) || (dictionary["SurfaceSliderHeaderHeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.SurfaceSliderHeaderHeight = (double)((resource == null) ? dictionary["SurfaceSliderHeaderHeight"] : resource);
                }
                resource = Application.Current.TryFindResource("SurfaceSliderFooterHeight");
                if ((resource != null) || (dictionary["SurfaceSliderFooterHeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.SurfaceSliderFooterHeight = (double)((resource == null) ? dictionary["SurfaceSliderFooterHeight"] : resource);
                }
                resource = Application.Current.TryFindResource("RibbonCategoryFontSize");
                if ((resource != null) || (dictionary["RibbonCategoryFontSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.RibbonCategoryFontSize = (double)((resource == null) ? dictionary["RibbonCategoryFontSize"] : resource);
                }
                resource = Application.Current.TryFindResource("ToolItemFontSize");
                if ((resource != null) || (dictionary["ToolItemFontSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolItemFontSize = (double)((resource == null) ? dictionary["ToolItemFontSize"] : resource);
                }
                resource = Application.Current.TryFindResource("ToolBarFontSize");
                if ((resource != null) || (dictionary["ToolBarFontSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolBarFontSize = (double)((resource == null) ? dictionary["ToolBarFontSize"] : resource);
                }
                resource = Application.Current.TryFindResource("TaskGroupFontSize");
                if ((resource != null) || (dictionary["TaskGroupFontSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskGroupFontSize = (double)((resource == null) ? dictionary["TaskGroupFontSize"] : resource);
                }
                resource = Application.Current.TryFindResource("ToolItemIconSize");
                if ((resource != null) || (dictionary["ToolItemIconSize"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolItemIconSize = (double)((resource == null) ? dictionary["ToolItemIconSize"] : resource);
                }
                resource = Application.Current.TryFindResource("ToolItemFontStyle");
                if ((resource != null) || (dictionary["ToolItemFontStyle"] != null))
                {
                    // Font styles, weights and colors below are unboxed in the same way, so each
                    // resource must hold exactly the target struct type.
                    TallaTor.SystemManager.FlexParameters.ToolItemFontStyle = (FontStyle)((resource == null) ? dictionary["ToolItemFontStyle"] : resource);
                }
                resource = Application.Current.TryFindResource("ToolBarFontStyle");
                if ((resource != null) || (dictionary["ToolBarFontStyle"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolBarFontStyle = (FontStyle)((resource == null) ? dictionary["ToolBarFontStyle"] : resource);
                }
                resource = Application.Current.TryFindResource("TaskGroupFontStyle");
                if ((resource != null) || (dictionary["TaskGroupFontStyle"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskGroupFontStyle = (FontStyle)((resource == null) ? dictionary["TaskGroupFontStyle"] : resource);
                }
                resource = Application.Current.TryFindResource("RibbonCategoryFontStyle");
                if ((resource != null) || (dictionary["RibbonCategoryFontStyle"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.RibbonCategoryFontStyle = (FontStyle)((resource == null) ? dictionary["RibbonCategoryFontStyle"] : resource);
                }
                resource = Application.Current.TryFindResource("ToolItemFont");
                if ((resource != null) || (dictionary["ToolItemFont"] != null))
                {
                    // FontFamily is a class, so this cast throws only when the value is some other
                    // non-null type.
                    TallaTor.SystemManager.FlexParameters.ToolItemFont = (FontFamily)((resource == null) ? dictionary["ToolItemFont"] : resource);
                }
                resource = Application.Current.TryFindResource("RibbonCategoryFont");
                if ((resource != null) || (dictionary["RibbonCategoryFont"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.RibbonCategoryFont = (FontFamily)((resource == null) ? dictionary["RibbonCategoryFont"] : resource);
                }
                resource = Application.Current.TryFindResource("ToolBarFont");
                if ((resource != null) || (dictionary["ToolBarFont"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolBarFont = (FontFamily)((resource == null) ? dictionary["ToolBarFont"] : resource);
                }
                resource = Application.Current.TryFindResource("TaskGroupFont");
                if ((resource != null) || (dictionary["TaskGroupFont"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskGroupFont = (FontFamily)((resource == null) ? dictionary["TaskGroupFont"] : resource);
                }
                resource = Application.Current.TryFindResource("ToolItemFontWeight");
                if ((resource != null) || (dictionary["ToolItemFontWeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolItemFontWeight = (FontWeight)((resource == null) ? dictionary["ToolItemFontWeight"] : resource);
                }
                resource = Application.Current.TryFindResource("RibbonCategoryFontWeight");
                if ((resource != null) || (dictionary["RibbonCategoryFontWeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.RibbonCategoryFontWeight = (FontWeight)((resource == null) ? dictionary["RibbonCategoryFontWeight"] : resource);
                }
                resource = Application.Current.TryFindResource("ToolBarFontWeight");
                if ((resource != null) || (dictionary["ToolBarFontWeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolBarFontWeight = (FontWeight)((resource == null) ? dictionary["ToolBarFontWeight"] : resource);
                }
                resource = Application.Current.TryFindResource("TaskGroupFontWeight");
                if ((resource != null) || (dictionary["TaskGroupFontWeight"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskGroupFontWeight = (FontWeight)((resource == null) ? dictionary["TaskGroupFontWeight"] : resource);
                }
                resource = Application.Current.TryFindResource("ToolBarFontColor");
                if ((resource != null) || (dictionary["ToolBarFontColor"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolBarFontColor = (Color)((resource == null) ? dictionary["ToolBarFontColor"] : resource);
                }
                resource = Application.Current.TryFindResource("RibbonCategoryFontColor");
                if ((resource != null) || (dictionary["RibbonCategoryFontColor"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.RibbonCategoryFontColor = (Color)((resource == null) ? dictionary["RibbonCategoryFontColor"] : resource);
                }
                resource = Application.Current.TryFindResource("ToolItemFontColor");
                if ((resource != null) || (dictionary["ToolItemFontColor"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.ToolItemFontColor = (Color)((resource == null) ? dictionary["ToolItemFontColor"] : resource);
                }
                resource = Application.Current.TryFindResource("TaskGroupFontColor");
                if ((resource != null) || (dictionary["TaskGroupFontColor"] != null))
                {
                    TallaTor.SystemManager.FlexParameters.TaskGroupFontColor = (Color)((resource == null) ? dictionary["TaskGroupFontColor"] : resource);
                }
                resource = Application.Current.TryFindResource("PanelActiveColor");
                if ((resource != null) || (dictionary["PanelActiveColor"] != null))
                {
                    // The same lookup order applies to the panel and dropdown colors, which go to
                    // FlexColors instead of FlexParameters.
                    TallaTor.SystemManager.FlexColors.PanelActiveColor = (Color)((resource == null) ? dictionary["PanelActiveColor"] : resource);
                }
                resource = Application.Current.TryFindResource("PanelInactiveColor");
                if ((resource != null) || (dictionary["PanelInactiveColor"] != null))
                {
                    TallaTor.SystemManager.FlexColors.PanelInactiveColor = (Color)((resource == null) ? dictionary["PanelInactiveColor"] : resource);
                }
                resource = Application.Current.TryFindResource("DropdownButtonDecoratorColor");
                if ((resource != null) || (dictionary["DropdownButtonDecoratorColor"] != null))
                {
                    TallaTor.SystemManager.FlexColors.DropdownButtonDecoratorColor = (Color)((resource == null) ? dictionary["DropdownButtonDecoratorColor"] : resource);
                }
                resource = Application.Current.TryFindResource("ListItemPopupToolTipBackgroundColor");
                if ((resource != null) || (dictionary["ListItemPopupToolTipBackgroundColor"] != null))
                {
                    TallaTor.SystemManager.FlexColors.ListItemPopupToolTipBackgroundColor = (Color)((resource == null) ? dictionary["ListItemPopupToolTipBackgroundColor"] : resource);
                }
                resource = Application.Current.TryFindResource("ToolItemBackgroundBrush");
                if ((resource != null) || (dictionary["ToolItemBackgroundBrush"] != null))
                {
                    // Brushes use as instead of a cast, so a non-Brush value does not throw; it
                    // sets the target to null.
                    TallaTor.SystemManager.FlexBrushes.ToolItemBackgroundBrush = ((resource == null) ? dictionary["ToolItemBackgroundBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("ToolItemBackgroundAnimatedBrush");
                if ((resource != null) || (dictionary["ToolItemBackgroundAnimatedBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.ToolItemBackgroundAnimatedBrush = ((resource == null) ? dictionary["ToolItemBackgroundAnimatedBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("DockingIndicatorBrush");
                if ((resource != null) || (dictionary["DockingIndicatorBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.DockingIndicatorBrush = ((resource == null) ? dictionary["DockingIndicatorBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("DockingIndicatorSelectedBrush");
                if ((resource != null) || (dictionary["DockingIndicatorSelectedBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.DockingIndicatorSelectedBrush = ((resource == null) ? dictionary["DockingIndicatorSelectedBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("PanelTabBackgroundBrush");
                if ((resource != null) || (dictionary["PanelTabBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.PanelTabBackgroundBrush = ((resource == null) ? dictionary["PanelTabBackgroundBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("DocumentTabBackgroundBrush");
                if ((resource != null) || (dictionary["DocumentTabBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.DocumentTabBackgroundBrush = ((resource == null) ? dictionary["DocumentTabBackgroundBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("MinimizedDocumentTabBackgroundBrush");
                if ((resource != null) || (dictionary["MinimizedDocumentTabBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.MinimizedDocumentTabBackgroundBrush = ((resource == null) ? dictionary["MinimizedDocumentTabBackgroundBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("DropdownIconAreaBackgroundBrush");
                if ((resource != null) || (dictionary["DropdownIconAreaBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.DropdownIconAreaBackgroundBrush = ((resource == null) ? dictionary["DropdownIconAreaBackgroundBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("DropdownMenuBackgroundBrush");
                if ((resource != null) || (dictionary["DropdownMenuBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.DropdownMenuBackgroundBrush = ((resource == null) ? dictionary["DropdownMenuBackgroundBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("DropdownCheckAreaBackgroundBrush");
                if ((resource != null) || (dictionary["DropdownCheckAreaBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.DropdownCheckAreaBackgroundBrush = ((resource == null) ? dictionary["DropdownCheckAreaBackgroundBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("AutoHidenBarBackgroundBrush");
                if ((resource != null) || (dictionary["AutoHidenBarBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.AutoHidenBarBackgroundBrush = ((resource == null) ? dictionary["AutoHidenBarBackgroundBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("ExtendedPanelBackgroundBrush");
                if ((resource != null) || (dictionary["ExtendedPanelBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.ExtendedPanelBackgroundBrush = ((resource == null) ? dictionary["ExtendedPanelBackgroundBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("TaskgroupHeaderBackgroundBrush");
                if ((resource != null) || (dictionary["TaskgroupHeaderBackgroundBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.TaskgroupHeaderBackgroundBrush = ((resource == null) ? dictionary["TaskgroupHeaderBackgroundBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("HitBorderBrush");
                if ((resource != null) || (dictionary["HitBorderBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.HitBorderBrush = ((resource == null) ? dictionary["HitBorderBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("CheckedBorderBrush");
                if ((resource != null) || (dictionary["CheckedBorderBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.CheckedBorderBrush = ((resource == null) ? dictionary["CheckedBorderBrush"] : resource) as Brush;
                }
                resource = Application.Current.TryFindResource("ListItemHighLightedBrush");
                if ((resource != null) || (dictionary["ListItemHighLightedBrush"] != null))
                {
                    TallaTor.SystemManager.FlexBrushes.ListItemHighLightedBrush = ((resource == null) ? dictionary["ListItemHighLightedBrush"] : resource) as Brush;
                }
            }
        }

        /// <summary>
        /// Passes straight through to TallaTorUtil.LoadResources; it is reached from Load.
        /// </summary>
        internal static void LoadResourceItemInfos()
        {
            TallaTorUtil.LoadResources();
        }

        /// <summary>
        /// Reads and writes m_bImportWindowsLayout; setting it only stores the value.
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

        /// <summary>
        /// A plain stored flag that starts true; setting it has no side effect.
        /// </summary>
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

        /// <summary>
        /// A plain stored flag that starts true; setting it has no side effect.
        /// </summary>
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

        /// <summary>
        /// A plain stored flag that starts true; setting it has no side effect.
        /// </summary>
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

        /// <summary>
        /// A plain stored flag that starts true; setting it has no side effect.
        /// </summary>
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
