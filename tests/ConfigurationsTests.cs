/*
 * xUnit tests drive Configurations against real files beside the test binary: the settings file,
 * the bak_App folder, version.xml and update.txt. Calls that may pop a message box go through
 * CloseBox, which closes the box from a timer and returns its caption. This lets a test assert
 * whether a warning appeared. The cross-thread test pumps messages while a worker updates a
 * control.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VALBELIA.Updater;
using Xunit;

namespace VALBELIA.Updater.Tests
{
    // One class: every test shares the files in Application.StartupPath, so they run one after another.
    public class ConfigurationsTests
    {
        /// <summary>
        /// Each test deletes or overwrites this file to set up its case.
        /// </summary>
        private static readonly string settingFile = Application.StartupPath + "\\updater_setting.config";
        private static readonly string bakPath = Application.StartupPath + "\\bak_App\\";

        // Runs the action while a timer closes the first box it opens; gives that box's caption, or null
        // when no box was shown.
        private static string CloseBox(Action action)
        {
            string caption = null;

            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                // A modal box runs its own message loop, which still delivers these ticks, so the
                // box is closed while action is blocked inside it.
                timer.Interval = 100;
                timer.Tick += (sender, e) =>
                {
                    // ToList copies the list because Close removes forms from OpenForms during the
                    // loop. With several forms open, the caption of the last one closed is
                    // returned.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        caption = form.Text;
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }

            return caption;
        }

        // *********************************************************
        [Fact]
        public void SaveAndLoadGiveTheSameSettings()
        {
            Configurations saved = new Configurations();
            saved.fileName = "App.exe";
            saved.remotePath = "\\\\host\\share\\app";
            saved.autoRun = true;
            saved.autoUpdate = false;
            saved.SaveAppSettingFile();

            // The remote path must not appear as plain text in the file.
            Assert.DoesNotContain("share", File.ReadAllText(settingFile));

            Configurations loaded = new Configurations();
            // Starting from true proves the false that is read comes from the file.
            loaded.autoUpdate = true;
            // A null caption means a valid file loaded without any box.
            Assert.Null(CloseBox(loaded.LoadAppSettingFile));

            Assert.Equal("App.exe", loaded.fileName);
            Assert.Equal("\\\\host\\share\\app", loaded.remotePath);
            Assert.True(loaded.autoRun);
            Assert.False(loaded.autoUpdate);
        }

        // *********************************************************
        [Fact]
        public void FirstRunWarnsAndWritesTheDefaults()
        {
            File.Delete(settingFile);

            // With no file, loading shows a box captioned "Message" and writes a new file.
            Assert.Equal("Message", CloseBox(new Configurations().LoadAppSettingFile));
            Assert.True(File.Exists(settingFile));

            Configurations loaded = new Configurations();
            // Non-default values are set first so that the reload proves the written defaults are
            // empty strings and false.
            loaded.fileName = loaded.remotePath = "old";
            loaded.autoRun = loaded.autoUpdate = true;
            loaded.LoadAppSettingFile();

            Assert.Equal("", loaded.fileName);
            Assert.Equal("", loaded.remotePath);
            Assert.False(loaded.autoRun);
            Assert.False(loaded.autoUpdate);
        }

        // *********************************************************
        [Fact]
        public void BrokenSettingFileShowsAnErrorAndKeepsTheRest()
        {
            Configurations config = new Configurations();
            config.fileName = "Old.exe";
            config.remotePath = "old";

            // The wrong root element gives an error box and leaves every value unchanged.
            File.WriteAllText(settingFile, "<settings><Setting fileName=\"New.exe\" /></settings>");
            Assert.NotNull(CloseBox(config.LoadAppSettingFile));
            Assert.Equal("Old.exe", config.fileName);

            // fileName is read, but "not cipher" cannot be decrypted. The values after it are
            // kept: remotePath stays "old" and autoRun stays false despite "True".
            File.WriteAllText(settingFile, "<configuration><Setting fileName=\"New.exe\" remotePath=\"not cipher\" autoRun=\"True\" /></configuration>");
            Assert.NotNull(CloseBox(config.LoadAppSettingFile));
            Assert.Equal("New.exe", config.fileName);
            Assert.Equal("old", config.remotePath);
            Assert.False(config.autoRun);
        }

        // *********************************************************
        [Fact]
        public void BackupFolderIsMade()
        {
            if (Directory.Exists(bakPath))
                Directory.Delete(bakPath, true);

            Configurations config = new Configurations();
            config.CreateTempFoler();
            Assert.True(Directory.Exists(bakPath));
            // An existing folder still counts as success.
            Assert.True(config.CreateDirectory(bakPath));

            string blocker = Application.StartupPath + "\\blocker";
            // A plain file at this path makes creating a folder beneath it fail, so a box is shown
            // and false is returned.
            File.WriteAllText(blocker, "");
            bool made = true;
            Assert.NotNull(CloseBox(() => made = config.CreateDirectory(blocker + "\\sub")));
            Assert.False(made);
        }

        // *********************************************************
        [Fact]
        public void ControlsAreSetFromAWorkerThread()
        {
            Configurations config = new Configurations();

            using (Form form = new Form())
            {
                TextBox box = new TextBox();
                form.Controls.Add(box);
                form.Show();

                Thread worker = new Thread(() =>
                {
                    // The mixed-case name expects property lookup to ignore case.
                    config.SetControlPropertyValue(box, "tExT", "1.2.3");
                    config.SetTextBoxSelectedAll(box);
                });
                worker.Start();
                // The test thread pumps messages until the worker ends, so work the worker hands
                // to the UI thread gets processed.
                while (worker.IsAlive)
                    Application.DoEvents();

                Assert.Equal("1.2.3", box.Text);
                // 5 is the length of "1.2.3", meaning all of the text is selected.
                Assert.Equal(5, box.SelectionLength);
            }
        }

        // *********************************************************
        [Fact]
        public void InstalledVersionComesFromTheProgramElseVersionXml()
        {
            string versionXml = Application.StartupPath + "\\version.xml";
            File.WriteAllText(versionXml, "2.0.1");

            Configurations config = new Configurations();
            config.fileName = "Updater.dll";
            // For a program file that exists, the version is its assembly's informational version.
            Assert.Equal(typeof(Configurations).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion,
                         config.GetVersionOfApp());

            config.fileName = "Missing.exe";
            // Without the program file, the version comes from the text of version.xml.
            Assert.Equal("2.0.1", config.GetVersionOfApp());

            File.Delete(versionXml);
            // With neither source present, the result is an empty string.
            Assert.Equal("", config.GetVersionOfApp());
        }

        // *********************************************************
        [Fact]
        public void HostVersionComesFromTheBackupFolder()
        {
            Configurations config = new Configurations();
            config.CreateTempFoler();
            // Removing the startup copy leaves the backup folder as the only source.
            File.Delete(Application.StartupPath + "\\update.txt");
            File.WriteAllText(bakPath + "update.txt", "3.1");
            Assert.Equal("3.1", config.GetVersionFromHost());

            File.Delete(bakPath + "update.txt");
            // Without the backup copy the host version is empty.
            Assert.Equal("", config.GetVersionFromHost());
        }
    }
}
