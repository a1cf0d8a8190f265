using System;
using System.Windows;
using EllaLor;

namespace dDo
{
    static class CommonFunctions
    {
        /// <summary>
        /// Runs the JSX instruction in Photoshop, after evaluating the script file at scriptPath
        /// when one is given, and returns Photoshop's answer.
        /// </summary>
        public static string RunJSXInstruction(string scriptPath, string instruction, bool hideDebugger)
        {
            if (scriptPath.Length != 0)
            {
                instruction = "$.evalFile(File('" + scriptPath.Replace(@"\", "/").Replace("'", @"\'") + "')); " + instruction;
            }
            // Execution mode 1 never shows the debugger, 2 shows it on an error.
            return EvvezoPSWrapper.App.DoJavaScript(instruction, Type.Missing, hideDebugger ? 1 : 2);
        }

        public static void Alert(string title, string message)
        {
            MessageBox.Show(message, title);
        }
    }
}
