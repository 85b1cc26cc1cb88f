/*
 * Reads a device's case registers to learn its model, model ID, firmware revision and a 16-bit map
 * of occupied module slots, then reads the model of each occupied slot and turns all of this into
 * per-slot states for the UI. The constructor builds the case commands and sixteen per-slot model
 * commands from a reference device. A background worker then calls Execute or
 * ExecuteScannedDevice, and UpdateProperties or UpdateAllProperties copy the read data into the
 * properties. ExecuteModuleModelCommand has to run after ModuleDetected is set, because
 * ActiveModules decides which slots are read. Slot models and dual-output flags are kept in two
 * parallel arrays indexed by slot, which ActiveModuleStates combines with the model prefix.
 */
using CytaLio;
using CytaLio.XDb;
using static RenreFen.Models.DeviceConfiguration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace RenreFen.Services
{
	public class AutoDetection
	{

		#region Attributes
		/// <summary>
		/// CheckActiveMode sets only OnlineMode and OfflineMode; the other values are never
		/// assigned in this class.
		/// </summary>
		public enum UIMode
		{
			OnlineMode,
			BootloadMode,
			OfflineMode,
			SimulationMode
		}
		/// <summary>
		/// Model string per slot, where index 0 is slot 1 and "EMPTY" marks a slot whose model was
		/// not read. A sized array with an initializer makes Device.MaxModule a compile-time
		/// constant equal to 16.
		/// </summary>
		string[] m_DetectModelModules = new string[Device.MaxModule] { "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY",
			"EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY"};
		ModuleState[] m_DetectModelStates = new ModuleState[Device.MaxModule] 
		{ ModuleState.EmptySlot, ModuleState.EmptySlot, ModuleState.EmptySlot, ModuleState.EmptySlot,
			ModuleState.EmptySlot, ModuleState.EmptySlot, ModuleState.EmptySlot, ModuleState.EmptySlot,
			ModuleState.EmptySlot, ModuleState.EmptySlot, ModuleState.EmptySlot, ModuleState.EmptySlot,
			ModuleState.EmptySlot, ModuleState.EmptySlot, ModuleState.EmptySlot, ModuleState.EmptySlot};
		/// <summary>
		/// Per-slot flags set from the model suffix in UpdateModelListProperties. GetModuleStates
		/// reads them for the dual-output slot rules.
		/// </summary>
		bool[] m_ActiveDualOutputModule = new bool[Device.MaxModule];
		/// <summary>
		/// Case registers read on every detection, sent in this order. UpdateProperties maps 2 to
		/// Model, 117 to the slot bitmap, 38 to FWRevision and 0 to ModelID.
		/// </summary>
		List<ushort> registers = new List<ushort> { 2, 117, 38, 0 };
		#endregion
		#region Constructor
		/// <summary>
		/// With a null reference device nothing is built, so ScannedDevices, Commands and
		/// ModuleModelCommands stay null and the Execute methods return without reading.
		/// </summary>
		public AutoDetection(Device referenceDevice, byte deviceAddress = 224, int pollingDelay = 100)
		{

			this.DeviceAddress = deviceAddress;
			this.PollingInterval = pollingDelay;

			if (referenceDevice != null)
			{
				ScannedDevices = new ScanDevices(referenceDevice);
				// ScannedDevices has to be assigned first, because the case commands are taken
				// from its StaticCommand list.
				Commands = GetCaseMainModelCommands(this.registers);
				this.ExtractModuleModelCommand();
			}

		}
		#endregion
		#region Properties
		public bool isError { get; set; }
		public bool isPolled { get; set; }
		public bool isScanAddressDevicePolled { get; set; }
		public byte DeviceAddress { get; set; }
		public string ErrorMessage { get; set; }
		public List<Command> Commands { get; set; }
		public List<Command> ModuleModelCommands { get; set; }
		public ScanDevices ScannedDevices { get; set; }
		public string Model { get; set; }
		public string ModelID { get; set; }
		public string FWRevision { get; set; }
		public int ModuleDetected { get; set; }
		/// <summary>
		/// Recomputed on each get from ModuleDetected, so it follows the last value applied from
		/// register 117.
		/// </summary>
		public bool[] ActiveModules
		{
			get
			{
				return GetActiveModules(this.ModuleDetected);
			}
		}
		public bool[] ActiveDualOutputModule
		{
			get
			{
				return m_ActiveDualOutputModule;
			}
		}
		public string[] DetectModelModules
		{
			get
			{
				return m_DetectModelModules;
			}
		}
		/// <summary>
		/// Combines the slot bitmap, the dual-output flags and the Model prefix on every get; it
		/// needs Model set to return anything other than default states.
		/// </summary>
		public ModuleState[] ActiveModuleStates
		{
			get
			{
				return this.GetModuleStates(this.ActiveModules,this.ActiveDualOutputModule);
			}
		}
		public int DetectedModuleCount
		{
			get
			{
				return this.ModuleDetectedCount(this.ActiveModules);
			}
		}
		public UIMode ActiveMode { get; set; }
		public int PollingInterval { get; set; }
		/// <summary>
		/// True as soon as any slot's dual-output flag is set; with all sixteen flags false it is
		/// false.
		/// </summary>
		public bool IsDualOutputPresent
		{
			get
			{
				if (m_ActiveDualOutputModule != null)
				{
					int trueCounter = 0;

					for (int i = 0; i < m_ActiveDualOutputModule.Length; i++)
					{
						bool item = m_ActiveDualOutputModule[i];

						if (item) trueCounter++;
					}
					return trueCounter > 0;
				}

				else
					return false;
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Reads each case command in list order at the current DeviceAddress, pausing
		/// PollingInterval milliseconds after each one. Each command goes to the worker's progress
		/// report so the UI side can apply it through UpdateProperties. Read errors are not checked
		/// here, and no rescan happens.
		/// </summary>
		public void Execute(BackgroundWorker worker)
		{
			try
			{
				if (this.Commands != null)
				{
					// Stays true while the loop runs, so callers can tell that a poll is in
					// progress.
					isScanAddressDevicePolled = true;

					//Generate device commands and fetch data
					foreach (Command item in this.Commands)
					{
						Command tempCMD = item;
						tempCMD.Address = DeviceAddress;

						if (tempCMD != null)
						{
							tempCMD.ExecuteRead();
				            Thread.Sleep(this.PollingInterval);

                            worker.ReportProgress(1, tempCMD); // this will signal the UI to update data per line

                            Console.WriteLine($"Execute Auto Detection Command {tempCMD.Name}");
                        }
					}

					// Also cleared by the catch below when a read throws.
					isScanAddressDevicePolled = false;
				}
			}
			catch(Exception ex)
			{
				// Nothing in this class clears isError once it is set.
				isError = true;
				isScanAddressDevicePolled = false;
				ErrorMessage = ex.Message;
			}
			
		}
		/// <summary>
		/// Reads the case commands and, if one fails for a reason other than the communication
		/// interface, scans for the first responding device and adopts its address. All properties
		/// are then rebuilt from the commands' data in one pass by UpdateAllProperties, not through
		/// progress reports. The worker is used only by the scan.
		/// </summary>
		public void ExecuteScannedDevice(BackgroundWorker worker)
        {
			try
			{
				if (ScannedDevices != null)
                {
					isScanAddressDevicePolled = true;

					if (this.Commands != null)
					{
						// A failed read leaves a command's data as it was, so the data of an
						// earlier detection is dropped first: a unit that no longer answers
						// is not taken for online on a refresh.
						foreach (Command item in this.Commands)
							item.Data = null;
						// Nor are the slot models and dual-output flags of an earlier
						// detection kept: a refresh shows the unit now attached.
						for (int i = 0; i < m_DetectModelModules.Length; i++)
						{
							m_DetectModelModules[i] = "EMPTY";
							m_ActiveDualOutputModule[i] = false;
						}

						foreach (Command item in this.Commands)
						{
							Command tempCMD = item;
							tempCMD.Address = DeviceAddress;

							if (tempCMD != null)
							{
								//if Connection fail then break;
								tempCMD.ExecuteRead();

								// The pause is taken only after a successful read; a failed read
								// leads straight to the rescan or the break.
								if (!tempCMD.IsError)
								{
									Console.WriteLine($"Auto Detection Command {item.Name} : {item.ActualData}");
									Thread.Sleep(this.PollingInterval);
								}
								else
								{


									// A read error that did not come from the communication
									// interface is taken to mean the address is wrong, so a scan
									// for the first responding device replaces Model, address,
									// ModelID and FWRevision, and the commands are read again at
									// the address found; a communication failure skips the scan.
									// Either way the remaining commands are not sent.
									if (!tempCMD.IsErrorFromComInterface())
									{
										if(ScannedDevices != null)
										{
											ScannedDevices.ClearDetectedDeviceList();
											ScannedDevices.ExecuteFirstScanDeviceDetectedFromActiveSerialDevice(worker, this.PollingInterval);

											if (ScannedDevices.DetectedDevices != null)
											{
												if(ScannedDevices.DetectedDevices.Count > 0)
												{
													ScanDeviceAttribute deviceDetectedAttribute = ScannedDevices.DetectedDevices[0];

													this.Model = deviceDetectedAttribute.Model;
													this.DeviceAddress = deviceDetectedAttribute.Address;
													this.ModelID = deviceDetectedAttribute.ModelID;
													this.FWRevision = deviceDetectedAttribute.FWRevision;

													// UpdateAllProperties below takes the module map and the
													// rest from these commands.
													foreach (Command command in this.Commands)
													{
														command.Address = DeviceAddress;
														command.ExecuteRead();
													}
												}


											}

										}
									}



									// Stops sending the remaining commands in the first pass,
									// whether or not a device was found. When no device is found,
									// the commands not yet read keep the null data set above.
									break;
								}

							}
						}

						//Update all properties
						this.UpdateAllProperties();
					}



					// Reached after the reads and UpdateAllProperties; an exception skips it, and
					// the catch clears the flag instead.
					isScanAddressDevicePolled = false;

				}
			}
			catch (Exception ex)
			{
				isError = true;
				isScanAddressDevicePolled = false;
				ErrorMessage = ex.Message;
			}
        }
		/// <summary>
		/// Reads the model register of each occupied slot, pausing PollingInterval after each read,
		/// and records the model and the dual-output flag for that slot. The worker may be null, in
		/// which case no progress is reported.
		/// </summary>
		public void ExecuteModuleModelCommand(BackgroundWorker worker = null)
        {
			try
			{
				if (ModuleModelCommands != null)
                {
					int moduleCounter = 0;
					bool[] activeModules = this.ActiveModules;

					foreach (Command item in ModuleModelCommands)
					{
						// The position in ModuleModelCommands is the slot index, so command j is
						// read only when bit j of ModuleDetected is set. Skipped slots keep their
						// previous model and flag.
						if (activeModules[moduleCounter])//Execute Only the active module
						{
							Command tempCMD = item;
							tempCMD.Address = DeviceAddress;

							if (tempCMD != null)
							{
								tempCMD.ExecuteRead();
								Thread.Sleep(this.PollingInterval);

								//Update the list
     							Console.WriteLine("Detected Module Model: " + tempCMD.ActualData);

								this.UpdateModelListProperties(tempCMD);

								if(worker != null) worker.ReportProgress(1, tempCMD); // this will signal the UI to update data per line
							}
						}
						// Incremented for every command, read or skipped, to keep the slot
						// pairing.
						moduleCounter++;
					}

				}
			}
			catch (Exception ex)
			{
				isError = true;
				ErrorMessage = ex.Message;
			}

		}
		/// <summary>
		/// Sets the scan's abort flag; pass false to clear it. With ScannedDevices null, the
		/// resulting exception is recorded in isError and ErrorMessage.
		/// </summary>
		public void AbortDeviceScanning(bool enable = true)
        {
			try
			{
				ScannedDevices.IsAbortScan = enable;				
			}
			catch (Exception ex)
			{
				isError = true;
				ErrorMessage = ex.Message;
			}


		}
		/// <summary>
		/// For each register, in the given order, takes the first StaticCommand whose group is
		/// "CASE" (compared in upper case) and whose Register matches. First throws
		/// InvalidOperationException when no command matches, and that exception leaves the
		/// constructor.
		/// </summary>
		public List<Command> GetCaseMainModelCommands(List<ushort> registerList)
        {
			List<Command> listCMD = new List<Command>();

			foreach (ushort register in registerList)
            {
				if (ScannedDevices.StaticCommand != null)
                {
					IEnumerable<Command> listCMDLinqCase = ScannedDevices.StaticCommand
						.Where(cmd => cmd.GroupCategory.ToUpper() == "CASE");
					if (listCMDLinqCase != null)
                    {

						List<Command> listCMDCase = listCMDLinqCase.ToList();
						if (listCMDCase.Count > 0)
						{
							IEnumerable<Command> listcmdFiltered = listCMDCase
								.Where(cmd => cmd.Register == register);

							if (listcmdFiltered != null)
							{
								Command tempCMD = listcmdFiltered.First();
								listCMD.Add(tempCMD);
							}
						}
					}
				}
			}
			return listCMD;
        }
		#endregion
		#region Helper Methods
		/// <summary>
		/// Builds sixteen independent model commands from a deep copy of the first module command
		/// for register 2. Only the Register differs between them. If no module command exists, the
		/// list stays empty and no slot models are read.
		/// </summary>
		private void ExtractModuleModelCommand()
        {
			List<ushort> registerList = new List<ushort> { 2 };

            List<Command> listModuleCMD = CommandGenerator.GetModuleCommands(registerList);

			ModuleModelCommands = new List<Command>();

			if (listModuleCMD != null)
            {
				if(listModuleCMD.Count > 0)
                {
					const byte moduleSlotMax = 16;

					//Generate list based on the commands
					for (int j = 0; j < moduleSlotMax; j++)
					{
						Command hardCodedCommand = XMLSerializer.CreateObjectDeepCopy(listModuleCMD[0]);
						// Slot j gets (16 + j) * 256 + 2: slot 0 gives 4098 (0x1002) and slot 15
						// gives 31 * 256 + 2 = 7938 (0x1F02). These are the register values
						// matched in UpdateModelListProperties.
						hardCodedCommand.Register = (ushort)(((moduleSlotMax + j) * 256) + 2);
						ModuleModelCommands.Add(hardCodedCommand);
					}
				}
            }


        }
        /// <summary>
        /// Chooses online or offline from the register-38 command's data and the connection state.
        /// OnlineMode needs both a live DataCom connection and a value above zero.
        /// </summary>
        public void CheckActiveMode()
		{
			if (this.Commands != null)
			{
				IEnumerable<Command> queryMode = this.Commands.Where(cmd => cmd.Register == 38);


				// First throws when Commands has no register-38 command; this method does not
				// catch it.
				Command communicationMode = queryMode.First();

				if (communicationMode != null)
				{
					int data = Command.ConvertDataByteToHex(communicationMode.Data);

					if (DataCom.IsConnected)
					{
						if (data > 0)
						{
							ActiveMode = UIMode.OnlineMode;
						}
						else
							ActiveMode = UIMode.OfflineMode;
					}
					else
					{
						ActiveMode = UIMode.OfflineMode;
					}

				}
			}
		}
		/// <summary>
		/// Applies one command passed through a progress report by Execute, using the same register
		/// mapping as UpdateAllProperties. Commands for other registers are ignored.
		/// </summary>
		public void UpdateProperties(ProgressChangedEventArgs e)
		{
			Command tempCMD = (Command)e.UserState;

			if (tempCMD != null)
			{
				switch (tempCMD.Register)
				{
					case 0://Model ID
						ModelID = tempCMD.ActualData;
						break;
					case 2://Model
						Model = tempCMD.ActualData;
						break;
					case 38://FW Revision
						FWRevision = tempCMD.ActualData;
						break;
					// The raw register value becomes the slot bitmap behind ActiveModules, where
					// bit k marks slot k as occupied.
					case 117:
						ModuleDetected = Command.ConvertDataByteToHex(tempCMD.Data);
						
						break;
				}
			}
		}
		/// <summary>
		/// Walks every case command and copies its data into the matching property, so the last
		/// command for a register wins. Any exception reaches the caller; when ExecuteScannedDevice
		/// is the caller, its own catch records it.
		/// </summary>
		public void UpdateAllProperties()
        {
			try
			{
				foreach (Command tempCMD in this.Commands)
				{
					if (tempCMD != null)
					{
						switch (tempCMD.Register)
						{
							case 0://Model ID
								ModelID = tempCMD.ActualData;
								break;
							case 2://Model
								Model = tempCMD.ActualData;
								break;
							case 38://FW Revision
								FWRevision = tempCMD.ActualData;
								break;
							case 117:
								ModuleDetected = Command.ConvertDataByteToHex(tempCMD.Data);

								break;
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
		/// Slot registers run from 0x1002 to 0x1F02 in steps of 0x100, one per slot. A command with
		/// any other register changes nothing, but the dual-output check still runs on its data.
		/// </summary>
		private void UpdateModelListProperties(Command tempCMD)
        {
			if (tempCMD != null)
			{
				bool isDualOutput = this.CheckModuleIfDualOutput(tempCMD.ActualData);

				switch (tempCMD.Register)
				{
					case 0x1000 + 0x02://Module 1 Model
						m_DetectModelModules[0] = tempCMD.ActualData;
						m_ActiveDualOutputModule[0] = isDualOutput;
						break;
					case 0x1100 + 0x02://Module 2 Model
						m_DetectModelModules[1] = tempCMD.ActualData;
						m_ActiveDualOutputModule[1] = isDualOutput;
						break;
					case 0x1200 + 0x02://Module 3 Model
						m_DetectModelModules[2] = tempCMD.ActualData;
						m_ActiveDualOutputModule[2] = isDualOutput;
						break;
					case 0x1300 + 0x02://Module 4 Model
						m_DetectModelModules[3] = tempCMD.ActualData;
						m_ActiveDualOutputModule[3] = isDualOutput;
						break;
					case 0x1400 + 0x02://Module 5 Model
						m_DetectModelModules[4] = tempCMD.ActualData;
						m_ActiveDualOutputModule[4] = isDualOutput;
						break;
					case 0x1500 + 0x02://Module 6 Model
						m_DetectModelModules[5] = tempCMD.ActualData;
						m_ActiveDualOutputModule[5] = isDualOutput;
						break;
					case 0x1600 + 0x02://Module 7 Model
						m_DetectModelModules[6] = tempCMD.ActualData;
						m_ActiveDualOutputModule[6] = isDualOutput;
						break;
					case 0x1700 + 0x02://Module 8 Model
						m_DetectModelModules[7] = tempCMD.ActualData;
						m_ActiveDualOutputModule[7] = isDualOutput;
						break;
					case 0x1800 + 0x02://Module 9 Model
						m_DetectModelModules[8] = tempCMD.ActualData;
						m_ActiveDualOutputModule[8] = isDualOutput;
						break;
					case 0x1900 + 0x02://Module 10 Model
						m_DetectModelModules[9] = tempCMD.ActualData;
						m_ActiveDualOutputModule[9] = isDualOutput;
						break;
					case 0x1A00 + 0x02://Module 11 Model
						m_DetectModelModules[10] = tempCMD.ActualData;
						m_ActiveDualOutputModule[10] = isDualOutput;
						break;
					case 0x1B00 + 0x02://Module 12 Model
						m_DetectModelModules[11] = tempCMD.ActualData;
						m_ActiveDualOutputModule[11] = isDualOutput;
						break;
					case 0x1C00 + 0x02://Module 13 Model
						m_DetectModelModules[12] = tempCMD.ActualData;
						m_ActiveDualOutputModule[12] = isDualOutput;
						break;
					case 0x1D00 + 0x02://Module 14 Model
						m_DetectModelModules[13] = tempCMD.ActualData;
						m_ActiveDualOutputModule[13] = isDualOutput;
						break;
					case 0x1E00 + 0x02://Module 15 Model
						m_DetectModelModules[14] = tempCMD.ActualData;
						m_ActiveDualOutputModule[14] = isDualOutput;
						break;
					case 0x1F00 + 0x02://Module 16 Model
						m_DetectModelModules[15] = tempCMD.ActualData;
						m_ActiveDualOutputModule[15] = isDualOutput;
						break;

				}
			}
        }
		/// <summary>
		/// A model is dual output when, after NUL characters are removed and the string is trimmed,
		/// the part between the first and second '-' is exactly "021". For example, "AB-021-X"
		/// gives the parts "AB", "021" and "X" and returns true, while "AB021" has no '-' and
		/// returns false. Null or empty input returns false.
		/// </summary>
		private bool CheckModuleIfDualOutput(string model)
        {
			String[] strlist;
			bool isDualOutput = false;
			if (!string.IsNullOrEmpty(model))
			{
				string modelFilter = model.Replace("\0", string.Empty).Trim();
				strlist = modelFilter.Split('-');

				if (strlist.Length > 1)
				{
					string modelPostFix = strlist[1];

					if (modelPostFix == "021")
					{
						isDualOutput = true;
					}
				}
			}

			return isDualOutput;
		}
		/// <summary>
		/// Sets the model of slot 0 to 15 without a device read; indexes outside that range are
		/// ignored. The dual-output flags are not touched.
		/// </summary>
		public void UpdateModelListPropertiesSimulationMode(int slotLocation, string model)
        {
			try
			{
				if (m_DetectModelModules != null )
                {
					if(slotLocation >= 0 && slotLocation <= 15)
						m_DetectModelModules[slotLocation] = model;
				}
			}
			catch (Exception ex)
			{

				throw ex;
			}
        }
		/// <summary>
		/// Counts the true entries; the count is 0 for an empty array.
		/// </summary>
		private int ModuleDetectedCount(bool[] moduleDetected)
		{
			int trueCounter = 0;

			for (int i = 0; i < moduleDetected.Length; i++)
			{
				bool item = moduleDetected[i];

				if (item) trueCounter++;
			}
			return trueCounter;
		}
		/// <summary>
		/// Generate an array of boolean corresponding to each of 16 modules
		/// </summary>
		/// <param name="moduleBitmap">Bit Array Location register map source</param>
		/// <returns></returns>
		static bool[] GetActiveModules(int moduleBitmap = 0)
		{
			// Slot k is occupied when bit k of the bitmap is set. Bits above 15 are dropped by the
			// byte masks.
			bool[] moduleDetected = new bool[Device.MaxModule];
			int lsbRegister = GetModuleLSBRegister(moduleBitmap); //For registers 1-8
			int msbRegister = GetModuleMSBRegister(moduleBitmap); // For register 9 to 16

			// Each byte is written in binary, read back as a decimal number and printed with D8 to
			// pad it to eight digits. For example, 3 becomes "11", then 11, then "00000011".
			string lsb = string.Format("{0:D8}", int.Parse(Convert.ToString(lsbRegister, 2)));
			string msb = string.Format("{0:D8}", int.Parse(Convert.ToString(msbRegister, 2)));
			string mergeRegister = msb + lsb;

			// The 16-character string starts with bit 15, so filling from index 15 down puts bit k
			// at index k. For example, bitmap 0x0103 gives "0000000100000011", which sets slots 0,
			// 1 and 8.
			int counter = mergeRegister.Length - 1;
			//Arrange in cascaded order
			foreach (char item in mergeRegister)
			{
				bool isPopulated = item == '1' ? true : false;
				moduleDetected[counter] = isPopulated;
				counter--;

			}
			

			return moduleDetected;
		}
		/// <summary>
		/// Copies models from the slot commands for the leading run of occupied slots and stops at
		/// the first empty one. Slots from there on, and every slot when fewer than 16 commands
		/// exist, stay "EMPTY".
		/// </summary>
		private string[] GetModuleModels(bool[] activeModules)
		{
			string[] models = new string[Device.MaxModule] { "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", 
				"EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY", "EMPTY" };

			if (ModuleModelCommands != null)
			{
				if (ModuleModelCommands.Count >= Device.MaxModule)
				{

					for (int j = 0; j < ModuleModelCommands.Count; j++)
					{
						if (j <= activeModules.Length)
						{
							if (activeModules[j])
								models[j] = ModuleModelCommands[j].ActualData;
							else
								break;
						}
					}
				}
			}

			return models;
		}
		/// <summary>
		/// Gets module status. Three values are accepted: Active, Empty, Unused
		/// </summary>
		/// <param name="activeModules">Array of 16 to represent up to 16 modules</param>
		/// <param name="activeDualOutputModules">Array of 16 to represent up to 16 modules</param>
		/// <returns></returns>
		private ModuleState[] GetModuleStates(bool[] activeModules, bool[] activeDualOutputModules = null)
		{
			// States depend on the Model prefix. With no Model, or a prefix not handled below,
			// every slot keeps ModuleState's default value.
			ModuleState[] states = new ModuleState[Device.MaxModule];


			if(!string.IsNullOrEmpty(this.Model))
            {
				for (int i = 0; i < activeModules.Length; i++)
				{
					// Slots 0 to 4 follow the bitmap. Slots 5 to 7 are always Unused. Slots 8 to
					// 15 are Active only when a dual-output module exists somewhere and the flag
					// of slot i - 8 is set.
					if (this.Model.StartsWith("83-105"))
					{
						if (i >= 5)
						{
							if (!this.IsDualOutputPresent)
								states[i] = ModuleState.Unused;
							else
							{
								if (i >= 5 && i < 8)//for empty pad always set to as Unused even if the modules detected 
								{
									states[i] = ModuleState.Unused;
								}
								else//for pad 8-15 only
								{
									if (activeDualOutputModules[i - 8])//for dual output module
										states[i] = ModuleState.Active;
										
									else//for single output module
										states[i] = ModuleState.Unused;
									
								}
							}
						}
						else
						{
							if (activeModules[i])
								states[i] = ModuleState.Active;
							else
								states[i] = ModuleState.EmptySlot;
						}
					}
					else if (this.Model.StartsWith("83-108"))
					{

						// Slots 0 to 7 follow the bitmap. Slot i from 8 to 15 is Active only when
						// the dual-output flag of slot i - 8 is set and at least one flag is set.
						if (i >= 8)
						{
							if (!this.IsDualOutputPresent)
								states[i] = ModuleState.Unused;
							else
							{
								if (activeDualOutputModules[i - 8])
									states[i] = ModuleState.Active;
								else
									states[i] = ModuleState.Unused;
							}
						}
						else
						{
							if (activeModules[i])
								states[i] = ModuleState.Active;
							else
								states[i] = ModuleState.EmptySlot;
						}
					}
					else if (this.Model.StartsWith("83-110"))
					{
						//Individual rules for 10 module prm

						if (i >= 10 && i <= 15)//These are equipped slot which will be set as unused
						{
							// Every pass with i from 10 to 15 writes the same six Unused states,
							// so the result is the same as a single write.
							states[5] = ModuleState.Unused;
							states[6] = ModuleState.Unused;
							states[7] = ModuleState.Unused;
							states[13] = ModuleState.Unused;
							states[14] = ModuleState.Unused;
							states[15] = ModuleState.Unused;
						}
						else//Adjust the active modules
						{
							// For indexes 5-9 the bit is read from and the state written to slot
							// i + 3 (slots 8-12).
							int offset = 0;
							// For i from 0 to 4 the state of slot i comes from bit i; for i from 5
							// to 9 it comes from slot i + 3 (slots 8 to 12). Slots 5 to 7 and 13
							// to 15 are set to Unused by the branch above.
							if (i >= 5)
                            {
								offset = 3;
							}

							if (activeModules[i + offset])
								states[i + offset] = ModuleState.Active;
							else
								states[i + offset] = ModuleState.EmptySlot;
						}


					}
					else if (this.Model.StartsWith("83-116"))
					{
						// All 16 slots follow the bitmap directly.
						if (activeModules[i])
                        {
							states[i] = ModuleState.Active;
						}
						else
						{
							states[i] = ModuleState.EmptySlot;
						}
					}
				}
			}
		
			return states;
		}
		/// <summary>
		/// Low byte of the bitmap, which holds slots 1 to 8 (indexes 0 to 7).
		/// </summary>
		public static byte GetModuleLSBRegister(int register)
		{
			return (byte)(register & 0xFF);
		}
		/// <summary>
		/// Bits 8 to 15 of the bitmap, which hold slots 9 to 16 (indexes 8 to 15).
		/// </summary>
		public static byte GetModuleMSBRegister(int register)
		{
			return (byte)((register >> 8) & 0xFF);
		}
		/// <summary>
		/// Reverses GetActiveModules: entry i becomes bit i. For example, true, false, true
		/// followed by 13 false entries gives 5. Lists shorter than 16 entries, or null, return 0.
		/// </summary>
		public static uint ConvertBoolArrayToInt(List<bool> activeModules)
        {
			uint result = 0;

			if (activeModules != null)
            {
				if (activeModules.Count >= Device.MaxModule)
				{
					string[] binaryArray = new string[activeModules.Count];

					for (int i = 0; i < activeModules.Count; i++)
					{
						binaryArray[i] = Convert.ToInt16(activeModules[i]).ToString();
					}

					//Reverse
					Array.Reverse(binaryArray);

					string binaryString = String.Join("", binaryArray);

					// After the reverse, the last entry is the rightmost character and so the
					// least significant bit.
					result = Convert.ToUInt32(binaryString, 2);
				}
			}

			return result;
        }
		#endregion
	}
}
