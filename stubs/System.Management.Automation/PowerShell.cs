/*
 * Stand-in for PowerShell's hosting class, with only the members ShutdownBuddy calls. Invoke runs
 * each added script line as a command through /bin/sh and waits for it, so that a command such as
 * "shutdown /s /t 60" reaches whatever "shutdown" is first on PATH.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private readonly List<string> scripts = new List<string>();

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            scripts.Add(script);
            return this;
        }

        public void Invoke()
        {
            foreach (string script in scripts)
            {
                ProcessStartInfo psi = new ProcessStartInfo("/bin/sh", "-c \"" + script.Replace("\"", "\\\"") + "\"")
                {
                    UseShellExecute = false
                };
                using (Process process = Process.Start(psi))
                {
                    process.WaitForExit();
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
