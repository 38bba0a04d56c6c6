/*
 * Loads the saved updater settings, lets exactly two command-line arguments replace and persist
 * the program name and remote path, and makes sure the backup folder exists. It then prints the
 * settings and both version lookups to the console. Finally it opens a window whose read-only box
 * is filled with those versions from a worker thread once the window is first shown.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using VALBELIA.Updater;

namespace Example
{
    // Example.exe [fileName remotePath]: does the calling program's part for each job of Configurations.
    static class Program
    {
        // *********************************************************
        [STAThread]
        static void Main(string[] args)
        {
            Configurations config = new Configurations();
            config.LoadAppSettingFile();

            // Any other argument count, including one, keeps the loaded values and saves nothing.
            if (args.Length == 2)
            {
                config.fileName = args[0];
                config.remotePath = args[1];
                // Saving at once means a later run without arguments loads these values.
                config.SaveAppSettingFile();
            }

            // The tests expect this to make the bak_App folder under the startup path, where the
            // host version file is then read.
            config.CreateTempFoler();

            Console.WriteLine("fileName: " + config.fileName);
            Console.WriteLine("remotePath: " + config.remotePath);
            Console.WriteLine("autoRun: " + config.autoRun);
            Console.WriteLine("autoUpdate: " + config.autoUpdate);
            Console.WriteLine("GetVersionOfApp: " + config.GetVersionOfApp());
            Console.WriteLine("GetVersionFromHost: " + config.GetVersionFromHost());

            Form form = new Form();
            form.Text = "Example";
            TextBox box = new TextBox();
            box.Multiline = true;
            box.ReadOnly = true;
            box.Dock = DockStyle.Fill;
            form.Controls.Add(box);

            // The version lookups run on a fresh thread after the window appears, so it is not
            // held up; the box is updated through the Configurations helpers, which the tests call
            // from worker threads.
            form.Shown += (sender, e) => new Thread(() =>
            {
                config.SetControlPropertyValue(box, "Text", "Installed version: " + config.GetVersionOfApp()
                                                            + Environment.NewLine
                                                            + "Host version: " + config.GetVersionFromHost());
                config.SetTextBoxSelectedAll(box);
            }).Start();

            Application.Run(form);
        }
    }
}
