/*
 * Builds Modbus command lists for a device's case and its plug-in modules from one device
 * definition. SetDevice stores the device and caches two templates: the enabled CASE-group
 * commands and the enabled MODULE1-group commands. GetAllCommandList copies the MODULE1 template
 * once per slot, moving each register's high byte to that slot's ModuleAddress value and renaming
 * it. The other getters filter copies of the cached templates by register or service category, or
 * wrap them in CommandSequence objects. SetDevice must run first: until then the templates are
 * null, most getters return empty lists, and the list builders and GetCaseConfigurableCommands
 * throw.
 */
using CytaLio;
using CytaLio.XDb;
using System;
using System.Collections.Generic;
using System.Linq;
using static RenreFen.Models.DeviceConfiguration;

namespace RenreFen.Services;
public static class CommandGenerator
{
		/// <summary>
		/// The device whose command table every template and lookup reads; only SetDevice assigns
		/// it, and it stays null until then.
		/// </summary>
		private static Device NPDevice;

		/// <summary>
		/// The templates are rebuilt on every call, and lists returned earlier are separate objects
		/// that are not updated.
		/// </summary>
		public static void SetDevice(Device device)
		{
				NPDevice = device;
				ExtractCommands();
		}

		//==================================================




		public static List<Command> CaseBaseCommands
		{
				// Enabled commands of the CASE group, set by ExtractCommands; GetAllCommandList
				// adds these objects as they are, without copying, ahead of the module commands.
				get;
				set;
		}

		/// <summary>
		/// Enabled commands of the MODULE1 group, used as the template for every module slot;
		/// lookups in this class treat their registers as 0x1000 plus an offset.
		/// </summary>
		public static List<Command> ModuleBaseCommands
		{
				get;
				set;
		}

		/// <summary>
		/// Returns the case commands followed by one renamed, rebased copy of the module template
		/// for each of the first caseCoveredSlot slots, plus an output-2 set per slot when
		/// isDualOutputDetected is true. A caseCoveredSlot of zero or less gives just the case
		/// commands. It must not exceed the number of ModuleAddress values (that count minus 16
		/// with dual output), or the array index throws.
		/// </summary>
		public static List<Command> GetAllCommandList(int caseCoveredSlot, bool isDualOutputDetected = false)
		{
				List<Command> commandList = new List<Command>();

				// Enum.GetValues returns the values in ascending value order; slot i uses entry i,
				// and its second output uses entry i + 16.
				var moduleAddresses = Enum
						.GetValues(typeof(ModuleAddress))
						.Cast<ModuleAddress>()  
						.ToArray();

				commandList.AddRange(CaseBaseCommands); //CaseBaseCommands

				for (int i = 0; i < caseCoveredSlot; i++)
				{

						foreach (Command command in ModuleBaseCommands) //MODULE BASED
						{
								if (command != null)
								{
										// Only the object returned here is rebased and renamed,
										// and the template is left untouched, so the same template
										// can serve every slot.
										var commandChild = XMLSerializer.CreateObjectDeepCopy<Command>(command);
										var register = commandChild.Register;
										// Only the low byte of the template register is kept as
										// the offset, and the enum value is cast to byte to supply
										// the high byte. Example: template 0x1075 with a slot
										// value of 0x12 gives 0x12 * 256 + 0x75 = 0x1275.
										byte lowByte = (byte)(register & 0xFF);
										int moduleRegisterBase = (byte)moduleAddresses[i] * 256;

										commandChild.Register = (ushort)(moduleRegisterBase + lowByte);
										commandChild.GroupCategory = "MODULE" + (i + 1);
										// A name starting with MODULE has every MODULE in it
										// replaced by the group, so MODULE_TEMP in slot 3 becomes
										// MODULE3_TEMP; any other name is prefixed, so TEMP also
										// becomes MODULE3_TEMP.
										if (commandChild.Name.StartsWith("MODULE"))
										{
												commandChild.Name = commandChild.Name.Replace("MODULE", commandChild.GroupCategory);
										}
										else
										{
												commandChild.Name = string.Format("{0}_{1}", commandChild.GroupCategory, commandChild.Name);
										}
										Console.WriteLine("Modbus Command New Name : " + commandChild.Name);
										commandList.Add(commandChild);
								}
						}

						// Each slot's output-2 copies are added right after its output-1 copies,
						// so the list runs slot by slot rather than output by output.
						if (isDualOutputDetected)
						{
								foreach (Command command in ModuleBaseCommands) //MODULE BASED
								{
										if (command != null)
										{
												// The second output only repeats base commands with
												// register 0x1070 or above. Their low byte keeps the
												// offset, and the high byte is the slot's output 2
												// address, sixteen entries further into ModuleAddress.
												if (command.Register >= 0x1070)
												{
														var commandChild = XMLSerializer.CreateObjectDeepCopy<Command>(command);
														var register = commandChild.Register;
														byte lowByte = (byte)(register & 0xFF);
														int moduleRegisterBase = (byte)moduleAddresses[i + 16] * 256;

														commandChild.Register = (ushort)(moduleRegisterBase + lowByte);
														// Names here use the _V2 suffix, while the
														// per-module overload uses _OUTPUT2, so the two
														// builders give different names for the same
														// registers.
														commandChild.GroupCategory = "MODULE" + (i + 1) + "_V2";
														if (commandChild.Name.StartsWith("MODULE"))
														{
																commandChild.Name = commandChild.Name.Replace("MODULE", commandChild.GroupCategory);
														}
														else
														{
																commandChild.Name = string.Format("{0}_{1}", commandChild.GroupCategory, commandChild.Name);
														}
														Console.WriteLine("Modbus Command New Name : " + commandChild.Name);
														commandList.Add(commandChild);
												}
										}
								}
						}
				}

				return commandList;
		}


		/// <summary>
		/// Per-slot variant: detectedModules[i] says whether slot i is fitted and
		/// detectedDualOutputModule[i] whether it has two outputs, so the second array must be at
		/// least as long as the first. Unfitted slots are skipped but keep their index, so a module
		/// found only in slot 4 is still MODULE4 at the fourth slot's address.
		/// </summary>
		public static List<Command> GetAllCommandList(bool[] detectedModules, bool[] detectedDualOutputModule)
		{
				List<Command> commandList = new List<Command>();

				ModuleAddress[] moduleAddresses = Enum
						.GetValues(typeof(ModuleAddress))
						.Cast<ModuleAddress>()
						.ToArray();

				commandList.AddRange(CaseBaseCommands);


				for (int i = 0; i < detectedModules.Length; i++)
				{
						if (detectedModules[i])
						{

								bool isDualOutput = detectedDualOutputModule[i];

								// A single-output module gets the same rebased copies as in the
								// other overload, under the plain MODULE{n} group.
								if (!isDualOutput)
								{
										foreach (Command command in ModuleBaseCommands) //MODULE BASED
										{
												if (command != null)
												{
														var commandChild = XMLSerializer.CreateObjectDeepCopy<Command>(command);
														var register = commandChild.Register;
														byte lowByte = (byte)(register & 0xFF);
														int moduleRegisterBase = (byte)moduleAddresses[i] * 256;

														commandChild.Register = (ushort)(moduleRegisterBase + lowByte);
														commandChild.GroupCategory = "MODULE" + (i + 1);
														if (commandChild.Name.StartsWith("MODULE"))
														{
																commandChild.Name = commandChild.Name.Replace("MODULE", commandChild.GroupCategory);
														}
														else
														{
																commandChild.Name = string.Format("{0}_{1}", commandChild.GroupCategory, commandChild.Name);
														}
														Console.WriteLine("Modbus Command New Name : " + commandChild.Name);
														commandList.Add(commandChild);
												}
										}
								}
								else
								{
										foreach (Command command in ModuleBaseCommands) //MODULE BASED
										{
												if (command != null)
												{
														//OUTPUT 1

														var commandChild = XMLSerializer.CreateObjectDeepCopy<Command>(command);
														var register = commandChild.Register;
														byte lowByte = (byte)(register & 0xFF);

														// Output 1 of a dual module leaves out template
														// offsets 0x8B to 0x95; such a copy is made and then
														// discarded. Example: 0x1090 is dropped, while
														// 0x1075 is added as MODULE{n}_OUTPUT1 at the slot's
														// address.
														if (lowByte >= 0x8B && lowByte <= 0x95) //139 to 149
														{

														}
														else
														{




																int moduleRegisterBase = (byte)moduleAddresses[i] * 256;

																commandChild.Register = (ushort)(moduleRegisterBase + lowByte);
																commandChild.GroupCategory = "MODULE" + (i + 1) + "_OUTPUT1";
																if (commandChild.Name.StartsWith("MODULE"))
																{
																		commandChild.Name = commandChild.Name.Replace("MODULE", commandChild.GroupCategory);
																}
																else
																{
																		commandChild.Name = string.Format("{0}_{1}", commandChild.GroupCategory, commandChild.Name);
																}
																Console.WriteLine("Modbus Command New Name : " + commandChild.Name);
																commandList.Add(commandChild);
														}
												}
										}




										//OUTPUT 2
										foreach (Command command in ModuleBaseCommands) //MODULE BASED
										{
												if (command != null)
												{

													
														var commandChild = XMLSerializer.CreateObjectDeepCopy<Command>(command);
														var register = commandChild.Register;
														byte lowByte = (byte)(register & 0xFF);

														// Output 2 leaves out offsets 0x8C to 0x92 and takes
														// only offsets 0x70 and above, at the address
														// sixteen entries further on. So offsets 0x8B and
														// 0x93 to 0x95 appear only under output 2, offsets
														// below 0x70 only under output 1, and the rest from
														// 0x70 up under both.
														if (lowByte >= 0x8C && lowByte <= 0x92) //140 to 146
														{

														}
														else
														{

																if (lowByte >= 0x70) //112 to 255
																{
																		int moduleRegisterBase = (byte)moduleAddresses[i + 16] * 256;

																		commandChild.Register = (ushort)(moduleRegisterBase + lowByte);
																		commandChild.GroupCategory = "MODULE" + (i + 1) + "_OUTPUT2";
																		if (commandChild.Name.StartsWith("MODULE"))
																		{
																				commandChild.Name = commandChild.Name.Replace("MODULE", commandChild.GroupCategory);
																		}
																		else
																		{
																				commandChild.Name = string.Format("{0}_{1}", commandChild.GroupCategory, commandChild.Name);
																		}
																		Console.WriteLine("Modbus Command New Name : " + commandChild.Name);
																		commandList.Add(commandChild);
																}
														}
												}
										}




								}
						}
				}

				return commandList;
		}



		/// <summary>
		/// Refreshes both templates from NPDevice; GetModuleCommands() with no arguments binds to
		/// the private string overload and its MODULE1 default.
		/// </summary>
		public static void ExtractCommands()
		{
				CaseBaseCommands = GetCaseCommands();
				ModuleBaseCommands = GetModuleCommands();
		}

		//==================================================


		public static List<Command> GetCommands(List<ushort> registerList)
		{
				// Looks up each register in the device table in the given order. Registers with no
				// command are skipped, and with no device the result is empty. The objects are
				// added as GetCommand returns them, with no deep copy here.
				var cmdList = new List<Command>();
						foreach (ushort register in registerList)
						{
								if (NPDevice != null)
								{
										var cmd = NPDevice.GetCommand(register);
										if (cmd != null)
										{
												cmdList.Add(cmd);
										}
								}
						}

				return cmdList;
		}

		// Gets copies of the CaseBaseCommands matching the given registers
		public static List<Command> GetCaseCommands(List<ushort> registerList)
		{
				// For each requested register, only the first matching template is copied, so
				// duplicates in registerList give duplicate copies and unknown registers are
				// dropped.
				var sequenceList = new List<Command>();

				foreach (ushort register in registerList)
				{
						if (CaseBaseCommands != null)
						{
								var matchingCommands = CaseBaseCommands.Where(cmd => cmd.Register == register);
								if (matchingCommands.Any())
								{
										Command command = matchingCommands.First();
										sequenceList.Add(XMLSerializer.CreateObjectDeepCopy<Command>(command));
								}
						}
				}

				return sequenceList;
		}

		public static List<Command> GetCaseConfigurableCommands()
		{
				// Takes case-range commands (register 0 to 255) that are enabled and a single read
				// or write. They come from the whole device table rather than CaseBaseCommands, so
				// the group is not checked. NPDevice is used without a null check, so SetDevice
				// must have run.
				var sequenceList = new List<Command>();

				foreach (Command command in NPDevice.Commands)
				{
						if (command != null && command.Register <= 255 && command.Enabled && (command.Transaction == Command.Transactions.SingleRead || command.Transaction == Command.Transactions.SingleWrite))
						{
								sequenceList.Add(XMLSerializer.CreateObjectDeepCopy<Command>(command));
						}
				}

				return sequenceList;
		}



		//=====================
		public static List<Command> GetModuleConfigurableCommands()
		{
				// Same filter as the case version but over the module template, which is
				// null-checked, so this returns an empty list before SetDevice.
				var sequenceList = new List<Command>();
				if (ModuleBaseCommands != null)
				{
						foreach (Command command in ModuleBaseCommands)
						{
								// The bound of 255 is the offset into the MODULE1 base range
								// (0x1000-0x10FF), as the case's is into 0x0000-0x00FF.
								if (command != null && command.Register <= 0x1000 + 255 && command.Enabled && (command.Transaction == Command.Transactions.SingleRead || command.Transaction == Command.Transactions.SingleWrite))
								{
										sequenceList.Add(XMLSerializer.CreateObjectDeepCopy<Command>(command));
								}
						}
				}
				return sequenceList;
		}



		//---------------

		// Gets copies of the ModuleBaseCommands matching the given registers
		public static List<Command> GetModuleCommands(List<ushort> registerList)
		{
				var sequenceList = new List<Command>();

				foreach (ushort register in registerList)
				{
						if (ModuleBaseCommands != null)
						{
								// registerList holds offsets, not full registers: offset 0x75 is
								// looked up as 0x1075. The ushort cast wraps, so an offset of
								// 0xF000 becomes register 0x0000.
								ushort baseRegister = (ushort)(0x1000 + register);
								var matchingCommands = ModuleBaseCommands.Where(cmd => cmd.Register == baseRegister);
								if (matchingCommands.Any())
								{
										Command command = matchingCommands.First();
										sequenceList.Add(XMLSerializer.CreateObjectDeepCopy<Command>(command));
								}
						}
				}

				return sequenceList;
		}

		public static List<Command> GetCaseCommands()
		{
				var commands = new List<Command>();

				if (NPDevice != null)
				{
						// The match is case-insensitive only on the stored category, and a command
						// with a null GroupCategory makes ToUpper throw here.
						var caseCommands = NPDevice.Commands.Where(cmd => cmd.GroupCategory.ToUpper() == "CASE" && cmd.Enabled);
						if (caseCommands != null)
						{
								commands.AddRange(caseCommands.ToList());
						}
				}

				return commands;
		}

		// Gets the CommandSequence list related to Blackbox services
		public static List<CommandSequence> GetBlackboxCommandSequence()
		{
				var commandSequences = new List<CommandSequence>();

				if (NPDevice != null)
				{
						// Filters the whole device table, so enabled blackbox commands from any
						// group are included, not only case commands.
						var blackboxCommands = NPDevice.Commands.Where(cmd => cmd.ServicesCategory == Command.CommandServicesCategory.BLACKBOX && cmd.Enabled);
						if (blackboxCommands != null)
						{
								foreach (var cmd in blackboxCommands)
								{
										var workingCommand = XMLSerializer.CreateObjectDeepCopy<Command>(cmd);
										// Every sequence gets address 0xE0, read access, a 50
										// delay and a zeroed data buffer of two bytes per DataSize
										// unit; for example, DataSize 2 gives 4 bytes.
										var sequence = new CommandSequence
										{
												Address = 0xE0,
												Name = workingCommand.Name,
												Register = workingCommand.Register,
												Transaction = workingCommand.Transaction,
												CommandTransaction = CommandSequence.Access.Read,
												DataFormat = workingCommand.DataFormat,
												DataSize = workingCommand.DataSize,
												GroupCategory = workingCommand.GroupCategory,
												Delay = 50, // Default delay
												Data = new byte[workingCommand.DataSize * 2], // Initialize data array
												Multiplier = workingCommand.Multiplier,
												Enabled = true,
												ReadFunctionCode = workingCommand.ReadFunctionCode,
												WriteFunctionCode = workingCommand.WriteFunctionCode,
												Select = false, // Default value
																				DisableTwosComplement = workingCommand.DisableTwosComplement

										};
										commandSequences.Add(sequence);
										workingCommand = null; // Clear the reference to allow garbage collection
								}
						}
				}

				return commandSequences;
		}

		// Gets the enabled commands of a group category
		private static List<Command> GetModuleCommands(string searchString = "MODULE1")
		{
				var commands = new List<Command>();

				// With no device the list stays empty.
				if (NPDevice != null)
				{
						// The non-short-circuit & still evaluates both sides; the result is the
						// same as && here. The comparison is case-insensitive only on the command
						// side, so searchString must be upper case.
						var moduleCommands = NPDevice.Commands.Where(cmd => cmd.GroupCategory.ToUpper() == searchString & cmd.Enabled);
						if (moduleCommands != null)
						{
								commands.AddRange(moduleCommands.ToList());
						}
				}


				return commands;
		}

		// Method to filter CaseBaseCommands based on ServicesCategory and populate a new list
		public static List<Command> GetCaseCommands(Command.CommandServicesCategory servicesCategory)
		{
				var filteredCommands = new List<Command>();

				// Filters the cached case template, so it only sees enabled CASE commands captured
				// at the last SetDevice.
				if (CaseBaseCommands != null)
				{
						foreach (var cmd in CaseBaseCommands)
						{
								if (cmd.ServicesCategory == servicesCategory)
								{
										filteredCommands.Add(XMLSerializer.CreateObjectDeepCopy<Command>(cmd));
								}
						}
				}

				return filteredCommands;
		}

		// Gets the CommandSequence list related to Case services
		public static List<CommandSequence> GetCaseCommandSequence(Command.CommandServicesCategory servicesCategory)
		{
				// Builds the same sequences as GetBlackboxCommandSequence but from the cached case
				// template. CommandTransaction is set to Read even when the command's own
				// transaction is a write.
				var commandSequences = new List<CommandSequence>();

				if (CaseBaseCommands != null)
				{
						foreach (var cmd in CaseBaseCommands)
						{
								if (cmd.ServicesCategory == servicesCategory)
								{
										var workingCommand = XMLSerializer.CreateObjectDeepCopy<Command>(cmd);
										var sequence = new CommandSequence
										{
												Address = 0xE0,
												Name = workingCommand.Name,
												Register = workingCommand.Register,
												Transaction = workingCommand.Transaction,
												CommandTransaction = CommandSequence.Access.Read,
												DataFormat = workingCommand.DataFormat,
												DataSize = workingCommand.DataSize,
												GroupCategory = workingCommand.GroupCategory,
												Delay = 50, // Default delay
												Data = new byte[workingCommand.DataSize * 2], // Initialize data array
												Multiplier = workingCommand.Multiplier,
												Enabled = true,
												ReadFunctionCode = workingCommand.ReadFunctionCode,
												WriteFunctionCode = workingCommand.WriteFunctionCode,
												Select = false, // Default value
																				DisableTwosComplement = workingCommand.DisableTwosComplement

										};
										commandSequences.Add(sequence);
										workingCommand = null; // Clear the reference to allow garbage collection
								}
						}
				}

				return commandSequences;
		}

		// Filters ModuleBaseCommands based on ServicesCategory and populate a new list
		public static List<Command> GetModuleCommands(Command.CommandServicesCategory servicesCategory)
		{
				var filteredCommands = new List<Command>();

				// Copies keep the MODULE1 template registers; they are not rebased to any slot.
				if (ModuleBaseCommands != null)
				{
						foreach (var cmd in ModuleBaseCommands)
						{
								if (cmd.ServicesCategory == servicesCategory)
								{
										filteredCommands.Add(XMLSerializer.CreateObjectDeepCopy<Command>(cmd));
								}
						}
				}

				return filteredCommands;
		}

		// Gets the CommandSequence list related to Module services
		public static List<CommandSequence> GetModuleCommandSequence(Command.CommandServicesCategory servicesCategory)
		{
				var commandSequences = new List<CommandSequence>();

				// Sequences are built from the module template, so their registers are MODULE1
				// values and are not rebased per slot as GetAllCommandList does.
				if (ModuleBaseCommands != null)
				{
						foreach (var cmd in ModuleBaseCommands)
						{
								if (cmd.ServicesCategory == servicesCategory)
								{
										var workingCommand = XMLSerializer.CreateObjectDeepCopy<Command>(cmd);
										var sequence = new CommandSequence
										{
												Address = 0xE0,
												Name = workingCommand.Name,
												Register = workingCommand.Register,
												Transaction = workingCommand.Transaction,
												CommandTransaction = CommandSequence.Access.Read,
												DataFormat = workingCommand.DataFormat,
												DataSize = workingCommand.DataSize,
												GroupCategory = workingCommand.GroupCategory,
												Delay = 50, // Default delay
												Data = new byte[workingCommand.DataSize * 2], // Initialize data array
												Multiplier = workingCommand.Multiplier,
												Enabled = true,
												ReadFunctionCode = workingCommand.ReadFunctionCode,
												WriteFunctionCode = workingCommand.WriteFunctionCode,
												Select = false, // Default value
																				DisableTwosComplement = workingCommand.DisableTwosComplement

										};
										commandSequences.Add(sequence);
										workingCommand = null; // Clear the reference to allow garbage collection
								}
						}
				}

				return commandSequences;
		}




		/// <summary>
		/// Case is 0 and the modules are 1 to 16, the same numbers the list builders use as n in
		/// MODULE{n} for slot index i = n - 1.
		/// </summary>
		public enum DeviceType
		{
				Case = 0,
				Module1 = 1,
				Module2 = 2,
				Module3 = 3,
				Module4 = 4,
				Module5 = 5,
				Module6 = 6,
				Module7 = 7,
				Module8 = 8,
				Module9 = 9,
				Module10 = 10,
				Module11 = 11,
				Module12 = 12,
				Module13 = 13,
				Module14 = 14,
				Module15 = 15,
				Module16 = 16
		}
}
