using RenreFen.ViewModels;
using Xunit;

namespace RenreFen.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Runs the action with a new empty folder as the working directory, where the program
        /// keeps AppConfig.mconfig.
        /// </summary>
        public static void InWorkingDirectory(Action action)
        {
            string before = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("renrefen").FullName);
            try { action(); }
            finally { Directory.SetCurrentDirectory(before); }
        }

        [Fact]
        public void FirstStart_WritesDefaults_LoadsDeviceFile_NextStartReadsSettingsBack()
        {
            InWorkingDirectory(() =>
            {
                MainViewModel first = new MainViewModel();

                Assert.True(File.Exists("AppConfig.mconfig"));
                Assert.NotNull(first.ActiveDevice);
                Assert.Contains(first.CommandList, c => c.GroupCategory == "CASE" && c.Register == 2);

                first.MainAppSetting.PollingDelay = 321;
                first.ApplicationSettingSave();
                MainViewModel second = new MainViewModel();

                Assert.Equal(321, second.MainAppSetting.PollingDelay);
                Assert.Equal(first.ActiveDevice.Commands.Count, second.CommandList.Count);
            });
        }
    }
}
