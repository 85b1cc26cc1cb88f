using CytaLio;

namespace RenreFen.Models
{
    /// <summary>
    /// Identity of the case, filled by DetailsViewModel.RefreshStaticInformation, and the
    /// simulated choice of which of the 16 slots hold a module.
    /// </summary>
    public class CaseStaticParameters : IStaticParameters
    {
        private ModuleGroup m_ActiveModuleSelection = new ModuleGroup(Device.MaxModule, "Module");

        public ModuleGroup ActiveModuleSelection
        {
            get => m_ActiveModuleSelection;
            set
            {
                m_ActiveModuleSelection = value;
                OnPropertyChanged();
            }
        }
    }
}
