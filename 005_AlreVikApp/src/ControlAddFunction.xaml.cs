/*
 * A WPF user control with two panels of module headers. The upper panel is built from the checked,
 * tagged items of the buttonMore context menu. The lower panel is built from the fixed
 * listDownModules pairs. Selecting a header clears the selection on the other headers in the same
 * panel and puts the matching singleton container into borderUp or borderDown. The constructor
 * copies the saved module list onto the menu's check marks, builds both panels, and subscribes to
 * shortcut-key changes so the tooltips stay current. The menu click handlers cap how many items
 * may be checked, and RestoreSelectedModules passes the checked items back to FileBusinessLogic.
 */
using AlreVik.App.AddFunction;
using AlreVik.BusinessLogic;
using AlreVik.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AlreVik.App
{
    /// <summary>
    /// ControlAddFunction.xaml 的交互逻辑
    /// </summary>
    public partial class ControlAddFunction : UserControl
    {
        #region 字段
        /// <summary>
        /// Single shared instance, assigned only inside the Instance getter while syncRoot is held.
        /// </summary>
        private static ControlAddFunction instance;
        /// <summary>
        /// Lock object for the Instance getter, so two threads reading Instance at the same time
        /// cannot both run the constructor.
        /// </summary>
        private static object syncRoot = new object();
        /// <summary>
        /// Created lazily by GetCSFlashPrompt the first time a check exceeds the limit; it stays
        /// null until then.
        /// </summary>
        private Client.Controls.CSFlashPrompt _csFlashPrompt;

        /// <summary>
        /// 下方列表模块
        /// </summary>
        private List<string[]> listDownModules = new List<string[]>()
        { new string[]{ "LSXX", "历史消息" } };


            #endregion
         
        #region 构造函数

        /// <summary>
        /// Private, so Instance is the only way in. InitializeComponent must run first because
        /// every step below reads buttonMore, stackPanelUp and stackPanelDown from the XAML.
        /// </summary>
        private ControlAddFunction()
        {
            this.InitializeComponent();

            // The saved modules come from FileBusinessLogic; RestoreSelectedModules is the method
            // that writes this list.
            System.Collections.Generic.List<AlreVik.Data.CCAuxiliaryModule> moduleList =
                AlreVik.BusinessLogic.FileBusinessLogic.Instance.GetMySelectedAuxiliaryModule();

            // With a null or empty saved list the menu items keep the IsChecked values set in
            // XAML. Otherwise each tagged item is checked exactly when its Tag text equals some
            // saved ModuleId, and untagged items are left alone.
            if (moduleList != null && moduleList.Count > 0)
            {
                System.Windows.Controls.ContextMenu contextMenu = this.buttonMore.ContextMenu;
                if (contextMenu != null && contextMenu.Items.Count > 0)
                {
                    foreach (var item in contextMenu.Items)
                    {
                        System.Windows.Controls.MenuItem menuItem = item as System.Windows.Controls.MenuItem;
                        if (menuItem != null && menuItem.Tag != null)
                        {
                            string moduleId = menuItem.Tag.ToString();
                            // String.Equals is ordinal and case-sensitive, so "cyy" would not
                            // match "CYY". A saved entry with a null ModuleId never matches.
                            CCAuxiliaryModule currentModule = moduleList.Find(m => moduleId.Equals(m.ModuleId));
                            if (currentModule != null)
                            {
                                menuItem.IsChecked = true;
                            }
                            else
                            {
                                menuItem.IsChecked = false;
                            }
                        }
                    }
                }
            }

            // Must come after the check marks are set, because LoadUpModules builds headers only
            // from items whose IsChecked is true.
            LoadUpModules();
            LoadDownModules();
            // The event is static and this object is a singleton, so the constructor runs once and
            // the handler is attached once.
            ApplicationEventRouter.OnSystemShortcutKeyChanged += ApplicationEventRouter_OnSystemShortcutKeyChanged;
        }
        #endregion

        #region 公共属性

        /// <summary>
        /// 获取此类唯一实例,采用单件模式
        /// </summary>
        public static ControlAddFunction Instance
        {
            // Double-checked locking: the outer null test avoids taking the lock after creation,
            // and the inner test stops a second thread that waited on the lock from building
            // another instance.
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new ControlAddFunction();
                    }
                }
                return instance;
            }
        }
        #endregion
        /// <summary>
        /// 响应显示常用语快捷键
        /// </summary>
        public void WhenExcuteShowCommonInfoShortcutKey()
        {
            // Finds the first upper header with ModuleId "CYY". If that module is unchecked in the
            // menu it has no header, and the shortcut does nothing.
            foreach (var item in this.stackPanelUp.Children)
            {
                AddFunction.ControlAuxiliaryModuleHeader controlAuxiliaryModuleHeader = item as AddFunction.ControlAuxiliaryModuleHeader;
                if (controlAuxiliaryModuleHeader != null && controlAuxiliaryModuleHeader.ModuleId == "CYY")
                {
                    if (!controlAuxiliaryModuleHeader.IsSelected)
                    {
                        // Calls the same handler a click would, so the selection style and the
                        // borderUp content change together; an already selected header is left as
                        // it is.
                        this.ctlAMH_OnAuxiliaryMoudleSelected(controlAuxiliaryModuleHeader, EventArgs.Empty);
                    }

                    // Stops at the first match; the rest of the panel is not examined.
                    break;
                }
            }
        }

        /// <summary>
        /// 响应显示知识库快捷键
        /// </summary>
        public void WhenExcuteShowKnowledgebaseShortcutKey()
        {
            // Same lookup as the common-info shortcut, but for "ZNFZ", which the upper handler
            // maps to ContainerAddFaq.
            foreach (var item in this.stackPanelUp.Children)
            {
                AddFunction.ControlAuxiliaryModuleHeader controlAuxiliaryModuleHeader = item as AddFunction.ControlAuxiliaryModuleHeader;
                if (controlAuxiliaryModuleHeader != null && controlAuxiliaryModuleHeader.ModuleId == "ZNFZ")
                {
                    if (!controlAuxiliaryModuleHeader.IsSelected)
                    {
                        this.ctlAMH_OnAuxiliaryMoudleSelected(controlAuxiliaryModuleHeader, EventArgs.Empty);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// 响应历史消息快捷键
        /// </summary>
        public void WhenExcuteShowChatHistoryShortcutKey()
        {
            // Searches stackPanelDown rather than the upper panel, and uses the lower handler,
            // which maps "LSXX" to ContainerSecHistory.
            foreach (var item in this.stackPanelDown.Children)
            {
                AddFunction.ControlAuxiliaryModuleHeader controlAuxiliaryModuleHeader = item as AddFunction.ControlAuxiliaryModuleHeader;
                if (controlAuxiliaryModuleHeader != null && controlAuxiliaryModuleHeader.ModuleId == "LSXX")
                {
                    if (!controlAuxiliaryModuleHeader.IsSelected)
                    {
                        this.ctlAMHDown_OnAuxiliaryMoudleSelected(controlAuxiliaryModuleHeader, EventArgs.Empty);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// 系统快捷键改变
        /// </summary>
        private void ApplicationEventRouter_OnSystemShortcutKeyChanged(object sender, EventArgs e)
        {
            // Rewrites the tooltips from the current CCAccount settings. Only "CYY" and "ZNFZ"
            // headers have shortcut tooltips; the other upper headers are skipped.
            foreach (var item in this.stackPanelUp.Children)
            {
                AddFunction.ControlAuxiliaryModuleHeader controlAuxiliaryModuleHeader = item as AddFunction.ControlAuxiliaryModuleHeader;
                if (controlAuxiliaryModuleHeader != null)
                {
                    if (controlAuxiliaryModuleHeader.ModuleId == "CYY")
                    {
                        controlAuxiliaryModuleHeader.ToolTip = String.Format("快捷键({0})",
                            CCAccount.Instance.SysSetting.CyyShotcutKey);
                    }
                    else if (controlAuxiliaryModuleHeader.ModuleId == "ZNFZ")
                    {
                        controlAuxiliaryModuleHeader.ToolTip = String.Format("快捷键({0})",
                            CCAccount.Instance.SysSetting.ZnfzShotcutKey);
                    }
                }
            }
            // The lower panel has a single shortcut module, so the loop breaks after updating the
            // "LSXX" header.
            foreach (var item in this.stackPanelDown.Children)
            {
                AddFunction.ControlAuxiliaryModuleHeader controlAuxiliaryModuleHeader = item as AddFunction.ControlAuxiliaryModuleHeader;
                if (controlAuxiliaryModuleHeader != null && controlAuxiliaryModuleHeader.ModuleId == "LSXX")
                {
                    controlAuxiliaryModuleHeader.ToolTip = String.Format("快捷键({0})",
                        CCAccount.Instance.SysSetting.LsxxShotcutKey);
                    break;
                }
            }
        }


        #region 公共方法

        /// <summary>
        /// Lazily builds the prompt and adds it to row 1 of gridUp, once. Later calls return the
        /// same element, so the grid never receives a second copy.
        /// </summary>
        private Client.Controls.CSFlashPrompt GetCSFlashPrompt
        {
            get
            {
                if (this._csFlashPrompt == null)
                {
                    this._csFlashPrompt = new Client.Controls.CSFlashPrompt();

                    this._csFlashPrompt.Height = 30;
                    // NaN is WPF's Auto size, so the width follows the prompt's content while the
                    // height stays at 30.
                    this._csFlashPrompt.Width = double.NaN;

                    this._csFlashPrompt.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    this._csFlashPrompt.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                    Grid.SetRow(this._csFlashPrompt, 1);

                    this.gridUp.Children.Add(this._csFlashPrompt);
                }

                return this._csFlashPrompt;
            }
        }

        /// <summary>
        /// 加载上方模块
        /// </summary>
        private void LoadUpModules()
        {
            //清空
            this.stackPanelUp.Children.Clear();

            // Rebuilds the upper panel from scratch, adding headers in menu order. The first
            // header added is auto-selected. If the context menu is missing or empty, the panel is
            // still cleared but borderUp keeps its previous child.
            System.Windows.Controls.ContextMenu contextMenu = this.buttonMore.ContextMenu;
            if (contextMenu != null && contextMenu.Items.Count > 0)
            {
                bool containsDisplay = false;

                foreach (var item in contextMenu.Items)
                {
                    System.Windows.Controls.MenuItem menuItem = item as System.Windows.Controls.MenuItem;
                    // Untagged or unchecked items are skipped, using the same filter as
                    // GetEnabledModulesCount, so the panel size equals that count.
                    if (menuItem != null && menuItem.IsChecked && menuItem.Tag != null)
                    {
                        var moduleHeader = new ControlAuxiliaryModuleHeader();
                        moduleHeader.ModuleId = menuItem.Tag.ToString();
                        if (moduleHeader.ModuleId == "CYY")
                        {
                            moduleHeader.ToolTip = String.Format("快捷键({0})",
                            CCAccount.Instance.SysSetting.CyyShotcutKey);
                        }
                        else if (moduleHeader.ModuleId == "ZNFZ")
                        {
                            moduleHeader.ToolTip = String.Format("快捷键({0})",
                            CCAccount.Instance.SysSetting.ZnfzShotcutKey);
                        }
                        // The menu Header's text becomes the visible module name; every tagged
                        // item is expected to have a Header.
                        moduleHeader.ModuleName = menuItem.Header.ToString();
                        // Headers removed by the Clear above keep this subscription, but they are
                        // no longer in stackPanelUp and so are never clicked again.
                        moduleHeader.OnAuxiliaryMoudleSelected += new EventHandler(ctlAMH_OnAuxiliaryMoudleSelected);
                        this.stackPanelUp.Children.Add(moduleHeader);

                        //自动选中被加载的第一个模块
                        if (stackPanelUp.Children.Count == 1)
                        {
                            containsDisplay = true;
                            moduleHeader.IsSelected = true;
                            // Routing through the click handler both marks the header and swaps
                            // borderUp. Example: with ZNFZ and QZKH checked in that order, ZNFZ is
                            // shown first.
                            this.ctlAMH_OnAuxiliaryMoudleSelected(moduleHeader, EventArgs.Empty);
                        }
                    }
                }

                //如果没有选中第一个时，需要清空显示内容
                if (!containsDisplay)
                {
                    // Reached when no item is checked, so the upper area shows nothing instead of
                    // a container from an earlier selection.
                    this.borderUp.Child = null;
                }
            }
        }

        /// <summary>
        /// 获取当前可用模块总数
        /// </summary>
        /// <returns></returns>
        private int GetEnabledModulesCount()
        {
            // Counts checked, tagged menu items. Because the click handlers call this after
            // reading the clicked item as checked, the count includes that item.
            int selectedModuleCount = 0;

            System.Windows.Controls.ContextMenu contextMenu = this.buttonMore.ContextMenu;
            if (contextMenu != null && contextMenu.Items.Count > 0)
            {
                foreach (var item in contextMenu.Items)
                {
                    System.Windows.Controls.MenuItem menuItem = item as System.Windows.Controls.MenuItem;
                    if (menuItem != null && menuItem.IsChecked && menuItem.Tag != null)
                    {
                        ++selectedModuleCount;
                    }
                }
            }

            return selectedModuleCount;
        }

        /// <summary>
        /// Shared handler for every upper header, also called directly from code. The sender must
        /// be a ControlAuxiliaryModuleHeader; anything else is ignored.
        /// </summary>
        private void ctlAMH_OnAuxiliaryMoudleSelected(object sender, EventArgs e)
        {
            AddFunction.ControlAuxiliaryModuleHeader controlAuxiliaryModuleHeader = sender as AddFunction.ControlAuxiliaryModuleHeader;
            if (controlAuxiliaryModuleHeader != null)
            {
                //清除其他子产品的被选中样式
                foreach (var item in this.stackPanelUp.Children)
                {
                    if (item is AddFunction.ControlAuxiliaryModuleHeader && item != controlAuxiliaryModuleHeader)
                    {
                        (item as AddFunction.ControlAuxiliaryModuleHeader).IsSelected = false;
                    }
                }

                // Set after the loop, so exactly one header in the upper panel ends up selected.
                controlAuxiliaryModuleHeader.IsSelected = true;

                // Each container is a singleton Instance, so reselecting a module reuses the same
                // element and keeps whatever state it holds.
                switch (controlAuxiliaryModuleHeader.ModuleId)
                {
                    case "CYY":
                        this.borderUp.Child = ContainerAddCommoInfo.Instance;
                        break;
                    case "ZNFZ":
                        this.borderUp.Child = ContainerAddFaq.Instance;
                        break;
                    case "QZKH":
                        this.borderUp.Child = ContainerAddBusinessInfo.Instance;
                        break;
                    case "LYCX":
                        this.borderUp.Child = ContainerAddLeaveMsg.Instance;
                        break;
                    case "CXYDTZ":
                        this.borderUp.Child = ContainerReadedNotice.Instance;
                        break;
                    case "LSXXCX":
                        this.borderUp.Child = ContainerSearchHistoryChatRecord.Instance;
                        break;
                    // An id without a container, such as a menu Tag added only in XAML, leaves
                    // borderUp empty.
                    default:
                        this.borderUp.Child = null;
                        break;
                }
            }
        }

        #endregion
        #region 事件

        /// <summary>
        /// Opens the menu from code on an ordinary click instead of waiting for a right-click.
        /// </summary>
        private void buttonMore_Click(object sender, RoutedEventArgs e)
        {
            if (this.buttonMore.ContextMenu != null)
            {
                this.buttonMore.ContextMenu.IsOpen = true;
            }
        }

        #endregion


        /// <summary>
        /// Builds the lower headers from listDownModules id and name pairs. Unlike LoadUpModules it
        /// does not clear stackPanelDown, and the constructor is its only caller, so each header is
        /// added once.
        /// </summary>
        private void LoadDownModules()
        {
            if (this.listDownModules.Count > 0)
            {
                bool containsDisplay = false;
                foreach (var module in this.listDownModules)
                {
                    // Only entries with exactly two elements, id then name, become headers; other
                    // entries are skipped without a message.
                    if (module != null && module.Length == 2)
                    {
                        AddFunction.ControlAuxiliaryModuleHeader childModuleHeader =
                            new AddFunction.ControlAuxiliaryModuleHeader();
                        childModuleHeader.ModuleId = module[0];
                        if (childModuleHeader.ModuleId == "LSXX")
                        {
                            childModuleHeader.ToolTip = String.Format("快捷键({0})",
                            CCAccount.Instance.SysSetting.LsxxShotcutKey);
                        }
                        childModuleHeader.ModuleName = module[1];

                        // Lower headers use their own handler, so a selection in one panel never
                        // changes the selection or content of the other.
                        childModuleHeader.OnAuxiliaryMoudleSelected += new EventHandler(ctlAMHDown_OnAuxiliaryMoudleSelected);
                        this.stackPanelDown.Children.Add(childModuleHeader);

                        //自动选中被加载的第一个模块
                        if (stackPanelDown.Children.Count == 1)
                        {
                            containsDisplay = true;
                            childModuleHeader.IsSelected = true;
                            // With the single "LSXX" entry, this header is selected at startup and
                            // ContainerSecHistory fills borderDown.
                            this.ctlAMHDown_OnAuxiliaryMoudleSelected(childModuleHeader, EventArgs.Empty);
                        }
                    }
                }
                //如果没有选中第一个时，需要清空显示内容
                if (!containsDisplay)
                {
                    this.borderDown.Child = null;
                }
            }
        }

        /// <summary>
        /// Same pattern as the upper handler, but limited to stackPanelDown and borderDown.
        /// </summary>
        private void ctlAMHDown_OnAuxiliaryMoudleSelected(object sender, EventArgs e)
        {
            AddFunction.ControlAuxiliaryModuleHeader controlAuxiliaryModuleHeader =
                sender as AddFunction.ControlAuxiliaryModuleHeader;
            if (controlAuxiliaryModuleHeader != null)
            {
                //清除其他子产品的被选中样式
                foreach (var item in this.stackPanelDown.Children)
                {
                    if (item is AddFunction.ControlAuxiliaryModuleHeader && item != controlAuxiliaryModuleHeader)
                    {
                        (item as AddFunction.ControlAuxiliaryModuleHeader).IsSelected = false;
                    }
                }

                controlAuxiliaryModuleHeader.IsSelected = true;

                switch (controlAuxiliaryModuleHeader.ModuleId)
                {
                    // "LSXX" is the only lower module with content; any other id leaves borderDown
                    // empty.
                    case "LSXX":
                        this.borderDown.Child = ContainerSecHistory.Instance;
                        break;
                    default:
                        this.borderDown.Child = null;
                        break;
                }
            }
        }

        /// <summary>
        /// Handles a toggle of the CYY menu item. The count includes this item, so a fifth check
        /// (count 5) is undone and the prompt flashes, while a fourth (count 4) rebuilds the panel.
        /// Unchecking always rebuilds.
        /// </summary>
        private void menuItemCYY_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            if (menuItem != null)
            {
                if (menuItem.IsChecked == true)
                {
                    int enabledModulesCount = this.GetEnabledModulesCount();
                    if (enabledModulesCount > 4)
                    {
                        // The check is reverted and LoadUpModules is not called, so the upper
                        // panel and the checked set stay as they were.
                        menuItem.IsChecked = false;
                        //全局闪现
                        this.GetCSFlashPrompt.FlashShow("最多只能选中四项！");
                    }
                    else
                    {
                        this.LoadUpModules();
                    }
                }
                else
                {
                    this.LoadUpModules();
                }
            }
        }

        /// <summary>
        /// Same limit-then-rebuild rule as menuItemCYY_Click, applied to the ZNFZ item.
        /// </summary>
        private void menuItemZNFZ_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            if (menuItem != null)
            {
                if (menuItem.IsChecked == true)
                {
                    int enabledModulesCount = this.GetEnabledModulesCount();
                    if (enabledModulesCount > 4)
                    {
                        menuItem.IsChecked = false;
                        //全局闪现
                        this.GetCSFlashPrompt.FlashShow("最多只能选中四项！");
                    }
                    else
                    {
                        this.LoadUpModules();
                    }
                }
                else
                {
                    this.LoadUpModules();
                }
            }
        }

        /// <summary>
        /// Same limit-then-rebuild rule, applied to the QZKH item.
        /// </summary>
        private void menuItemQZKH_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            if (menuItem != null)
            {
                if (menuItem.IsChecked == true)
                {
                    int enabledModulesCount = this.GetEnabledModulesCount();
                    if (enabledModulesCount > 4)
                    {
                        menuItem.IsChecked = false;
                        //全局闪现
                        this.GetCSFlashPrompt.FlashShow("最多只能选中四项！");
                    }
                    else
                    {
                        this.LoadUpModules();
                    }
                }
                else
                {
                    this.LoadUpModules();
                }
            }
        }

        /// <summary>
        /// Same limit-then-rebuild rule, applied to the LYCX item.
        /// </summary>
        private void menuItemLYCX_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            if (menuItem != null)
            {
                if (menuItem.IsChecked == true)
                {
                    int enabledModulesCount = this.GetEnabledModulesCount();
                    if (enabledModulesCount > 4)
                    {
                        menuItem.IsChecked = false;
                        //全局闪现
                        this.GetCSFlashPrompt.FlashShow("最多只能选中四项！");
                    }
                    else
                    {
                        this.LoadUpModules();
                    }
                }
                else
                {
                    this.LoadUpModules();
                }
            }
        }

        /// <summary>
        /// Same limit-then-rebuild rule, applied to the CXYDTZ item.
        /// </summary>
        private void MenuItemCXYDTZ_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            if (menuItem != null)
            {
                if (menuItem.IsChecked == true)
                {
                    int enabledModulesCount = this.GetEnabledModulesCount();
                    if (enabledModulesCount > 4)
                    {
                        menuItem.IsChecked = false;
                        //全局闪现
                        this.GetCSFlashPrompt.FlashShow("最多只能选中四项！");
                    }
                    else
                    {
                        this.LoadUpModules();
                    }
                }
                else
                {
                    this.LoadUpModules();
                }
            }
        }

        /// <summary>
        /// Same limit-then-rebuild rule, applied to the LSXXCX item.
        /// </summary>
        private void menuItemLSXXCX_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            if (menuItem != null)
            {
                if (menuItem.IsChecked == true)
                {
                    int enabledModulesCount = this.GetEnabledModulesCount();
                    if (enabledModulesCount > 4)
                    {
                        menuItem.IsChecked = false;
                        //全局闪现
                        this.GetCSFlashPrompt.FlashShow("最多只能选中四项！");
                    }
                    else
                    {
                        this.LoadUpModules();
                    }
                }
                else
                {
                    this.LoadUpModules();
                }
            }
        }

        /// <summary>
        /// 保存选中的扩展功能模块
        /// </summary>
        public void RestoreSelectedModules()
        {
            // Collects every checked, tagged menu item, in menu order, with its Tag as the id and
            // its Header text as the name. The list is passed on even when it is empty.
            var moduleList = new List<CCAuxiliaryModule>();

            System.Windows.Controls.ContextMenu contextMenu = this.buttonMore.ContextMenu;
            if (contextMenu != null && contextMenu.Items.Count > 0)
            {
                foreach (var item in contextMenu.Items)
                {
                    System.Windows.Controls.MenuItem menuItem = item as System.Windows.Controls.MenuItem;
                    if (menuItem != null && menuItem.Tag != null && menuItem.IsChecked)
                    {
                        var moduleItem = new CCAuxiliaryModule();
                        moduleItem.ModuleId = menuItem.Tag.ToString();
                        moduleItem.ModuleName = menuItem.Header.ToString();
                        moduleList.Add(moduleItem);
                    }
                }
            }

            // The constructor reads this list back. If the saved list is empty, the next start
            // ignores it and falls back to the XAML check states.
            AlreVik.BusinessLogic.FileBusinessLogic.Instance.RestoreSelectedModules(moduleList);
        }
    }
}
