/*
 * Fills the three parameter models of a details page from commands held by
 * MainCommandServices.CaseCommandService. RefreshStaticInformation maps each static command's
 * ActualData, by register number, onto a field of CaseStaticParameters after reducing it to ASCII.
 * RefreshCaseBasicConfiguration hands each configurable command to
 * CaseConfigParameters.RefreshConfigParameters. The constructor creates all three models so both
 * refresh methods can write into them at once.
 */
using CytaLio;
using RenreFen.Services;
using System;
using System.Text;

namespace RenreFen.ViewModels
{
    public class DetailsViewModel : ViewModelBase, IPageViewModel
    {
        bool m_IsAppOnline = false;

        public DetailsViewModel()
        {
            CaseBasicParameters = new Models.CaseBasicParameters();
            CaseStaticParameters = new Models.CaseStaticParameters();
            CaseConfigParameters = new Models.CaseConfigurableParameters();
        }

        public bool IsAppOnline
        {
            get
            {
                return m_IsAppOnline;
            }
            set
            {
                m_IsAppOnline = value;
                OnPropertyChanged("IsAppOnline");

            }
        }

        public Models.CaseBasicParameters CaseBasicParameters { get; set; }
        public Models.CaseStaticParameters CaseStaticParameters { get; set; }
        public Models.CaseConfigurableParameters CaseConfigParameters { get; set; }

        #region Helper Methods
        public void RefreshStaticInformation()
        {
            try
            {
                // A null or empty StaticCommands list leaves the models unchanged, and null
                // entries are skipped; each field gets whatever ActualData its command currently
                // holds.
                if (MainCommandServices.CaseCommandService.StaticCommands != null)
                {
                    if (MainCommandServices.CaseCommandService.StaticCommands.Count > 0)
                    {
                        foreach (Command cmd in MainCommandServices.CaseCommandService.StaticCommands)
                        {
                            if (cmd != null)
                            {
                                System.Console.WriteLine("Refresh Static Command Display: " + cmd.Name + "| Actual Value: " + cmd.ActualData);

                                // Registers not listed here are logged to the console but
                                // otherwise ignored.
                                switch (cmd.Register)
                                {
                                    case 0x0000:
                                        CaseStaticParameters.ModelID = CleanString(cmd.ActualData);
                                        break;
                                    case 0x0002:
                                        CaseStaticParameters.Model = CleanString(cmd.ActualData);
                                        break;
                                    case 0x000C:
                                        CaseStaticParameters.ManufacturingLocation = CleanString(cmd.ActualData);
                                        break;
                                    case 0x0016:
                                        CaseStaticParameters.ManufacturingDate = CleanString(cmd.ActualData);
                                        break;
                                    case 0x001A:
                                        CaseStaticParameters.SerialNumber = CleanString(cmd.ActualData);
                                        break;
                                    case 0x0024:
                                        CaseStaticParameters.HWRevision = CleanString(cmd.ActualData);
                                        break;
                                    case 0x0026:
                                        CaseStaticParameters.FWRevision = CleanString(cmd.ActualData);
                                        break;
                                }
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

        public void RefreshCaseBasicConfiguration()
        {
            try
            {
                if (MainCommandServices.CaseCommandService.ConfigurableCommands != null)
                {
                    if (MainCommandServices.CaseCommandService.ConfigurableCommands.Count > 0)
                    {
                        foreach (Command cmd in MainCommandServices.CaseCommandService.ConfigurableCommands)
                        {
                            if (cmd != null)
                            {
                                System.Console.WriteLine("Refresh Basic Config Command Display: " + cmd.Name + "| Actual Value: " + cmd.ActualData);

                                // Each non-null configurable command goes to the model with the
                                // flag set to true.
                                CaseConfigParameters.RefreshConfigParameters(cmd, true);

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

        private string CleanString(string baseStringData)
        {
            // Removes NUL characters and trims, then re-encodes to ASCII with an empty
            // replacement, so each non-ASCII character is dropped: "AB\0\0" becomes "AB" and
            // "Café" becomes "Caf". Trimming runs first, so "AB é" ends as "AB " with its space
            // kept. A null input throws.
            string trimmed = baseStringData.Replace("\0", string.Empty).Trim();
            return Encoding.ASCII.GetString(
                                 Encoding.Convert(Encoding.UTF8,
                                                  Encoding.GetEncoding(Encoding.ASCII.EncodingName,
                                                                          new EncoderReplacementFallback(string.Empty),
                                                                          new DecoderExceptionFallback()
                                                                         ), Encoding.UTF8.GetBytes(trimmed)));
        }
        #endregion

    }
}
