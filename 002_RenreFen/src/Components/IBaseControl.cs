using System.Collections.Generic;
using System.ComponentModel;
using CytaLio;

namespace RenreFen.Components
{
    /// <summary>
    /// A control that reads its own commands on a background worker and shows the results.
    /// </summary>
    public interface IBaseControl
    {
        byte DeviceAddress { get; set; }
        bool IsPolled { get; set; }
        bool IsAbort { get; set; }
        bool isError { get; set; }
        int PollingDelay { get; set; }
        string ErrorMessage { get; set; }
        List<Command> Commands { get; set; }

        void InitializedDisplay();
        void Execute(BackgroundWorker worker);
        void RefreshDisplay(ProgressChangedEventArgs e);
        void UpdateDisplay(Command command);
        void ExtractCommand();
    }
}
