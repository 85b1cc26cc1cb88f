/*
 * Holds the four groups of module parameters for the module details page and keeps their slot
 * number in step with the selected case slot. The constructor creates the groups, and
 * ActiveCaseSlot pushes a one-based slot number into each of them. GoToConfig asks the Mediator to
 * switch to the configuration screen.
 */
using RenreFen.Commands;
using RenreFen.Models;
using static RenreFen.Services.AutoDetection;
using System.Windows.Input;

namespace RenreFen.ViewModels
{
    public class ModuleDetailsViewModel : ViewModelBase ,IPageViewModel
    {

        #region Public Member DataBound Properties
        private ICommand _goToBasicConfiguration;

        /// <summary>
        /// Zero-based slot index. The constructor does not run the setter, so the groups keep their
        /// own initial SlotNumber until a slot is chosen.
        /// </summary>
        private int m_ActiveCaseSlot = 0;

        /// <summary>
        /// The command is created on first read and reused after that. It ignores its parameter and
        /// sends "GoToConfigScreen" with an empty argument.
        /// </summary>
        public ICommand GoToConfig => _goToBasicConfiguration ?? (_goToBasicConfiguration = new RelayCommand(
                x =>
                {
                    Mediator.Notify("GoToConfigScreen", "");
                }));

        /// <summary>
        /// Starts in online mode.
        /// </summary>
        public UIMode ActiveMode { get; set; } = UIMode.OnlineMode;
        #endregion

        #region Public Member DataBound Properties

        public int ActiveCaseSlot
        {
            get
            {
                return m_ActiveCaseSlot;
            }
            set
            {
                m_ActiveCaseSlot = value;

                if (ModuleBasicParameters != null)
                {
                    // The index is zero-based and SlotNumber is one-based: index 2 sets SlotNumber
                    // 3 in all four groups.
                    int slot = m_ActiveCaseSlot + 1;

                    ModuleBasicParameters.SlotNumber = slot;
                    ModuleStaticParameters.SlotNumber = slot;
                    BasicOutputTrimConfigParameters.SlotNumber = slot;
                    ModuleConfigurableParameters.SlotNumber = slot;
                }
            }
        }

        public ModuleBasicParameters ModuleBasicParameters { get; set; }

        public ModuleStaticParameters ModuleStaticParameters { get; set; }

        public ModuleBasicConfigParameters BasicOutputTrimConfigParameters { get; set; }

        public ModuleConfigurableParameters ModuleConfigurableParameters { get; set; }

        #endregion
        #region Constructor Method
        public ModuleDetailsViewModel()
        {
            ModuleBasicParameters = new ModuleBasicParameters();
            ModuleStaticParameters = new ModuleStaticParameters();
            BasicOutputTrimConfigParameters = new ModuleBasicConfigParameters();
            ModuleConfigurableParameters = new ModuleConfigurableParameters();

        }
        #endregion
    }
}
