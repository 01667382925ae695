/*
 * WPF window that takes its SettingsViewData from XAML resources, lets that object close the
 * window through CallClose, and reports its Updated and MinilabId values to the caller.
 */
using System;
using System.Windows;
using SettingsUserControls.HotFolder;
using SettingsUserControls.NHF;
using SettingsUserControls.Surelab;
using IfCommonData.Minilabs;
using SettingsUserControls;
using System.Windows.Controls;
using SettingsUserControls.WinPrinter;
using SettingsUserControls.ImageflowXML;
using SettingsUserControls.Sld;
using SettingsUserControls.FujiC8;

namespace ImageFlowExpress6.Settings
{
    public partial class Settings : Window
    {
        SettingsViewData settingsViewData;

        public Settings()
        {
            InitializeComponent();
            // If the resource is missing or of another type, `as` yields null and the next line
            // throws.
            settingsViewData = Resources["SettingsViewData"] as SettingsViewData;
            settingsViewData.CallClose += new CallCloseDel(SettingsViewData_CallClose);
            settingsViewData.OwnerWindow = this;
        }


        /// <summary>
        /// Chaining to the parameterless constructor loads the view data before Minilab is
        /// assigned.
        /// </summary>
        public Settings(Minilab minilab) : this()
        {
            settingsViewData.Minilab = minilab;
        }

        public bool Updated
        { get { return settingsViewData.Updated; } }

        public Guid MinilabId
        { get { return settingsViewData.MinilabId; } } 

        void SettingsViewData_CallClose(object sender)
        {
            this.Close();
        }
    }
}
