/*
 * Runs one pass over the selected commands in list order on a BackgroundWorker thread. Each
 * command is reported through ReportProgress, and a log row is built in DataLogString. The row
 * holds the date, the time and the pass number, then one entry per selected command. At the end of
 * a pass the shared complete flag is set, a null progress report marks the end, and LoopCounter
 * advances. An exception stops the pass and is stored in IsError and ErrorMessage instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using RenreFen.Models;
using CytaLio;
using System.Threading;
using System.ComponentModel;



namespace RenreFen.Services
{
    public class SequenceCommandServices
    {
        /// <summary>
        /// Without an argument, the device address defaults to 224.
        /// </summary>
        public SequenceCommandServices(byte address = 224)
        {
            DeviceAddress = address;
        }

        public byte DeviceAddress { get; set; }

        public bool IsError { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsDataLogEnable { get; set; }

        public bool IsAbort { get; set; }

        public bool IsPolled { get; set; }

        public int LoopCounter { get; set; }

        public bool IsSingleExecutionCommand { get; set; }

        public List<CommandSequence> CommandSequenceList { get; set; }

        public List<string> DataLogString { get; set; }

        public bool IsSingleExecutionComplete { get; set; }

        public void ExecuteCommand(BackgroundWorker worker)
        {
            try
            {
                if (CommandSequenceList != null)
                {

                    // Gates on the shared MainCommandSequenceService flags, not this instance's;
                    // once a pass sets complete, later calls do nothing until it is cleared. The
                    // display clears IsPolled before complete when a run ends, so IsPolled is
                    // read after complete: a loop pass that saw the run still polled does not
                    // run it once more.
                    if (MainCommandServices.MainCommandSequenceService.IsSingleExecutionComplete == false
                        && MainCommandServices.MainCommandSequenceService.IsPolled)
                    {
                        // A new row is created each pass, so the previous pass's log is replaced,
                        // not appended to.
                        string date = DateTime.Now.ToShortDateString();
                        string currentTime = DateTime.Now.ToLongTimeString();
                        DataLogString = new List<string>();
                        DataLogString.Add(date);
                        DataLogString.Add(currentTime);
                        DataLogString.Add(LoopCounter.ToString());
                        // Unselected commands are skipped and add no log entry, so the row length
                        // depends on how many are selected.
                        for (int i = 0; i < CommandSequenceList.Count; i++)
                        {
                            CommandSequence command = CommandSequenceList[i];
                            if (command.Select)
                            {
                                // Abort is checked only before each selected command. Breaking out
                                // still reaches the lines that set complete and advance
                                // LoopCounter.
                                if (IsAbort)
                                {
                                    ErrorMessage = " Modbus Command Execution Abort Detected";
                                    break;
                                }
                                else
                                {
                                    if (command.IsWrite)
                                    {

                                        command.ExecuteWrite();

                                    }
                                    else
                                    {
                                        command.ExecuteRead();
                                    }
                                    // IsError is overwritten per command, so it reflects the last
                                    // command run.
                                    IsError = command.IsError;

                                }
                                // The percentage is always 100; the receiver reads the command
                                // object itself.
                                worker.ReportProgress(100, command);
                                // A failed command logs its status message in place of data.
                                if (!IsError)
                                 DataLogString.Add(command.ActualData);
                                else
                                    DataLogString.Add(command.MessageStatus);

                                Console.WriteLine("Send Multiple Registers:" + command.RegisterHex + "||" + command.Name + "||" + command.ActualData + "||" + command.Delay);
                                // Blocks this worker thread for Delay milliseconds before the next
                                // command.
                                Thread.Sleep(command.Delay);
                                command = null;
                            }
                        }     // End For Loop

                        // Reached after a full loop or an abort, but not after an exception.
                        MainCommandServices.MainCommandSequenceService.IsSingleExecutionComplete = true;
                        worker.ReportProgress(100, null);
                        // The first pass logs 0, the next logs 1.
                        LoopCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure leaves complete unset and LoopCounter unchanged, and DataLogString
                // keeps the partial row.
                IsError = true;
                ErrorMessage = ex.Message;
            }

        }


    }
}
