/*
 * Keeps a monitored unit's voltage, current, power, highest temperature and seven decoded status
 * groups as bindable properties, and each setter stores its value and raises PropertyChanged under
 * its own name. Derived models fill tempArray by sensor index, and GetMaxTemperature returns its
 * highest entry; MaxTemperature changes only when it is assigned, not when the array changes.
 * SetActiveStatusFault builds a new ActiveStatusFault on every call. Assigning that result to a
 * Status property is what raises the notification, because editing the lists inside the current
 * objects raises none.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CytaLio;

namespace RenreFen.Models
{
    /// <summary>
    /// Base of the case and module monitoring models: the readings both show, the status registers
    /// decoded into faults, and the temperatures kept for the maximum.
    /// </summary>
    public abstract class IBasicParameters : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName puts the calling property's name in propertyName, so each setter below
        /// calls this with no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no handler attached, PropertyChanged is null and the call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Properties

        private double m_Voltage = 0.0;
        private double m_Current = 0.0;
        private double m_Power = 0.0;
        /// <summary>
        /// Stays 0.0 until it is assigned; it is not recomputed from tempArray when that array
        /// changes.
        /// </summary>
        private double m_MaxTemperature = 0.0;

        /// <summary>
        /// Every temperature reading is kept here by sensor index; the case uses indexes 0 to 8,
        /// a module 0 to 3. Sensors never read stay 0.
        /// </summary>
        protected double[] tempArray = new double[9];

        /// <summary>
        /// The names are set once here and reused on every refresh; they head the fault tree.
        /// </summary>
        protected ActiveStatusFault m_StatusWord = new ActiveStatusFault { Name = "Status Word", ActiveFaults = new List<string>() };
        protected ActiveStatusFault m_StatusInput = new ActiveStatusFault { Name = "Input", ActiveFaults = new List<string>() };
        protected ActiveStatusFault m_StatusVout = new ActiveStatusFault { Name = "Vout", ActiveFaults = new List<string>() };
        protected ActiveStatusFault m_StatusIout = new ActiveStatusFault { Name = "Iout", ActiveFaults = new List<string>() };
        protected ActiveStatusFault m_StatusMfrSpecific = new ActiveStatusFault { Name = "Mfr Specific", ActiveFaults = new List<string>() };
        protected ActiveStatusFault m_StatusTemperature = new ActiveStatusFault { Name = "Temperature", ActiveFaults = new List<string>() };
        protected ActiveStatusFault m_StatusCml = new ActiveStatusFault { Name = "CML", ActiveFaults = new List<string>() };

        public double Voltage
        {
            get => m_Voltage;
            set
            {
                // There is no equality check, so assigning the same value again still raises
                // PropertyChanged; every setter here behaves the same way.
                m_Voltage = value;
                OnPropertyChanged();
            }
        }

        public double Current
        {
            get => m_Current;
            set
            {
                m_Current = value;
                OnPropertyChanged();
            }
        }

        public double Power
        {
            get => m_Power;
            set
            {
                m_Power = value;
                OnPropertyChanged();
            }
        }

        public double MaxTemperature
        {
            get => m_MaxTemperature;
            set
            {
                m_MaxTemperature = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replacing the object raises PropertyChanged; adding to or clearing its ActiveFaults list
        /// does not.
        /// </summary>
        public ActiveStatusFault StatusWord
        {
            get => m_StatusWord;
            set
            {
                m_StatusWord = value;
                OnPropertyChanged();
            }
        }

        public ActiveStatusFault StatusInput
        {
            get => m_StatusInput;
            set
            {
                m_StatusInput = value;
                OnPropertyChanged();
            }
        }

        public ActiveStatusFault StatusVout
        {
            get => m_StatusVout;
            set
            {
                m_StatusVout = value;
                OnPropertyChanged();
            }
        }

        public ActiveStatusFault StatusIout
        {
            get => m_StatusIout;
            set
            {
                m_StatusIout = value;
                OnPropertyChanged();
            }
        }

        public ActiveStatusFault StatusMfrSpecific
        {
            get => m_StatusMfrSpecific;
            set
            {
                m_StatusMfrSpecific = value;
                OnPropertyChanged();
            }
        }

        public ActiveStatusFault StatusTemperature
        {
            get => m_StatusTemperature;
            set
            {
                m_StatusTemperature = value;
                OnPropertyChanged();
            }
        }

        public ActiveStatusFault StatusCML
        {
            get => m_StatusCml;
            set
            {
                m_StatusCml = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The highest temperature kept in tempArray.
        /// </summary>
        protected double GetMaxTemperature()
        {
            // tempArray starts with nine entries, so Max does not see an empty sequence unless a
            // derived class replaces the array. Unread entries count as 0: if a module reads 35.5
            // and 41.0 on two sensors the result is 41.0, and if every reading is below zero the
            // result is 0.
            return tempArray.Max();
        }

        /// <summary>
        /// Decodes a status register into the names of its set bits. A command whose format is not
        /// a StatusRegister gives no faults.
        /// </summary>
        protected ActiveStatusFault SetActiveStatusFault(string name, Command command)
        {
            List<string> activeFaults = new List<string>();
            // For any other format the as cast yields null rather than throwing, which leads to
            // the empty fault list.
            StatusRegister statusRegister = command.DataFormat as StatusRegister;
            if (statusRegister != null)
            {
                // The register is loaded from command.Data before its bits are read.
                statusRegister.UpdateCommandRegister(command.Data);
                foreach (Bitmapped bit in statusRegister.BitmapRegisters)
                {
                    // Names are added in the order of BitmapRegisters. With two bits set, the list
                    // holds two names and IsFaultPresent is true; with none set, the list is empty
                    // and IsFaultPresent is false.
                    if (bit.State)
                        activeFaults.Add(bit.BitName);
                }
            }
            return new ActiveStatusFault { Name = name, ActiveFaults = activeFaults, IsFaultPresent = activeFaults.Count > 0 };
        }

        #endregion
    }
}
