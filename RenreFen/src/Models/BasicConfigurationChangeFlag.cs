using System.Collections.Generic;
using System.Linq;
using CytaLio;

namespace RenreFen.Models
{
    /// <summary>
    /// One configurable register in an edit or a saved profile: its own copy of the command (the
    /// value to write, and Select when it is to be written) and the line that reports the change.
    /// The methods compare the copy with the live command of the same register in a command
    /// service list.
    /// </summary>
    public class BasicConfigurationChangeFlag
    {
        public CommandSequence CommandReference { get; set; }

        public string EventLogDetail { get; set; } = "";

        /// <summary>
        /// First flag whose command is at the register; with isBaseRegister only the low byte is
        /// compared, as for module registers. Flags without a command are skipped.
        /// </summary>
        public static BasicConfigurationChangeFlag GetConfigFlag(List<BasicConfigurationChangeFlag> configFlags, int register, bool isBaseRegister = false)
        {
            if (configFlags == null)
                return null;
            return configFlags.FirstOrDefault(configFlag => configFlag != null && configFlag.CommandReference != null &&
                                                            (isBaseRegister ? (configFlag.CommandReference.Register & 0xFF) : configFlag.CommandReference.Register) == register);
        }

        /// <summary>
        /// Marks the flag for writing and records the change from the value the live command holds.
        /// </summary>
        public void SelectForUpdate(List<CommandSequence> commands)
        {
            CommandSequence command = commands?.FirstOrDefault(cmd => cmd.Register == CommandReference.Register);
            CommandReference.Select = true;
            EventLogDetail = string.Format("[{0}] {1} | Update from {2} to {3} ",
                                           CommandReference.RegisterHex,
                                           CommandReference.Name,
                                           command != null ? command.ActualData : "",
                                           CommandReference.ActualData);
        }

        /// <summary>
        /// After the read back: a selected flag is compared as a number with the live command and
        /// gets " SUCCESSFUL." or " FAILED." added to its line. Anything else counts as successful.
        /// </summary>
        public bool ExecuteVerification(List<CommandSequence> commands)
        {
            bool isUpdateSuccessful = true;
            if (CommandReference != null && CommandReference.Select && commands != null)
            {
                CommandSequence command = commands.FirstOrDefault(cmd => cmd.Register == CommandReference.Register);
                if (command != null)
                {
                    uint expectedValue = Command.ConvertDataByteHexValue(CommandReference.Data);
                    uint actualValue = Command.ConvertDataByteHexValue(command.Data);
                    isUpdateSuccessful = expectedValue == actualValue;
                    EventLogDetail += isUpdateSuccessful ? " SUCCESSFUL." : " FAILED.";
                }
            }
            return isUpdateSuccessful;
        }

        /// <summary>
        /// Unselects the flag and the live command, and clears the line.
        /// </summary>
        public void Reset(List<CommandSequence> commands)
        {
            if (CommandReference != null)
            {
                CommandReference.Select = false;
                EventLogDetail = "";
                if (commands != null)
                {
                    foreach (CommandSequence command in commands)
                    {
                        if (command.Register == CommandReference.Register)
                            command.Select = false;
                    }
                }
            }
        }

        public static bool ExecuteVerification(List<BasicConfigurationChangeFlag> configFlags, List<CommandSequence> commands)
        {
            bool configStatus = true;
            if (configFlags != null)
            {
                foreach (BasicConfigurationChangeFlag configFlag in configFlags)
                {
                    if (configFlag != null)
                        configStatus &= configFlag.ExecuteVerification(commands);
                }
            }
            return configStatus;
        }

        public static void Reset(List<BasicConfigurationChangeFlag> configFlags, List<CommandSequence> commands)
        {
            if (configFlags != null)
            {
                foreach (BasicConfigurationChangeFlag configFlag in configFlags)
                {
                    if (configFlag != null)
                        configFlag.Reset(commands);
                }
            }
        }

        /// <summary>
        /// Each live command is sent by the next write only when the flag of its register is
        /// selected, and then with the flag's value.
        /// </summary>
        public static void UpdateCommands(List<BasicConfigurationChangeFlag> configFlags, List<CommandSequence> commands)
        {
            if (commands != null)
            {
                foreach (CommandSequence command in commands)
                {
                    BasicConfigurationChangeFlag configFlag = GetConfigFlag(configFlags, command.Register);
                    command.Select = configFlag != null && configFlag.CommandReference.Select;
                    if (command.Select)
                        command.Data = configFlag.CommandReference.Data;
                }
            }
        }

        /// <summary>
        /// After a read: each flag not selected for writing takes the value its live command now
        /// holds, so the next edit and write start from the value last read from the unit.
        /// </summary>
        public static void UpdateFromCommands(List<BasicConfigurationChangeFlag> configFlags, List<CommandSequence> commands)
        {
            if (configFlags != null && commands != null)
            {
                foreach (BasicConfigurationChangeFlag configFlag in configFlags)
                {
                    if (configFlag != null && configFlag.CommandReference != null && !configFlag.CommandReference.Select)
                    {
                        foreach (CommandSequence command in commands)
                        {
                            if (command.Register == configFlag.CommandReference.Register && command.Data != null)
                                configFlag.CommandReference.Data = (byte[])command.Data.Clone();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The lines of the selected flags.
        /// </summary>
        public static List<string> GetSelectedEventLogDetails(List<BasicConfigurationChangeFlag> configFlags)
        {
            List<string> eventLogDetails = new List<string>();
            if (configFlags != null)
            {
                foreach (BasicConfigurationChangeFlag configFlag in configFlags)
                {
                    if (configFlag != null && configFlag.CommandReference != null && configFlag.CommandReference.Select)
                        eventLogDetails.Add(configFlag.EventLogDetail);
                }
            }
            return eventLogDetails;
        }
    }
}
