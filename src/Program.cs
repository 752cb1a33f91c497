/*
 * Entry point: it turns the arguments into ProgramOptions and enables visual styles. It then
 * returns, as the process exit code, what MainFormController.Run gives for a new MainForm.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace PaintDotNet.Setup
{
    public static class Program
    {
        /// <summary>
        /// Each argument names one ProgramOptions flag after '/' or '-', in any case.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            ProgramOptions programOptions = ProgramOptions.None;

            foreach (string arg in args)
            {
                // "-skipsuccessprompt" matches "SkipSuccessPrompt". A bare "/" or an argument
                // without a leading '/' or '-' matches no name.
                string name = Enum.GetNames(typeof(ProgramOptions)).FirstOrDefault(
                    n => arg.Length > 1 && (arg[0] == '/' || arg[0] == '-') && n.Equals(arg.Substring(1), StringComparison.OrdinalIgnoreCase));
                if (name == null)
                {
                    // A single unknown argument ends the program with -1 before any window is
                    // created.
                    return (int)ExitCode.Invalid;
                }

                // The flags are combined with OR, so repeating an option changes nothing.
                programOptions |= (ProgramOptions)Enum.Parse(typeof(ProgramOptions), name);
            }

            Application.EnableVisualStyles();

            using (var mainForm = new MainForm())
            {
                return (int)new MainFormController(mainForm, programOptions).Run();
            }
        }
    }
}
