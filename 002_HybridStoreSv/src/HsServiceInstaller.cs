/*
 * Turns command-line switches into calls to the Windows service control tool. Install and
 * Uninstall both derive the service name from the optional /name value through GetServiceName, so
 * an instance is removed under the same name it was registered with. Each call runs sc.exe as a
 * child process, and a non-zero exit code ends the sequence with an exception that carries the
 * tool's output. GetHelpText supplies the usage text for these switches, either alone or inside
 * the program's full help.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using HybridStore.API;

namespace HybridStoreSv
{
    /// <summary>
    /// Registers the service with Windows' service manager (through sc.exe) and removes it again.
    /// The service starts automatically (delayed) and runs as LocalSystem unless both /username and
    /// /password are given. Off Windows there is no service manager to register with.
    /// </summary>
    public class HsServiceInstaller
    {
        /// <summary>
        /// The extension is appended after a dollar sign, so /name=B gives this base name followed
        /// by "$B"; without an extension the base name is used unchanged.
        /// </summary>
        public const string BaseServiceName = "inPoint.HybridStore";
        public const string Description = "inPoint Hybrid Store Service";

        /// <summary>
        /// The name of the service; an instance started with /name=&lt;extension&gt; has its own.
        /// </summary>
        public static string GetServiceName(string? extension) =>
            string.IsNullOrEmpty(extension) ? BaseServiceName : $"{BaseServiceName}${extension}";

        public void Install(CmdArguments cmd)
        {
            // Returns before any switch is read, so off Windows /name, /username and /password
            // stay unmarked in CmdArguments.
            if (!Utils.IsWindows)
            {
                Console.WriteLine("Service installation is not supported!");
                return;
            }

            // With optionalValue set, a bare /name followed by another switch gets no value and
            // the empty default gives the base name; "/name=x" is split into "/name" and "x" by
            // CmdArguments, so both forms work.
            var extension = cmd.GetArgumentStr("/name", string.Empty, true);
            // Both values are trimmed, so a username or password made only of spaces counts as not
            // given.
            var username = cmd.GetArgumentStr("/username", string.Empty).Trim();
            var password = cmd.GetArgumentStr("/password", string.Empty).Trim();
            var name = GetServiceName(extension);
            // The service reads its name extension from its own command line.
            var binPath = $"\"{Environment.ProcessPath}\"" + (string.IsNullOrEmpty(extension) ? string.Empty : $" /name={extension}");

            // sc.exe expects each option keyword to end in "=" with its value as a separate
            // argument, which is why "binPath=" and the path are distinct list entries; the
            // display name is the service name.
            var create = new List<string> { "create", name, "binPath=", binPath, "start=", "delayed-auto", "DisplayName=", name };
            // If only one of the two is non-empty, neither is passed and the one given is ignored.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                create.AddRange(new[] { "obj=", username, "password=", password });
            }
            // The description call addresses the service by name, so it needs the creation to have
            // succeeded; a failure in either call throws and skips the success message.
            RunServiceControl(create);
            RunServiceControl(new List<string> { "description", name, Description });
            Console.WriteLine($"Service installed: {name}");
        }

        public void Uninstall(CmdArguments cmd)
        {
            if (!Utils.IsWindows)
            {
                Console.WriteLine("Service removal is not supported!");
                return;
            }

            // Derives the name exactly as Install does, so /name must repeat the extension used at
            // installation.
            var name = GetServiceName(cmd.GetArgumentStr("/name", string.Empty, true));
            RunServiceControl(new List<string> { "delete", name });
            Console.WriteLine($"Service removed: {name}");
        }

        private static void RunServiceControl(List<string> arguments)
        {
            // Output is redirected so it can go into the exception message; redirection and
            // ArgumentList both need UseShellExecute to be false.
            var start = new ProcessStartInfo("sc.exe") { UseShellExecute = false, RedirectStandardOutput = true };
            // ArgumentList quotes and escapes each entry as needed, so a binPath with spaces and
            // embedded quotes reaches sc.exe as one argument.
            arguments.ForEach(start.ArgumentList.Add);
            using var process = Process.Start(start)!;
            // Output is read to its end before waiting, so a full pipe cannot block the child
            // while this process waits for it to exit.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // The first list entry is the sc command (create, description or delete), which the
            // error message names.
            if (process.ExitCode != 0)
                throw new InvalidOperationException($"sc.exe {arguments[0]} failed ({process.ExitCode}): {output}");
        }

        /// <summary>
        /// The help of the program's commands; only the service commands when installOnly is set.
        /// </summary>
        public static string GetHelpText(bool installOnly)
        {
            var install = @"
  /install                      Registers the service with Windows' service manager
    [/name=<extension>]         a further instance, named inPoint.HybridStore$<extension>,
                                with its own default connections
    [/username <account> /password <password>]
                                the account of the service (default: LocalSystem)
  /uninstall [/name=<extension>]  Removes the service
";
            // Otherwise this block is spliced into the full help between /generateProto and the
            // help switch.
            if (installOnly)
                return install;
            return @"
HybridStore service host
Usage: HybridStoreSv [command] [options]

  (no command)                  Runs the service (as the service manager starts it)
  DEBUG                         Runs the service in this console window
  CONFIG <arguments>            Changes or lists the configuration and the tenants' databases
                                (HybridStoreSv CONFIG /? shows its arguments)
  /checkConfig [/forceMigration]
                                Takes the old configuration (HybridStoreSv.exe.config) into
                                appsettings.json and checks each tenant's database;
                                /forceMigration replaces the settings with the old ones
  /generateProto [file]         Writes the gRPC schema (.proto) to the file or the console" + install + @"  ? | /? [/p]                   Shows this help (/p pages it)
";
        }
    }
}
