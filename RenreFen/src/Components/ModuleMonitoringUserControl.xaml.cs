using RenreFen.Models;
using RenreFen.Services;
using CytaLio;
using CytaLio.XDb;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace RenreFen.Components
{
    /// <summary>
    /// Interaction logic for ModuleMonitoringUserControl.xaml
    /// </summary>
    public partial class ModuleMonitoringUserControl : UserControl
    {
        #region Definition
        ModuleBasicParameters m_BasicParameters = new ModuleBasicParameters();
        ModuleBasicConfigParameters m_BasicOutputTrimConfigParameters = new ModuleBasicConfigParameters();

        #endregion
        #region Constructor
        public ModuleMonitoringUserControl()
        {
            InitializeComponent();
            // Set the basic parameters as the datacontext, the output trim part has its own
            this.DataContext = BasicParameters;
            grdOutputTrim.DataContext = BasicOutputTrimConfigParameters;
        }
        #endregion
        #region Members
        /// <summary>
        /// Get or set the basic module parameters
        /// </summary>
        public ModuleBasicParameters BasicParameters {
            get { return m_BasicParameters; }
            set {
                m_BasicParameters = value;
                this.DataContext = m_BasicParameters;
            }
        }
        /// <summary>
        /// Get or set the output trim parameters shown and edited in the output trim part
        /// </summary>
        public ModuleBasicConfigParameters BasicOutputTrimConfigParameters {
            get { return m_BasicOutputTrimConfigParameters; }
            set {
                m_BasicOutputTrimConfigParameters = value;
                grdOutputTrim.DataContext = m_BasicOutputTrimConfigParameters;
            }
        }
        /// <summary>
        /// While set, the trim values are being filled by code and are not marked as user edits.
        /// Starts true, so nothing is marked before the first slot has set up its change flags.
        /// </summary>
        public bool IsBackEndEventRunning { get; set; } = true;

        public bool IsSecondOutputActive { get; set; } = false;

        /// <summary>
        /// Builds fresh change flags for the two trim registers (VREF trim 133, IREF trim 134,
        /// low byte) from the module command service at the given zero-based slot, output 2 when
        /// IsSecondOutputActive is set.
        /// </summary>
        public void InitializedChangeFlag(int slotLocation)
        {
            try
            {
                ModuleCommandService tempModuleCommandService = MainCommandServices.GetModuleService(slotLocation, IsSecondOutputActive);

                if (tempModuleCommandService != null)
                {
                    if (m_BasicOutputTrimConfigParameters != null)
                    {
                        m_BasicOutputTrimConfigParameters.BasicConfigurationChangeFlags = new List<BasicConfigurationChangeFlag>();
                        foreach (var commandSequence in tempModuleCommandService.ConfigurableCommands)
                        {
                            byte BaseADD = (byte)(commandSequence.Register & 0x00FF);
                            if (BaseADD == 133 || BaseADD == 134)
                            {
                                // Deep copy, so editing a change flag never alters the command
                                // held by the module command service.
                                CommandSequence commandCopy = XMLSerializer.CreateObjectDeepCopy<CommandSequence>(commandSequence);
                                BasicConfigurationChangeFlag ChangeFlag = new BasicConfigurationChangeFlag()
                                {
                                    CommandReference = commandCopy,
                                };
                                m_BasicOutputTrimConfigParameters.BasicConfigurationChangeFlags.Add(ChangeFlag);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Clears the trim change flags after the trim write has been read back.
        /// </summary>
        public void ResetOutputTrimChangesFlags()
        {
            try
            {
                if (BasicOutputTrimConfigParameters != null)
                    BasicOutputTrimConfigParameters.ResetBasicConfigurationFlags(IsSecondOutputActive);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// update the status treeview
        /// </summary>
        public void RefreshStatusRegisterDisplay()
        {
            CaseMonitoringUserControl.RefreshStatusRegisterDisplay(trvMainHeader, BasicParameters, null);
        }
        #endregion
        #region Listeners
        /// <summary>
        /// The trim boxes write their value when they lose focus (a numeric box that writes on
        /// every key would drop a trailing decimal point); the written value is then marked.
        /// </summary>
        private void TxtVRefTrim_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicOutputTrimConfigParameters.UpdateBasicConfigFlagNumericParameters(133, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtIRefTrim_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicOutputTrimConfigParameters.UpdateBasicConfigFlagNumericParameters(134, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Copies the marked trim values into the module command service and asks the main loop
        /// to write them. Not for a module that is a member of a group (the case group trim
        /// applies), nor while disconnected or in simulation.
        /// </summary>
        private void BtnUpdateOutputTrim_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainCommandServices.CaseCommandService.IsPolled)
                {
                    if (BasicOutputTrimConfigParameters != null)
                    {
                        if (!BasicOutputTrimConfigParameters.IsModuleMemberOfGroup && !BasicOutputTrimConfigParameters.IsWritePolled)
                        {
                            BasicOutputTrimConfigParameters.UpdateBasicConfigParameters(IsSecondOutputActive);
                            BasicOutputTrimConfigParameters.IsWritePolled = true;
                        }
                    }
                }
            }
            catch (Exception ex) { throw ex; }
        }
        #endregion
    }
}
